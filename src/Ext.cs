/*
 * Extension methods on ZmcCtrl send raw commands and poll axis state, reporting failures as F#
 * Result errors carrying a ZmcErr. Enums give options for run mode, pausing, stopping, rotation
 * and movement direction. Homing is awaited by first polling until the axis is idle, then reading
 * its home status once.
 */
using System;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

namespace Brabevik.ZmcLibs{
    public enum BasRunMode{
        RAM = 0,
        ROM = 1,
    }


    public enum PauseMode{
        PauseCurr = 0,
        PauseBeforeNext = 1 ,
        PauseBeforeNextAndMarkDifferent = 2 
    }
    public enum RotationDirection{
        AntiClockwise,
        Clockwise
    }
    public enum StopMode {
        CancelCurrent = 0,
        CancelCached  = 1,
        CancelCurrentAndCached = 2,
        ImdtStopPulse = 3
    }
    public enum VMoveDirection{
        Rev = -1,
        Fwd = 1
    }

    public static class ZmcCtrlExt{
        /// <summary>
        /// The reply buffer is null with length 0, so reply text is discarded and only the return
        /// code becomes the Result. A null or empty proc falls back to "DirectCommand" as the name
        /// passed to ZmcRes.
        /// </summary>
        public static FSharpResult<ValueTuple, ZmcErr> DirectCommand(this ZmcCtrl ctrl, string pszCmd, string proc = null){
            var lastResult = cszmcaux.Zmcaux.ZAux_DirectCommand(ctrl.Handle, pszCmd, null,0U);
            var procName = string.IsNullOrEmpty(proc) ? nameof(DirectCommand) : proc;

            return FSharpResultExt.ZmcRes(lastResult, procName);
        }


        /// <summary>
        /// 轮询等待轴停止运动
        /// </summary>
        public static async Task<FSharpResult<ValueTuple, ZmcErr>> PollUntilAxisIdleAsync(
            this ZmcCtrl ctrl,
            int axis,
            TimeSpan pollInterval,
            System.Threading.CancellationToken ct
        )
        {
            // Exits only on idle, on a GetIfIdle error, or on cancellation, which throws
            // OperationCanceledException instead of returning an error Result.
            while(true){
                ct.ThrowIfCancellationRequested();
                var fsIdleRes = ctrl.GetIfIdle(axis);
                if(fsIdleRes.IsError) return FSharpResult<ValueTuple, ZmcErr>.NewError(fsIdleRes.ErrorValue);
                if(fsIdleRes.ResultValue) return FSharpResult<ValueTuple,ZmcErr>.NewOk(default(ValueTuple));

                // The state is checked before the first delay, so an axis that is already idle
                // returns without waiting.
                await Task.Delay(pollInterval,ct);
            }
            
        }



        public static async Task<FSharpResult<bool, ZmcErr>> PollUntilAxisHomeCompletedAsync(
            this ZmcCtrl ctrl,
            int axis,
            TimeSpan pollInterval,
            System.Threading.CancellationToken ct
        )
        {
            // Home status is read only after the axis is idle, and errors from the wait pass
            // through unchanged.
            var fsInvokeRes = await ctrl.PollUntilAxisIdleAsync(axis,pollInterval,ct);
            if(fsInvokeRes.IsError) return FSharpResult<bool,ZmcErr>.NewError(fsInvokeRes.ErrorValue);
            return ctrl.GetHomeStatus(axis);
        }
    }

}
