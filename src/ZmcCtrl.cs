/*
 * Wraps the native Zmcaux controller calls in one object that owns the connection handle and turns
 * each integer return code into an F# Result carrying a ZmcErr on failure. OpenEth obtains the
 * handle and stores it in Handle, and every native call elsewhere passes that handle, so OpenEth
 * must succeed before the others are useful. Close, Dispose or the finalizer release it, and
 * Handle goes back to IntPtr.Zero only when the close succeeds. Most methods either forward
 * arguments and map the code through ZmcRes, or seed a local that the native side writes by ref
 * and hand code and value to ToZmcResult. Bulk and Modbus methods first check buffer lengths, then
 * pin spans with fixed and pass raw pointers, with the coil helpers packing bools into
 * least-significant-bit-first bytes.
 */
using System;
using cszmcaux;
using Microsoft.FSharp.Core;


namespace Brabevik.ZmcLibs
{
    /// <summary>
    /// ZDevelop 的功能
    /// </summary>
    public partial class ZmcCtrl : IDisposable
    {
        /// <summary>
        /// Native connection handle shared by every call in the class. IntPtr.Zero means no open
        /// connection: it is the starting value, it is set again when OpenEth fails or Close
        /// succeeds, and Dispose tests for it to decide whether a close is needed.
        /// </summary>
        public IntPtr Handle { get ; private set ; }


        /// <summary>
        /// Set by the first Dispose call whether or not the close succeeded, so later Dispose calls
        /// and the finalizer never try to close again.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// The finalizer goes through the same Dispose path, so a handle still open when the object
        /// is collected is closed from the finalizer thread.
        /// </summary>
        ~ZmcCtrl() => Dispose(false);

        public void Dispose()
        {
            // Closes the handle if one is open; the Result from Close is not inspected here.
            Dispose(true);
            // Once Dispose has run, the finalizer is unnecessary, so it is suppressed to avoid a
            // second trip through Dispose(false).
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so explicit disposal and finalization do exactly
        /// the same work: a Close call guarded by the handle and the disposed flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Both conditions must hold: an already disposed object or a never-opened handle
            // (IntPtr.Zero) skips the native close.
            if (!_disposed && this.Handle != IntPtr.Zero)
            {
                Close();
            }
            // Marked disposed even when Close returned an error and left Handle non-zero, so a
            // failed close is not retried by a later Dispose.
            _disposed = true;
        }

        /// <summary>
        /// <para>功能</para>
        /// <para>执行在线命令，返回命令的输出。</para>
        /// </summary>
        /// <param name="pszCmd"></param>
        /// <param name="resplength"></param>
        /// <returns></returns>
        public FSharpResult<string, ZmcErr> Execute(string pszCmd, uint resplength)
        {
            // The builder's capacity is the reply buffer size offered to the native call; the uint
            // is cast to int, so a resplength above int.MaxValue becomes negative and the
            // StringBuilder constructor throws ArgumentOutOfRangeException before any native call.
            var sb = new System.Text.StringBuilder((int)resplength);
            // The native side writes the command's reply text into sb, limited by resplength, and
            // returns a status code.
            var ret = Zmcaux.ZAux_Execute(this.Handle, pszCmd, sb, resplength);
            // The reply text is read out even if the call failed; ToZmcResult receives both and
            // the method name for the error.
            return ret.ToZmcResult(nameof(this.Execute), sb.ToString());
        }


        public FSharpResult<String, ZmcErr> DirectCommand(string pszCmd, uint resplength)
        {
            // Same buffer handling as Execute: capacity from resplength, filled by the native
            // side, converted to string after the call returns.
            var sb = new System.Text.StringBuilder((int)resplength);
            var ret = Zmcaux.ZAux_DirectCommand(this.Handle, pszCmd, sb, resplength);
            return ret.ToZmcResult(nameof(this.DirectCommand), sb.ToString());
        }


        /// <summary>
        /// 打开控制器
        /// </summary>
        /// <param name="ipaddr"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> OpenEth(string ipaddr)
        {
            // Starts at Zero so the variable is definitely assigned for the out call below.
            var newHandle = IntPtr.Zero;
            // The address string goes straight to the native open; on success newHandle carries
            // the new connection.
            var ret = Zmcaux.ZAux_OpenEth(ipaddr, out newHandle);
            // A non-zero code means failure, matching the check Close makes.
            if (ret != 0)
            {
                // Handle is reset on failure, so whatever handle the object held before this call
                // is no longer referenced by it.
                this.Handle = IntPtr.Zero;
                // Builds the error Result through the same ZmcRes helper the other methods use as
                // an extension.
                return FSharpResultExt.ZmcRes(ret, nameof(OpenEth));
            }
            else
            {
                // Only a successful open installs the new handle; any earlier handle is
                // overwritten, not closed.
                this.Handle = newHandle;
                // Unit-like success: ValueTuple's default stands in for no payload.
                return FSharpResult<ValueTuple, ZmcErr>.NewOk(default);

            }
        }

        /// <summary>
        /// 关闭控制器
        /// </summary>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> Close()
        {
            // Closes whatever Handle holds, including IntPtr.Zero if nothing was opened; the
            // native return code decides the outcome.
            var ret = Zmcaux.ZAux_Close(this.Handle);
            // Zero is treated as success here, the same convention OpenEth uses.
            if (ret == 0)
            {
                // Clearing the handle only on success keeps Dispose's non-zero test meaningful:
                // after a successful Close, Dispose skips the native close.
                this.Handle = IntPtr.Zero;
                return FSharpResult<ValueTuple, ZmcErr>.NewOk(default);
            }
            else
            {
                // On failure Handle is left unchanged, so the caller can still retry Close
                // explicitly.
                return FSharpResultExt.ZmcRes(ret, nameof(Close));
            }
        }

        /// <summary>
        /// Controller-wide command with no arguments besides the handle; the code is mapped to a
        /// unit Result.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> Pause()
        {
            return Zmcaux.ZAux_Pause(this.Handle).ZmcRes(nameof(Pause));
        }

        public FSharpResult<ValueTuple, ZmcErr> Resume()
        {
            return Zmcaux.ZAux_Resume(this.Handle).ZmcRes(nameof(Resume));
        }

        /// <summary>
        /// The BasRunMode enum value is cast to uint for the native call, so the enum's numeric
        /// values must match what the native side expects.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> BasDown(string fileName, BasRunMode runMode)
        {
            return Zmcaux.ZAux_BasDown(this.Handle, fileName, (uint)runMode).ZmcRes(nameof(BasDown));
        }

        public FSharpResult<ValueTuple, ZmcErr> Trigger()
        {
            return Zmcaux.ZAux_Trigger(this.Handle).ZmcRes(nameof(Trigger));
        }


        /// <summary>
        /// asb
        /// get len pieces of data from the param array
        /// </summary>
        /// <param name="param"></param>
        /// <param name="buffer"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public FSharpResult<ValueTuple, ZmcErr> GetAllAxisPara(string param, int len, Span<Single> buffer)
        {
            // Guards the native write: the native side fills len floats, so len larger than the
            // span would write past it. A negative len passes this check and is forwarded as is.
            if (len > buffer.Length)
            {
                // The message names the buffer length, e.g. len 8 with a 6-element span throws
                // with length 6 in the text.
                throw new ArgumentOutOfRangeException($"{nameof(len)}不得超过缓存区长度({buffer.Length})");
            }

            unsafe
            {
                // Pins the span so the garbage collector cannot move it while the native side
                // writes; for an empty span GetPinnableReference yields a null reference, so the
                // pointer passed is null.
                fixed (Single* bufferptr = &buffer.GetPinnableReference())
                {
                    var ret = Zmcaux.ZAux_Direct_GetAllAxisPara(this.Handle, param, len, bufferptr);
                    // Returning inside fixed releases the pin as control leaves the block, after
                    // the native call has completed.
                    return ret.ZmcRes(nameof(GetAllAxisPara));
                }
            }

        }

