/*
 * Enumerates SDO value data types as UInt32 codes, from BOOL to UINT32.
 */
using System;

namespace Brabevik.ZmcLibs{
    public enum ZmcSdoKind:UInt32{
        BOOL  = 1,
        INT8  = 2,
        INT16 = 3,
        INT32 = 4,
        UINT8 = 5,
        UINT16 = 6,
        UINT32 = 7
    }
    
}
