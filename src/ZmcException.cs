/*
 * Holds a procedure name with its return code, as a record or a thrown exception.
 */
using System;

namespace Brabevik.ZmcLibs;

public record ZmcErr(string Proc, int Ret);

public class ZmcException : Exception
{
    public ZmcException(ZmcErr zmcErr) => ZmcErr = zmcErr;

    public ZmcErr ZmcErr { get; }

    public string Proc => this.ZmcErr.Proc;

    public int RetCode => this.ZmcErr.Ret;
}
