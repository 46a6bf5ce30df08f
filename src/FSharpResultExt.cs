using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Brabevik.ZmcLibs;

public static class FSharpResultExt
{
    /// <summary>
    /// Only 0 counts as success; any other code, negative or positive, becomes an error tagged with
    /// proc.
    /// </summary>
    internal static FSharpResult<ValueTuple, ZmcErr> ZmcRes(this int ret, string proc) =>
        (ret == 0)
            ? FSharpResult<ValueTuple, ZmcErr>.NewOk(default)
            : FSharpResult<ValueTuple, ZmcErr>.NewError(new ZmcErr(proc, ret));

    /// <summary>
    /// Convert the <see cref="int">ZMC return code</see> to <see cref="FSharpResult{T, TError}"/>.
    /// </summary>
    internal static FSharpResult<TOk, ZmcErr> ToZmcResult<TOk>(this int ret, string proc, TOk ok) =>
        ret == 0
        ? FSharpResult<TOk, ZmcErr>.NewOk(ok)
        : FSharpResult<TOk, ZmcErr>.NewError(new ZmcErr(proc, ret));

    /// <summary>
    /// Convert the <see cref="int">ZMC return code</see> to <see cref="FSharpResult{T, TError}"/>.
    /// This function is invoked only if <paramref name="ret"/> code is 0.
    /// </summary>
    /// <param name="func">Function to provide the <typeparamref name="TOk"/> value.</param>
    internal static FSharpResult<TOk, ZmcErr> ToZmcResult<TOk>(this int ret, string proc, Func<TOk> func) =>
        ret == 0
        ? FSharpResult<TOk, ZmcErr>.NewOk(func())
        : FSharpResult<TOk, ZmcErr>.NewError(new ZmcErr(proc, ret));

    /// <summary>
    /// Async delay.
    /// </summary>
    /// <param name="span">Delay time.</param>
    /// <returns>A <see cref="Task">task</see> yielding an Ok result.</returns>
    public static async Task<FSharpResult<ValueTuple, ZmcErr>> Delay(this TimeSpan span)
    {
        // Negative spans other than Timeout.InfiniteTimeSpan make Task.Delay throw rather than
        // return an error result.
        await Task.Delay(span);
        return FSharpResult<ValueTuple, ZmcErr>.NewOk(default);
    }

    /// <summary>
    /// Turns an error result into a thrown ZmcException carrying the same ZmcErr, so callers get a
    /// value or an exception.
    /// </summary>
    public static TOk Unwrap<TOk>(this FSharpResult<TOk, ZmcErr> res)
    {
        if (res.IsError)
        {
            throw new ZmcException(res.ErrorValue);
        }
        return res.ResultValue;
    }
}
