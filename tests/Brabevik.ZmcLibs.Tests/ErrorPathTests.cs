/*
 * These tests check the failure rules of ZmcCtrl. A malformed address leaves no open handle.
 * Output buffers too small for the requested count throw argument exceptions rather than returning
 * error results. A cancelled idle poll throws. Each error result names the procedure that produced
 * it, or the name the caller passed in.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Brabevik.ZmcLibs.Tests
{
    /// <summary>The error paths and rules that the jobs rest on.</summary>
    public class ErrorPathTests
    {
        /// <summary>
        /// The trailing dot makes the address unusable, so the error is attributed to OpenEth and
        /// Handle stays IntPtr.Zero.
        /// </summary>
        [Fact]
        public void MalformedAddressGivesAnOpenEthErrorAndNoHandle()
        {
            var ctrl = new ZmcCtrl();
            var res = ctrl.OpenEth("192.168.0.");
            Assert.Equal(nameof(ZmcCtrl.OpenEth), res.ErrorValue.Proc);
            Assert.Equal(IntPtr.Zero, ctrl.Handle);
        }

        /// <summary>
        /// Every buffer is one element short of the count, except in the 0x cases: nine coils need
        /// two bytes or nine bools. The short array in the GetAllAxisInfo call is the third one.
        /// </summary>
        [Fact]
        public void BufferChecksThrowBeforeTheControllerIsAsked()
        {
            using var ctrl = JobTests.Open("127.0.2.1");
            Assert.Throws<ArgumentOutOfRangeException>(() => ctrl.GetAllAxisPara("SPEED", 3, new Single[2]));
            Assert.Throws<ArgumentOutOfRangeException>(() => ctrl.GetAllAxisInfo("", 3, new Int32[3], new Single[3], new Single[2], new Int32[3]));
            Assert.Throws<ArgumentOutOfRangeException>(() => ctrl.GetVrf(0, 3, new Single[2]));
            Assert.Throws<ArgumentOutOfRangeException>(() => ctrl.Modbus_Get4x_Float(0, 3, new Single[2]));
            Assert.Throws<ArgumentException>(() => ctrl.GetTable(0, 3, new Single[2]));
            Assert.Throws<ArgumentException>(() => ctrl.Modbus_Get4x(0, 3, new UInt16[2]));
            Assert.Throws<ArgumentException>(() => ctrl.Modbus_Get0x(0, 9, new Byte[1]));
            Assert.Throws<ArgumentException>(() => ctrl.Modbus_Get0x(0, 9, new bool[8]));
        }

        /// <summary>
        /// Axis 0 moves without end, so only the 30 ms token can end the poll. The poll must then
        /// throw, and the axis must still be moving afterwards.
        /// </summary>
        [Fact]
        public async Task PollUntilAxisIdleThrowsWhenItsTokenIsCancelledFirst()
        {
            using var ctrl = JobTests.Open("127.0.2.2");
            ctrl.Single_Vmove(0, VMoveDirection.Fwd).Unwrap();
            using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(30));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => ctrl.PollUntilAxisIdleAsync(0, TimeSpan.FromMilliseconds(5), cts.Token));
            Assert.False(ctrl.GetIfIdle(0).Unwrap());
        }

        /// <summary>
        /// A given proc name replaces the default name in the error, and Execute reports its own
        /// name.
        /// </summary>
        [Fact]
        public void UnknownDirectCommandIsNamedAfterTheGivenProc()
        {
            using var ctrl = JobTests.Open("127.0.2.3");
            Assert.Equal("DirectCommand", ctrl.DirectCommand("JUMP HOME").ErrorValue.Proc);
            Assert.Equal("Home", ctrl.DirectCommand("JUMP HOME", "Home").ErrorValue.Proc);
            Assert.Equal(nameof(ZmcCtrl.Execute), ctrl.Execute("?SPEED(0)=1", 16).ErrorValue.Proc);
        }
    }
}