        /// <summary>
        /// asb
        /// </summary>
        /// <param name="param"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public FSharpResult<ValueTuple, ZmcErr> GetAllAxisInfo(string param, int maxaxis, Span<Int32> idleBuffer, Span<Single> dposBuffer, Span<Single> mposBuffer, Span<Int32> statusBuffer)
        {
            // maxaxis is checked separately against each of the four output spans, because the
            // native call writes maxaxis entries into every one of them; the first span that is
            // too short decides which length appears in the message.
            if (maxaxis > idleBuffer.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(maxaxis)}不得超过缓存区长度({idleBuffer.Length})");
            }

            if (maxaxis > dposBuffer.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(maxaxis)}不得超过缓存区长度({dposBuffer.Length})");
            }


            if (maxaxis > mposBuffer.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(maxaxis)}不得超过缓存区长度({mposBuffer.Length})");
            }

            if (maxaxis > statusBuffer.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(maxaxis)}不得超过缓存区长度({statusBuffer.Length})");
            }

            unsafe
            {
                // All four spans are pinned together so each pointer stays valid for the whole
                // native call; the idle and status spans hold Int32 values, the position spans
                // Single values.
                fixed (Int32* idle = &idleBuffer.GetPinnableReference())
                fixed (Single* dpos = &dposBuffer.GetPinnableReference())
                fixed (Single* mpos = &mposBuffer.GetPinnableReference())
                fixed (Int32* status = &statusBuffer.GetPinnableReference())
                {
                    // One native call fills all four arrays for axes 0 through maxaxis minus one;
                    // the Result carries only the status, the data lives in the caller's spans.
                    var ret = Zmcaux.ZAux_Direct_GetAllAxisInfo(this.Handle, maxaxis, idle, dpos, mpos, status);
                    return ret.ZmcRes(nameof(GetAllAxisInfo));
                }
            }
        }

        /// <param name="ratio"></param>
        /// <param name="link_axis"></param>
        /// <param name="move_axis"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> Connect(Single ratio, Int32 link_axis, Int32 move_axis)
        {
            // Arguments go through unchanged; no range checking of the axis numbers happens on
            // this side.
            return Zmcaux.ZAux_Direct_Connect(this.Handle, ratio, link_axis, move_axis).ZmcRes(nameof(Connect));
        }

        public FSharpResult<ValueTuple, ZmcErr> Connpath(Single ratio, Int32 link_axis, Int32 move_axis)
        {
            return Zmcaux.ZAux_Direct_Connpath(this.Handle, ratio, link_axis, move_axis).ZmcRes(nameof(Connpath));
        }

        public FSharpResult<ValueTuple, ZmcErr> Cam(Int32 axis, Int32 istartpoint, Int32 iendpoint, Single tableMulti, Single linkDistance)
        {
            // Forwards the table point range and scaling values as given; the start and end
            // indices are not compared here.
            return Zmcaux.ZAux_Direct_Cam(this.Handle, axis, istartpoint, iendpoint, tableMulti, linkDistance).ZmcRes(nameof(Cam));
        }

        public FSharpResult<ValueTuple, ZmcErr> Cambox(Int32 axis, Int32 istartpoint, Int32 iendpoint, Single tableMulti, Single linkDistance, Int32 linkAxis, Int32 linkOption, Single linkStartPos)
        {
            // Same as Cam with the extra link axis, option and start position forwarded unchanged.
            return Zmcaux.ZAux_Direct_Cambox(this.Handle, axis, istartpoint, iendpoint, tableMulti, linkDistance, linkAxis, linkOption, linkStartPos).ZmcRes(nameof(Cambox));
        }

        public FSharpResult<ValueTuple, ZmcErr> Movelink(Int32 axisFollower, Single fDistanceOfFollower, Single fDistanceOfRef, Single fAccOfRef, Single fDecOfRef, Int32 axisRef, Int32 ioption, Single flinkstartpos)
        {
            return Zmcaux.ZAux_Direct_Movelink(this.Handle, axisFollower, fDistanceOfFollower, fDistanceOfRef, fAccOfRef, fDecOfRef, axisRef, ioption, flinkstartpos).ZmcRes(nameof(Movelink));
        }

        public FSharpResult<ValueTuple, ZmcErr> Moveslink(Int32 axisFollower, Single fDistanceOfFollower, Single fDistanceOfRef, Single startsp, Single endsp, Int32 axisRef, Int32 ioption, Single flinkstartpos)
        {
            return Zmcaux.ZAux_Direct_Moveslink(this.Handle, axisFollower, fDistanceOfFollower, fDistanceOfRef, startsp, endsp, axisRef, ioption, flinkstartpos).ZmcRes(nameof(Moveslink));
        }

        /// <summary>
        /// Relative move on several axes at once; the axis count comes only from axes, so dposlist
        /// must hold at least axes.Length entries for the native side to read.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> Move(ReadOnlySpan<Int32> axes, ReadOnlySpan<Single> dposlist)
        {
            // Example: axes {0, 1} gives axisNum 2, and the native side reads dposlist[0] and
            // dposlist[1].
            var axisNum = axes.Length;
            unsafe
            {
                // Read-only spans are pinned the same way as writable ones; both stay fixed until
                // the native call returns.
                fixed (Int32* axesPtr = &axes.GetPinnableReference())
                fixed (Single* dposlistPtr = &dposlist.GetPinnableReference())
                {
                    var ret = Zmcaux.ZAux_Direct_Move(this.Handle, axisNum, axesPtr, dposlistPtr);
                    return ret.ZmcRes(nameof(Move));
                }

            }
        }

        /// <summary>
        /// Absolute counterpart of Move with identical pinning and the same length rule: dposList
        /// needs one value per entry in axes.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> MoveAbs(ReadOnlySpan<Int32> axes, ReadOnlySpan<Single> dposList)
        {
            var axisNum = axes.Length;
            unsafe
            {
                fixed (Int32* axesPtr = &axes.GetPinnableReference())
                fixed (Single* dposListPtr = &dposList.GetPinnableReference())
                {
                    var ret = Zmcaux.ZAux_Direct_MoveAbs(this.Handle, axisNum, axesPtr, dposListPtr);
                    return ret.ZmcRes(nameof(MoveAbs));
                }

            }
        }

        /// <summary>
        /// Circular move: the axis list is pinned while end and centre coordinates travel as plain
        /// Single values.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> MoveCirc(ReadOnlySpan<Int32> axes, Single fend1, Single fend2, Single fcenter1, Single fcenter2, RotationDirection idirection)
        {
            var axisNum = axes.Length;
            unsafe
            {
                fixed (Int32* axesPtr = &axes.GetPinnableReference())
                {
                    // The RotationDirection enum is passed by its Int32 value, so its members'
                    // numbers must match the native encoding.
                    var ret = Zmcaux.ZAux_Direct_MoveCirc(this.Handle, axisNum, axesPtr, fend1, fend2, fcenter1, fcenter2, (Int32)idirection);
                    return ret.ZmcRes(nameof(MoveCirc));
                }
            }
        }

        /// <summary>
        /// Absolute variant of MoveCirc with the same pinning and enum cast.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> MoveCircAbs(ReadOnlySpan<Int32> axes, Single fend1, Single fend2, Single fcenter1, Single fcenter2, RotationDirection idirection)
        {
            var axisNum = axes.Length;
            unsafe
            {
                fixed (Int32* axesPtr = &axes.GetPinnableReference())
                {
                    var ret = Zmcaux.ZAux_Direct_MoveCircAbs(this.Handle, axisNum, axesPtr, fend1, fend2, fcenter1, fcenter2, (int)idirection);
                    return ret.ZmcRes(nameof(MoveCircAbs));
                }
            }
        }


        /// <summary>
        /// StopMode is sent as its Int32 value; this call takes no axis list.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> RapidStop(StopMode mode)
        {
            return Zmcaux.ZAux_Direct_Rapidstop(this.Handle, (Int32)mode).ZmcRes(nameof(RapidStop));
        }

        /// <summary>
        /// Cancels only the listed axes; the count is taken from the span length, so an empty span
        /// sends a count of 0 with a null pointer.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> CancelAxes(ReadOnlySpan<Int32> axes, StopMode mode)
        {
            var axisNum = axes.Length;
            unsafe
            {
                fixed (Int32* axesPtr = &axes.GetPinnableReference())
                {
                    var ret = Zmcaux.ZAux_Direct_CancelAxisList(this.Handle, axisNum, axesPtr, (Int32)mode);
                    return ret.ZmcRes(nameof(CancelAxes));
                }
            }
        }

        /// <summary>
        /// 设置配置参数
        /// </summary>
        /// <param name="sParam"></param>
        /// <param name="axis"></param>
        /// <param name="fset"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> DirectSetParam(string sParam, Int32 axis, Single fset)
        {
            // Parameter name, axis and value are all forwarded unchanged; the name string is not
            // validated here.
            return Zmcaux.ZAux_Direct_SetParam(this.Handle, sParam, axis, fset).ZmcRes(nameof(DirectSetParam));
        }

        /// <summary>
        /// Typical getter shape: a local seeded with 0 is written by ref, then the code and the
        /// value go to ToZmcResult.
        /// </summary>
        public FSharpResult<float, ZmcErr> DirectGetParam(string sParam, Int32 axis)
        {
            // The seed is what the Result carries if the native side does not write the variable.
            float value = 0.0f;
            return Zmcaux.ZAux_Direct_GetParam(Handle, sParam, axis, ref value).ToZmcResult(nameof(DirectGetParam), value);
        }


        /// <summary>
        /// Setter shape repeated below: axis and value forwarded, code mapped to a unit Result.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> SetSpeed(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetSpeed(this.Handle, axis, value).ZmcRes(nameof(SetSpeed));
        }


        public FSharpResult<Single, ZmcErr> GetSpeed(Int32 axis)
        {
            // Same ref-getter pattern as DirectGetParam, here for one axis's speed.
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetSpeed(this.Handle, axis, ref value).ToZmcResult(nameof(GetSpeed), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetCreep(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetCreep(this.Handle, axis, value).ZmcRes(nameof(SetCreep));
        }

        public FSharpResult<Single, ZmcErr> GetCreep(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetCreep(this.Handle, axis, ref value).ToZmcResult(nameof(GetCreep), value);
        }


        /// <summary>
        /// Each of the Set/Get pairs that follow differs only in which native function is called;
        /// all map codes the same way.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> SetSramp(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetSramp(this.Handle, axis, value).ZmcRes(nameof(SetSramp));
        }

        public FSharpResult<Single, ZmcErr> GetSramp(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetSramp(this.Handle, axis, ref value).ToZmcResult(nameof(GetSramp), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetUnits(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetUnits(this.Handle, axis, value).ZmcRes(nameof(SetUnits));
        }

        public FSharpResult<Single, ZmcErr> GetUnits(Int32 axis)
        {
            // Seeded with 0 like the other Single getters in this group.
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetUnits(this.Handle, axis, ref value).ToZmcResult(nameof(GetUnits), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetAccel(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetAccel(this.Handle, axis, value).ZmcRes(nameof(SetAccel));
        }

        public FSharpResult<Single, ZmcErr> GetAccel(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetAccel(this.Handle, axis, ref value).ToZmcResult(nameof(GetAccel), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetDecel(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetDecel(this.Handle, axis, value).ZmcRes(nameof(SetDecel));
        }

        public FSharpResult<Single, ZmcErr> GetDecel(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetDecel(this.Handle, axis, ref value).ToZmcResult(nameof(GetDecel), value);
        }

        public FSharpResult<ValueTuple, ZmcErr> SetFastDec(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetFastDec(this.Handle, axis, value).ZmcRes(nameof(SetFastDec));
        }

        public FSharpResult<Single, ZmcErr> GetFastDec(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetFastDec(this.Handle, axis, ref value).ToZmcResult(nameof(GetFastDec), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetLspeed(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetLspeed(this.Handle, axis, value).ZmcRes(nameof(SetLspeed));
        }

        public FSharpResult<Single, ZmcErr> GetLspeed(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetLspeed(this.Handle, axis, ref value).ToZmcResult(nameof(GetLspeed), value);
        }


        /// <summary>
        /// Position setters and getters use the same Single-by-ref pattern as the speed and
        /// acceleration accessors above.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> SetDpos(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetDpos(this.Handle, axis, value).ZmcRes(nameof(SetDpos));
        }


        public FSharpResult<Single, ZmcErr> GetDpos(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetDpos(this.Handle, axis, ref value).ToZmcResult(nameof(GetDpos), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetMpos(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetMpos(this.Handle, axis, value).ZmcRes(nameof(SetMpos));
        }


        public FSharpResult<Single, ZmcErr> GetMpos(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetMpos(this.Handle, axis, ref value).ToZmcResult(nameof(GetMpos), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetOffpos(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetOffpos(this.Handle, axis, value).ZmcRes(nameof(SetOffpos));
        }

        public FSharpResult<Single, ZmcErr> GetOffpos(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetOffpos(this.Handle, axis, ref value).ToZmcResult(nameof(GetOffpos), value);
        }


        /// <summary>
        /// Integer-valued axis setting, forwarded as Int32 with no range check.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> SetAtype(Int32 axis, Int32 value)
        {
            return Zmcaux.ZAux_Direct_SetAtype(this.Handle, axis, value).ZmcRes(nameof(SetAtype));
        }


        public FSharpResult<Int32, ZmcErr> GetAtype(Int32 axis)
        {
            // Integer getters start from 0 unless noted; the value returned is whatever the native
            // call left in the local.
            Int32 value = 0;
            return Zmcaux.ZAux_Direct_GetAtype(this.Handle, axis, ref value).ToZmcResult(nameof(GetAtype), value);
        }


        public FSharpResult<Int32, ZmcErr> GetMtype(Int32 axis)
        {
            Int32 value = 0;
            // Read-only value: no matching setter exists in this class.
            return Zmcaux.ZAux_Direct_GetMtype(this.Handle, axis, ref value).ToZmcResult(nameof(GetMtype), value);
        }


        public FSharpResult<Int32, ZmcErr> GetNtype(Int32 axis)
        {
            Int32 value = 0;
            return Zmcaux.ZAux_Direct_GetNtype(this.Handle, axis, ref value).ToZmcResult(nameof(GetNtype), value);
        }

        public FSharpResult<ValueTuple, ZmcErr> SetInvertStep(Int32 axis, Int32 value)
        {
            return Zmcaux.ZAux_Direct_SetInvertStep(this.Handle, axis, value).ZmcRes(nameof(SetInvertStep));
        }

        public FSharpResult<Int32, ZmcErr> GetInvertStep(Int32 axis)
        {
            Int32 value = 0;
            return Zmcaux.ZAux_Direct_GetInvertStep(this.Handle, axis, ref value).ToZmcResult(nameof(GetInvertStep), value);
        }

        public FSharpResult<Int32, ZmcErr> GetAxisStatus(Int32 axis)
        {
            Int32 value = 0;
            // The status word is returned raw; its bits are not decoded here.
            return Zmcaux.ZAux_Direct_GetAxisStatus(this.Handle, axis, ref value).ToZmcResult(nameof(GetAxisStatus), value);
        }

        public FSharpResult<bool, ZmcErr> GetIfIdle(Int32 axis)
        {
            Int32 value = 0;
            // Any non-zero value reads as idle, so 1 and -1 both give true and only 0 gives false.
            return Zmcaux.ZAux_Direct_GetIfIdle(this.Handle, axis, ref value).ToZmcResult(nameof(GetIfIdle), value != 0);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetFwdIn(Int32 axis, Int32 value)
        {
            return Zmcaux.ZAux_Direct_SetFwdIn(this.Handle, axis, value).ZmcRes(nameof(SetFwdIn));
        }

        public FSharpResult<Int32, ZmcErr> GetFwdIn(Int32 axis)
        {
            Int32 value = 0;
            return Zmcaux.ZAux_Direct_GetFwdIn(this.Handle, axis, ref value).ToZmcResult(nameof(GetFwdIn), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetRevIn(Int32 axis, Int32 value)
        {
            return Zmcaux.ZAux_Direct_SetRevIn(this.Handle, axis, value).ZmcRes(nameof(SetRevIn));
        }

        public FSharpResult<Int32, ZmcErr> GetRevIn(Int32 axis)
        {
            Int32 value = 0;
            return Zmcaux.ZAux_Direct_GetRevIn(this.Handle, axis, ref value).ToZmcResult(nameof(GetRevIn), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetFsLimit(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetFsLimit(this.Handle, axis, value).ZmcRes(nameof(SetFsLimit));
        }

        public FSharpResult<Single, ZmcErr> GetFsLimit(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetFsLimit(this.Handle, axis, ref value).ToZmcResult(nameof(GetFsLimit), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetRsLimit(Int32 axis, Single value)
        {
            return Zmcaux.ZAux_Direct_SetRsLimit(this.Handle, axis, value).ZmcRes(nameof(SetRsLimit));
        }

        public FSharpResult<Single, ZmcErr> GetRsLimit(Int32 axis)
        {
            Single value = 0.0f;
            return Zmcaux.ZAux_Direct_GetRsLimit(this.Handle, axis, ref value).ToZmcResult(nameof(GetRsLimit), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetAlmIn(Int32 axis, Int32 value)
        {
            return Zmcaux.ZAux_Direct_SetAlmIn(this.Handle, axis, value).ZmcRes(nameof(SetAlmIn));
        }

        public FSharpResult<Int32, ZmcErr> GetAlmIn(Int32 axis)
        {
            // Seeded with -1 instead of 0, so if the native call leaves the variable untouched the
            // Result carries -1 rather than a valid-looking input number.
            Int32 value = -1;
            return Zmcaux.ZAux_Direct_GetAlmIn(this.Handle, axis, ref value).ToZmcResult(nameof(GetAlmIn), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> Single_Move(Int32 axis, float fdistance)
        {
            // Single-axis relative move; the distance is forwarded as given.
            return Zmcaux.ZAux_Direct_Single_Move(this.Handle, axis, fdistance).ZmcRes(nameof(Single_Move));
        }

        public FSharpResult<ValueTuple, ZmcErr> Single_MoveAbs(Int32 axis, Single fdistance)
        {
            return Zmcaux.ZAux_Direct_Single_MoveAbs(this.Handle, axis, fdistance).ZmcRes(nameof(Single_MoveAbs));
        }


        public FSharpResult<ValueTuple, ZmcErr> SetDatumIn(Int32 axis, Int32 value)
        {
            return Zmcaux.ZAux_Direct_SetDatumIn(this.Handle, axis, value).ZmcRes(nameof(SetDatumIn));
        }

        public FSharpResult<Int32, ZmcErr> GetDatumIn(Int32 axis)
        {
            // Same -1 seed as GetAlmIn.
            Int32 value = -1;
            return Zmcaux.ZAux_Direct_GetDatumIn(this.Handle, axis, ref value).ToZmcResult(nameof(GetDatumIn), value);
        }

        public FSharpResult<ValueTuple, ZmcErr> Single_Datum(Int32 axis, Int32 mode)
        {
            // The homing mode is a raw Int32 passed straight through, unlike the enum-typed modes
            // elsewhere.
            return Zmcaux.ZAux_Direct_Single_Datum(this.Handle, axis, mode).ZmcRes(nameof(Single_Datum));
        }

        public FSharpResult<bool, ZmcErr> GetHomeStatus(Int32 axis)
        {
            UInt32 value = default;
            // Read as UInt32 and collapsed to bool with != 0, so any non-zero status counts as
            // true.
            return Zmcaux.ZAux_Direct_GetHomeStatus(this.Handle, axis, ref value).ToZmcResult(nameof(GetHomeStatus), value != 0);
        }


        public FSharpResult<ValueTuple, ZmcErr> Single_Vmove(Int32 axis, VMoveDirection dir)
        {
            // VMoveDirection is sent by its int value.
            return Zmcaux.ZAux_Direct_Single_Vmove(this.Handle, axis, (int)dir).ZmcRes(nameof(Single_Vmove));
        }

        public FSharpResult<ValueTuple, ZmcErr> Single_Cancel(Int32 axis, StopMode mode)
        {
            // StopMode is sent by its int value, as in RapidStop and CancelAxes.
            return Zmcaux.ZAux_Direct_Single_Cancel(this.Handle, axis, (int)mode).ZmcRes(nameof(Single_Cancel));
        }


        public FSharpResult<ValueTuple, ZmcErr> SetAxisAddress(Int32 axis, Int32 value)
        {
            return Zmcaux.ZAux_Direct_SetAxisAddress(this.Handle, axis, value).ZmcRes(nameof(SetAxisAddress));
        }

        public FSharpResult<Int32, ZmcErr> GetAxisAddress(Int32 axis)
        {
            // Same -1 seed as the other input and address getters.
            Int32 value = -1;
            return Zmcaux.ZAux_Direct_GetAxisAddress(this.Handle, axis, ref value).ToZmcResult(nameof(GetAxisAddress), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> BusCmd_InitBus()
        {
            // Bus-level command that takes only the handle.
            return Zmcaux.ZAux_BusCmd_InitBus(this.Handle).ZmcRes(nameof(BusCmd_InitBus));
        }

        public FSharpResult<Int32, ZmcErr> BusCmd_GetDriveTorque(uint axis)
        {
            // Bus commands take the axis as uint rather than Int32; the torque is seeded with -1.
            Int32 value = -1;
            return Zmcaux.ZAux_BusCmd_GetDriveTorque(this.Handle, axis, ref value).ToZmcResult(nameof(BusCmd_GetDriveTorque), value);
        }

        public FSharpResult<bool, ZmcErr> BusCmd_GetHomeStatus(uint axis)
        {
            UInt32 value = default;
            // Same UInt32-to-bool conversion as GetHomeStatus, via the bus-command native call.
            return Zmcaux.ZAux_BusCmd_GetHomeStatus(this.Handle, axis, ref value).ToZmcResult(nameof(BusCmd_GetHomeStatus), value != 0);
        }

        public FSharpResult<ValueTuple, ZmcErr> BusCmd_DriveClear(uint axis, uint mode)
        {
            // Both axis and mode are forwarded as uint without checks.
            return Zmcaux.ZAux_BusCmd_DriveClear(this.Handle, axis, mode).ZmcRes(nameof(BusCmd_DriveClear));
        }


        public FSharpResult<ZmcControllerInfo, ZmcErr> GetControllerInfo()
        {
            // Three builders with default capacity receive the controller's text fields from the
            // native call.
            var softType = new System.Text.StringBuilder();
            var softVersion = new System.Text.StringBuilder();
            var controllerId = new System.Text.StringBuilder();
            // The overload taking a lambda defers building ZmcControllerInfo, so the strings are
            // read from the builders only when ToZmcResult calls the lambda.
            return Zmcaux.ZAux_GetControllerInfo(Handle, softType, softVersion, controllerId)
                .ToZmcResult(nameof(GetControllerInfo), () => new ZmcControllerInfo(
                    SoftType: softType.ToString(),
                    SoftVersion: softVersion.ToString(),
                    ControllerId: controllerId.ToString()
                ));
        }

        public FSharpResult<ZmcSysSpec, ZmcErr> GetSysSpecification()
        {
            // The native call fills two scalars by ref and four counts into the byte array.
            UInt16 maxVirtAxises = default;
            Byte maxMotors = default;
            // Exactly four bytes, read back below as inputs, outputs, ADs and DAs in index order 0
            // to 3.
            Byte[] maxIOs = new byte[4];
            // The record is built inside a lambda, so the array and scalars are read after the
            // native call has written them.
            return Zmcaux.ZAux_GetSysSpecification(Handle, ref maxVirtAxises, ref maxMotors, maxIOs)
                .ToZmcResult(nameof(GetSysSpecification), () => new ZmcSysSpec(
                    MaxVirtAxises: maxVirtAxises,
                    MaxMotors: maxMotors,
                    MaxIns: maxIOs[0],
                    MaxOuts: maxIOs[1],
                    MaxADs: maxIOs[2],
                    MaxDAs: maxIOs[3]
                    ));
        }


        /// <summary>
        /// 读取总线驱动器驱动器内参数
        /// </summary>
        /// <param name="node"></param>
        /// <param name="index"></param>
        /// <param name="subindex"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public FSharpResult<Int32, ZmcErr> BusCmd_NodePdoRead(UInt32 node, UInt32 index, UInt32 subindex, UInt32 type)
        {
            // Seeded with default (0); the PDO value comes back through the ref argument.
            Int32 value = default;
            return Zmcaux.ZAux_BusCmd_NodePdoRead(Handle, node, index, subindex, type, ref value).ToZmcResult(nameof(BusCmd_NodePdoRead), value);
        }

        public FSharpResult<Int32, ZmcErr> BusCmd_NodePdoWrite(UInt32 node, UInt32 index, UInt32 subindex, UInt32 type, Int32 value)
        {
            // There is no value to read back, so the Result simply echoes the value that was
            // written.
            return Zmcaux.ZAux_BusCmd_NodePdoWrite(Handle, node, index, subindex, type, value).ToZmcResult(nameof(BusCmd_NodePdoWrite), value);
        }

        /// <summary>
        /// Slot-and-node addressed SDO read; the ZmcSdoKind enum is cast to UInt32 to tell the
        /// native side the data type.
        /// </summary>
        public FSharpResult<Int32, ZmcErr> BusCmd_SDORead(UInt32 slot, UInt32 node, UInt32 index, UInt32 subindex, ZmcSdoKind type)
        {
            Int32 value = 0;
            // The value is written by ref and returned only through ToZmcResult.
            return Zmcaux.ZAux_BusCmd_SDORead(Handle, slot, node, index, subindex, (UInt32)type, ref value)
                .ToZmcResult(nameof(BusCmd_SDORead), value);
        }


        public FSharpResult<ValueTuple, ZmcErr> BusCmd_SDOWrite(UInt32 slot, UInt32 node, UInt32 index, UInt32 subindex, ZmcSdoKind type, Int32 value)
        {
            // Slot-and-node addressed SDO write, with the same enum-to-UInt32 cast as the read.
            return Zmcaux.ZAux_BusCmd_SDOWrite(Handle, slot, node, index, subindex, (UInt32)type, value)
                .ZmcRes(nameof(BusCmd_SDOWrite));
        }


        /// <summary>
        /// Overload addressed by axis instead of slot and node; it calls a different native
        /// function but reports errors under the same BusCmd_SDORead name.
        /// </summary>
        public FSharpResult<Int32, ZmcErr> BusCmd_SDORead(UInt32 axis, UInt32 index, UInt32 subindex, ZmcSdoKind type)
        {
            Int32 value = 0;
            return Zmcaux.ZAux_BusCmd_SDOReadAxis(Handle, axis, index, subindex, (UInt32)type, ref value)
                .ToZmcResult(nameof(BusCmd_SDORead), value);
        }

        /// <summary>
        /// Axis-addressed write, reporting errors under the same name as the slot-and-node
        /// overload.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> BusCmd_SDOWrite(UInt32 axis, UInt32 index, UInt32 subindex, ZmcSdoKind type, Int32 value)
        {
            return Zmcaux.ZAux_BusCmd_SDOWriteAxis(Handle, axis, index, subindex, (UInt32)type, value)
                .ZmcRes(nameof(BusCmd_SDOWrite));
        }



        /// <summary>
        /// 读IO的输入的电平。
        /// </summary>
        /// <param name="ionum"></param>
        /// <returns></returns>
        public FSharpResult<bool, ZmcErr> GetIn(Int32 ionum)
        {
            // Seeded with 0, so an untouched variable reads as off.
            UInt32 ret = default;
            // Only an exact 1 maps to true; any other value, including 2, gives false.
            return Zmcaux.ZAux_Direct_GetIn(this.Handle, ionum, ref ret).ToZmcResult(nameof(GetIn), ret == 1);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetOp(Int32 ionum, bool onoff)
        {
            // bool is encoded as 1 or 0 before the native write.
            UInt32 newvalue = (UInt32)(onoff ? 1 : 0);
            return Zmcaux.ZAux_Direct_SetOp(Handle, ionum, newvalue).ZmcRes(nameof(SetOp));
        }


        public FSharpResult<bool, ZmcErr> GetOp(Int32 ionum)
        {
            UInt32 ret = default;
            // Same strict == 1 test as GetIn.
            return Zmcaux.ZAux_Direct_GetOp(Handle, ionum, ref ret).ToZmcResult(nameof(GetOp), ret == 1);
        }


        /// <summary>
        /// 设置状态取反。
        /// </summary>
        /// <param name="ionum"></param>
        /// <param name="ifInvert"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> SetInvertIn(Int32 ionum, bool ifInvert)
        {
            // The invert flag is sent as int 1 or 0.
            var ret = ifInvert ? 1 : 0;
            return Zmcaux.ZAux_Direct_SetInvertIn(this.Handle, ionum, ret).ZmcRes(nameof(SetInvertIn));
        }

        public FSharpResult<bool, ZmcErr> GetInvertIn(Int32 ionum)
        {
            int ret = 0;
            // The native code and the written value are kept separately, then combined into the
            // Result.
            var res = Zmcaux.ZAux_Direct_GetInvertIn(this.Handle, ionum, ref ret);
            // Unlike GetIn, any non-zero value counts as inverted.
            var status = ret != 0;
            return res.ToZmcResult(nameof(GetInvertIn), status);
        }

        /// <summary>
        /// 输出PWM波形的频率
        /// </summary>
        /// <param name="ionum"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> SetPwmFreq(Int32 ionum, Single val)
        {
            // Frequency and duty are separate native settings; each has its own setter and getter.
            return Zmcaux.ZAux_Direct_SetPwmFreq(this.Handle, ionum, val).ZmcRes(nameof(SetPwmFreq));
        }

        public FSharpResult<Single, ZmcErr> GetPwmFreq(Int32 ionum)
        {
            // Same Single-by-ref pattern as the axis getters.
            Single val = default;
            return Zmcaux.ZAux_Direct_GetPwmFreq(this.Handle, ionum, ref val).ToZmcResult(nameof(GetPwmFreq), val);
        }


        public FSharpResult<ValueTuple, ZmcErr> SetPwmDuty(Int32 ionum, Single duty)
        {
            // Duty value forwarded unchanged; no range is enforced here.
            return Zmcaux.ZAux_Direct_SetPwmDuty(this.Handle, ionum, duty).ZmcRes(nameof(SetPwmDuty));
        }

        public FSharpResult<Single, ZmcErr> GetPwmDuty(Int32 ionum)
        {
            Single duty = default;
            return Zmcaux.ZAux_Direct_GetPwmDuty(this.Handle, ionum, ref duty).ToZmcResult(nameof(GetPwmDuty), duty);
        }


        public FSharpResult<bool, ZmcErr> GetMerge(Int32 axis)
        {
            Int32 value = -1;
            // Seeded with -1 and tested with == 1, so only an explicit 1 from the native side
            // yields true.
            return Zmcaux.ZAux_Direct_GetMerge(Handle, axis, ref value).ToZmcResult(nameof(GetMerge), value == 1);
        }

        public FSharpResult<ValueTuple, ZmcErr> SetMerge(Int32 axis, bool onoff)
        {
            // bool becomes 1 or 0 before the native write, mirroring the read's == 1 test.
            var value = onoff ? 1 : 0;
            return Zmcaux.ZAux_Direct_SetMerge(Handle, axis, value).ZmcRes(nameof(SetMerge));
        }


        public FSharpResult<float, ZmcErr> GetZsmooth(Int32 axis)
        {
            Single radius = default;
            // Same Single-by-ref getter pattern, returned as float.
            return Zmcaux.ZAux_Direct_GetZsmooth(Handle, axis, ref radius).ToZmcResult(nameof(GetZsmooth), radius);
        }

        public FSharpResult<ValueTuple, ZmcErr> SetZsmooth(Int32 axis, Single radius)
        {
            return Zmcaux.ZAux_Direct_SetZsmooth(Handle, axis, radius).ZmcRes(nameof(SetZsmooth));
        }


        public FSharpResult<int, ZmcErr> GetCornerMode(Int32 axis)
        {
            Int32 mode = default;
            // The corner mode is handled as a raw Int32 in both directions.
            return Zmcaux.ZAux_Direct_GetCornerMode(Handle, axis, ref mode).ToZmcResult(nameof(GetCornerMode), mode);
        }

        public FSharpResult<ValueTuple, ZmcErr> SetCornerMode(Int32 axis, Int32 mode)
        {
            return Zmcaux.ZAux_Direct_SetCornerMode(Handle, axis, mode).ZmcRes(nameof(SetCornerMode));
        }


        public FSharpResult<float, ZmcErr> GetDecelAngle(Int32 axis)
        {
            Single rad = default;
            // Angle getters and setters pass the value through unchanged; no unit conversion is
            // done here.
            return Zmcaux.ZAux_Direct_GetDecelAngle(Handle, axis, ref rad).ToZmcResult(nameof(GetDecelAngle), rad);
        }

        public FSharpResult<ValueTuple, ZmcErr> SetDecelAngle(Int32 axis, Single rad)
        {
            return Zmcaux.ZAux_Direct_SetDecelAngle(Handle, axis, rad).ZmcRes(nameof(SetDecelAngle));
        }


        public FSharpResult<Single, ZmcErr> GetStopAngle(Int32 axis)
        {
            Single rad = default;
            // Same pattern as GetDecelAngle.
            return Zmcaux.ZAux_Direct_GetStopAngle(Handle, axis, ref rad).ToZmcResult(nameof(GetStopAngle), rad);
        }

        public FSharpResult<ValueTuple, ZmcErr> SetStopAngle(Int32 axis, Single rad)
        {
            return Zmcaux.ZAux_Direct_SetStopAngle(Handle, axis, rad).ZmcRes(nameof(SetStopAngle));
        }

        /// <summary>
        /// Raw coil write: numOfBits is passed separately from the byte span, so data must hold at
        /// least (numOfBits + 7) / 8 bytes; that is not checked in this overload.
        /// </summary>
        public FSharpResult<ValueTuple, ZmcErr> Modbus_Set0x(ushort start, ushort numOfBits, ReadOnlySpan<byte> data)
        {
            unsafe
            {
                // An empty span pins to a null pointer; the bool overload below reaches that only
                // when flags is empty.
                fixed (byte* dataptr = &data.GetPinnableReference())
                {
                    return Zmcaux.ZAux_Modbus_Set0x(this.Handle, start, numOfBits, dataptr).ZmcRes(nameof(Modbus_Set0x));
                }

            }
        }


        /// <summary>
        /// 设置多个线圈
        /// </summary>
        /// <param name="start"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> Modbus_Set0x(ushort start, ReadOnlySpan<bool> flags)
        {
            // Coil count taken from the span length; casting to ushort wraps counts above 65535.
            ushort len = (ushort)flags.Length;
            // One bit per coil, rounded up to whole bytes: 3 flags need 1 byte, 9 flags need 2.
            // Stack-allocated memory starts zeroed, so only the true bits need setting.
            Span<byte> buffer = stackalloc byte[(len + 7) / 8];
            // Packs least significant bit first: flag i goes to byte i / 8, bit i % 8.
            for (int i = 0; i < len; i++)
            {
                if (flags[i])
                {
                    int idx = i / 8;
                    int bitpos = i % 8;
                    // Example: flags {true, false, true} set bits 0 and 2 of byte 0, giving 0b101
                    // = 5.
                    buffer[idx] |= (byte)(1 << bitpos);
                }
            }

            // Delegates to the raw overload with the coil count, so the native side reads exactly
            // len bits from the packed buffer.
            return Modbus_Set0x(start, len, buffer);
        }

        /// <summary>
        /// 读取线圈缓存区的多个线圈状态。()
        /// </summary>
        /// <param name="start"></param>
        /// <param name="numOfBits"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public FSharpResult<int, ZmcErr> Modbus_Get0x(ushort start, ushort numOfBits, Span<byte> buffer)
        {
            // Bytes the native side will write for numOfBits coils, rounded up: 10 coils need 2
            // bytes, 16 need 2, 17 need 3.
            var requiredBytes = (numOfBits + 7) / 8;
            // Checked before pinning so the native call cannot write past the caller's span.
            if (buffer.Length < requiredBytes)
            {
                throw new ArgumentException($"too small buffer for {nameof(Modbus_Get0x)}, need at least {requiredBytes} bytes.", nameof(buffer));
            }
            unsafe
            {
                fixed (byte* bufferptr = &buffer.GetPinnableReference())
                {
                    // On success the Result carries the number of bytes filled, not the number of
                    // coils.
                    return Zmcaux.ZAux_Modbus_Get0x(this.Handle, start, numOfBits, bufferptr)
                        .ToZmcResult(nameof(Modbus_Get0x), requiredBytes);
                }
            }
        }


        /// <summary>
        /// 读取线圈缓存区的多个线圈状态。
        /// </summary>
        /// <param name="start"></param>
        /// <param name="numOfBits"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public FSharpResult<int, ZmcErr> Modbus_Get0x(ushort start, ushort numOfBits, Span<bool> buffer)
        {
            // Same rounding as the byte overload, used to size a scratch buffer on the stack.
            var bytesNeeded = (numOfBits + 7) / 8;
            // Scratch bitfield the raw read fills; at most 8192 bytes, since numOfBits is a
            // ushort.
            Span<byte> bitfieldBuf = stackalloc byte[bytesNeeded];
            // Reads into the scratch buffer first; the byte overload's own length check always
            // passes because the buffer is sized exactly.
            var bytesRes = Modbus_Get0x(start, numOfBits, bitfieldBuf);
            // A native failure is passed on as an error with the same ZmcErr, re-typed to this
            // method's Result.
            if (bytesRes.IsError)
            {
                return FSharpResult<int, ZmcErr>.NewError(bytesRes.ErrorValue);
            }
            // The bool span is only checked after the native read has already run, so a too-short
            // span throws after the coils were fetched.
            if (buffer.Length < numOfBits)
            {
                throw new ArgumentException($"too small buffer for {nameof(Modbus_Get0x)}, need {numOfBits} bools.", nameof(buffer));
            }

            // 转换为bool数组
            for (int i = 0; i < numOfBits; i++)
            {
                // Unpacks with the same least-significant-bit-first layout used by the Set0x bool
                // overload.
                int byteIdx = i / 8;
                int bitPosInByte = i % 8;
                // Example: scratch byte 0x05 with numOfBits 3 fills buffer with true, false, true.
                buffer[i] = (bitfieldBuf[byteIdx] & (1 << bitPosInByte)) != 0;
            }

            // Unlike the byte overload, success reports the coil count rather than the byte count.
            return FSharpResult<int, ZmcErr>.NewOk(numOfBits);
        }


        /// <summary>
        /// modbus 4x Set data.
        /// </summary>
        /// <param name="start">start address to write</param>
        /// <param name="data"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> Modbus_Set4x(ushort start, ReadOnlySpan<ushort> data)
        {
            // Register count from the span length; the ushort cast wraps lengths above 65535.
            var writenum = (ushort)data.Length;
            unsafe
            {
                fixed (ushort* dataptr = &data.GetPinnableReference())
                {
                    // Each ushort in data is one register written starting at start.
                    return Zmcaux.ZAux_Modbus_Set4x(this.Handle, start, writenum, dataptr).ZmcRes(nameof(Modbus_Set4x));
                }
            }
        }

        /// <summary>
        /// Given a span, fill it with the 4x registers.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="num"></param>
        /// <param name="buffer"></param>
        /// <returns>num of data read</returns>
        /// <exception cref="ArgumentException"></exception>
        public FSharpResult<int, ZmcErr> Modbus_Get4x(ushort start, ushort num, Span<ushort> buffer)
        {
            // The native call writes num registers, so the span must hold at least that many.
            if (buffer.Length < num)
            {
                throw new ArgumentException($"too small buffer for Modbus_Get4x", nameof(buffer));
            }
            unsafe
            {
                fixed (ushort* buf = &buffer.GetPinnableReference())
                {
                    var ret = Zmcaux.ZAux_Modbus_Get4x(this.Handle, start, num, buf);
                    // Success reports num as the count read; the value does not come from the
                    // native side.
                    Int32 readnum = num;
                    return ret.ToZmcResult(nameof(Modbus_Get4x), readnum);
                }
            }
        }


        public FSharpResult<ValueTuple, ZmcErr> Modbus_Set4x_Float(ushort start, ReadOnlySpan<float> data)
        {
            // Count is the number of floats, cast to ushort; how many registers each occupies is
            // left to the native call.
            var writenum = (ushort)data.Length;
            unsafe
            {
                fixed (float* dataptr = &data.GetPinnableReference())
                {
                    return Zmcaux.ZAux_Modbus_Set4x_Float(this.Handle, start, writenum, dataptr).ZmcRes(nameof(Modbus_Set4x_Float));
                }
            }
        }

        public FSharpResult<ValueTuple, ZmcErr> Modbus_Get4x_Float(ushort start, ushort len, Span<float> buffer)
        {
            // The buffer must hold len floats; the Result has no payload, so the data is only in
            // buffer.
            if (len > buffer.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(len)}不得超过缓存区长度({buffer.Length})");
            }

            unsafe
            {
                fixed (float* bufferptr = &buffer.GetPinnableReference())
                {
                    // Code mapped with ZmcRes, so success carries no count, unlike Modbus_Get4x.
                    return Zmcaux.ZAux_Modbus_Get4x_Float(Handle, start, len, bufferptr).ZmcRes(nameof(Modbus_Get4x_Float));
                }
            }
        }



        public FSharpResult<ValueTuple, ZmcErr> Modbus_Set4x_Long(ushort start, ReadOnlySpan<int> data)
        {
            // Count is the number of ints, cast to ushort like the float variant.
            var writenum = (ushort)data.Length;
            unsafe
            {
                fixed (int* dataptr = &data.GetPinnableReference())
                {
                    return Zmcaux.ZAux_Modbus_Set4x_Long(Handle, start, writenum, dataptr).ZmcRes(nameof(Modbus_Set4x_Long));
                }
            }
        }

        public FSharpResult<ValueTuple, ZmcErr> Modbus_Get4x_Long(ushort start, ushort len, Span<int> buffer)
        {
            // Same length guard as Modbus_Get4x_Float.
            if (len > buffer.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(len)}不得超过缓存区长度({buffer.Length})");
            }

            unsafe
            {
                fixed (int* bufferptr = &buffer.GetPinnableReference())
                {
                    // The native call fills len ints; success carries no count.
                    return Zmcaux.ZAux_Modbus_Get4x_Long(Handle, start, len, bufferptr).ZmcRes(nameof(Modbus_Get4x_Long));
                }
            }
        }

        public FSharpResult<ValueTuple, ZmcErr> Modbus_Set4x_String(ushort start, string data)
        {
            // writenum is the string's UTF-16 character count, cast to ushort.
            ushort writenum = (ushort)data.Length;
            return Zmcaux.ZAux_Modbus_Set4x_String(Handle, start, writenum, data).ZmcRes(nameof(Modbus_Set4x_String));
        }


        public FSharpResult<string, ZmcErr> Modbus_Get4x_String(ushort start, ushort num)
        {
            // The builder's capacity is num and the native side writes the text into it; the
            // Result carries whatever the builder holds afterwards.
            var sb = new System.Text.StringBuilder((int)num);
            return Zmcaux.ZAux_Modbus_Get4x_String(Handle, start, num, sb).ToZmcResult(nameof(Modbus_Get4x_String), sb.ToString());
        }



        /// <summary>
        /// 暂停轴运动
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> MovePause(Int32 axis, PauseMode mode)
        {
            // PauseMode is sent by its Int32 value for the given axis.
            return Zmcaux.ZAux_Direct_MovePause(Handle, axis, (Int32)mode).ZmcRes(nameof(MovePause));
        }

        /// <summary>
        /// 继续轴运动
        /// </summary>
        /// <param name="iaxis"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> MoveResume(Int32 iaxis, PauseMode mode)
        {
            // Only the axis is forwarded to the native resume call.
            return Zmcaux.ZAux_Direct_MoveResume(Handle, iaxis).ZmcRes(nameof(MoveResume));
        }

        /// <summary>
        /// 在指定坐标或者距离的位置插入OP在指定位置置位指定值。可以和MOVE、MOVEABS、MOVETABLE等所有插补运动指令一起使用。
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="ioOutNum"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> MoveOP(Int32 axis, Int32 ioOutNum, Int32 value)
        {
            // The output number and value are queued against the axis and forwarded unchanged.
            return Zmcaux.ZAux_Direct_MoveOp(Handle, axis, ioOutNum, value).ZmcRes(nameof(MoveOP));
        }

        /// <summary>
        /// 在指定坐标或者距离的位置插入OP在指定位置输出指定的脉冲。可以和MOVE、MOVEABS、MOVETABLE等所有插补运动指令一起使用。
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="ioOutNum"></param>
        /// <param name="value"></param>
        /// <param name="pulseTime">关闭IO的延时，ms为毫秒。</param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> MoveOP2(Int32 axis, Int32 ioOutNum, Int32 value, Int32 pulseTime)
        {
            // Same as MoveOP with the extra pulse time forwarded as given.
            return Zmcaux.ZAux_Direct_MoveOp2(Handle, axis, ioOutNum, value, pulseTime).ZmcRes(nameof(MoveOP2));
        }


        public FSharpResult<ValueTuple, ZmcErr> MoveAOut(Int32 axis, Int32 ioOutNum, Single value)
        {
            // Analog output counterpart of MoveOP, taking a Single value.
            return Zmcaux.ZAux_Direct_MoveAout(Handle, axis, ioOutNum, value).ZmcRes(nameof(MoveAOut));
        }


        public FSharpResult<ValueTuple, ZmcErr> MoveDelay(Int32 axis, Int32 iTime)
        {
            // The delay time is forwarded as given; no unit conversion is done here.
            return Zmcaux.ZAux_Direct_MoveDelay(Handle, axis, iTime).ZmcRes(nameof(MoveDelay));
        }


        /// <summary>
        /// 在指定坐标或者距离的位置等待一个已知连续数值变量对比后成立才往下运行。可以和MOVE、MOVEABS、MOVETABLE等所有插补运动指令一起使用。
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="paraname"></param>
        /// <param name="inum"></param>
        /// <param name="cmpMode"></param>
        /// <param name="fvalue"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> MoveWait(uint axis, String paraname, int inum, int cmpMode, Single fvalue)
        {
            // Parameter name, index, comparison mode and threshold all go through unchanged;
            // cmpMode is a raw int, not an enum.
            return Zmcaux.ZAux_Direct_MoveWait(Handle, axis, paraname, inum, cmpMode, fvalue).ZmcRes(nameof(MoveWait));
        }


        /// <summary>
        /// 在指定坐标或者距离的位置运行内部指令直接跳转指令。可以和MOVE、MOVEABS、MOVETABLE等所有插补运动指令一起使用。
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="tasknum"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> MoveTask(uint axis, uint tasknum, string label)
        {
            // Task number and label are forwarded as given; the label is not checked on this side.
            return Zmcaux.ZAux_Direct_MoveTask(Handle, axis, tasknum, label).ZmcRes(nameof(MoveTask));
        }


        /// <summary>
        /// 在指定坐标或者距离的位置插入PWM指令在指定位置输出PWM脉冲。可以和MOVE、MOVEABS、MOVETABLE等所有插补运动指令一起使用。
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="pwmNum"></param>
        /// <param name="pwmDuty"></param>
        /// <param name="pwmFreq"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> MovePwm(uint axis, uint pwmNum, Single pwmDuty, Single pwmFreq)
        {
            // Duty and frequency go through with the PWM channel number, all unchecked.
            return Zmcaux.ZAux_Direct_MovePwm(Handle, axis, pwmNum, pwmDuty, pwmFreq).ZmcRes(nameof(MovePwm));
        }


        /// <summary>
        /// 把一个数据表里面连续的n个数值配置到内存中。
        /// </summary>
        /// <param name="tabstart"></param>
        /// <param name="pfValue"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> SetTable(Int32 tabstart, ReadOnlySpan<Single> pfValue)
        {
            // Entry count comes from the span length, so the write covers tabstart up to tabstart
            // + num - 1.
            int num = pfValue.Length;
            unsafe
            {
                fixed (float* dataptr = &pfValue.GetPinnableReference())
                {
                    // An empty span sends a count of 0 with a null pointer.
                    return Zmcaux.ZAux_Direct_SetTable(Handle, tabstart, num, dataptr).ZmcRes(nameof(SetTable));
                }
            }
        }

        /// <summary>
        /// 把内存中连续n个表格数值读取到一个数据表里面。
        /// </summary>
        /// <param name="tabstart"></param>
        /// <param name="num"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public FSharpResult<int, ZmcErr> GetTable(Int32 tabstart, Int32 num, Span<Single> buffer)
        {
            // The native side writes num values into the buffer, so a shorter span is rejected
            // first; a negative num passes this check.
            if (buffer.Length < num)
            {
                throw new ArgumentException($"too small buffer for GetTable", nameof(buffer));
            }
            unsafe
            {
                fixed (float* tmpBuf = &buffer.GetPinnableReference())
                {
                    var ret = Zmcaux.ZAux_Direct_GetTable(Handle, tabstart, num, tmpBuf);
                    // Success reports num as the count read; the value does not come from the
                    // native side.
                    return ret.ToZmcResult(nameof(GetTable), num);
                }
            }

        }

        /// <summary>
        /// 把联动矢量速度数值配置到控制器内存中的专用表格。
        /// </summary>
        /// <param name="start"></param>
        /// <param name="pfValue"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> SetVrf(Int32 start, ReadOnlySpan<Single> pfValue)
        {
            // Same shape as SetTable: the count comes from the span and the pointer stays pinned
            // for the call.
            var len = pfValue.Length;
            unsafe
            {
                fixed (float* dataptr = &pfValue.GetPinnableReference())
                {
                    return Zmcaux.ZAux_Direct_SetVrf(Handle, start, len, dataptr).ZmcRes(nameof(SetVrf));
                }
            }
        }


        /// <summary>
        /// 读取矢量速度表格各个节点数值
        /// </summary>
        /// <param name="start"></param>
        /// <param name="len"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public FSharpResult<ValueTuple, ZmcErr> GetVrf(Int32 start, Int32 len, Span<Single> buffer)
        {
            // Same length guard as GetAllAxisPara; a negative len is not rejected.
            if (len > buffer.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(len)}不得超过缓存区长度({buffer.Length})");
            }

            unsafe
            {
                fixed (float* bufferptr = &buffer.GetPinnableReference())
                {
                    // The values land in buffer and the Result carries only the status.
                    return Zmcaux.ZAux_Direct_GetVrf(Handle, start, len, bufferptr).ZmcRes(nameof(GetVrf));
                }
            }
        }
    }


}
