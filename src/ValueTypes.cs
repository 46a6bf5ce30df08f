/*
 * Immutable records hold controller identity strings and system capacity limits such as axis,
 * motor and I/O counts.
 */
using System;

namespace Brabevik.ZmcLibs{
    public record ZmcControllerInfo(string SoftType, string SoftVersion, string ControllerId);
    
    public record ZmcSysSpec(
        UInt16 MaxVirtAxises,
        Byte MaxMotors,
        Byte MaxIns,
        Byte MaxOuts,
        Byte MaxADs,
        Byte MaxDAs
        );
}
