/*
 * Each test works through one job of ZmcCtrl against its own loopback address: connection,
 * commands, BASIC programs, axis parameters, moves, stopping, homing, linked motion, buffered
 * actions, I/O, Modbus, TABLE/VRF memory, the bus and identity. Almost every call is followed by
 * Unwrap, so any error result fails the test with a ZmcException. Other calls check
 * ErrorValue.Proc to confirm that an error is attributed to the method that raised it. Tests that
 * share an address also share that controller's state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Xunit;

namespace Brabevik.ZmcLibs.Tests
{
    /// <summary>One test a job of JOBS.md; each opens a loopback address of its own, so no two share controller state.</summary>
    public class JobTests
    {
        /// <summary>
        /// The helper opens a controller or throws through Unwrap, and callers take ownership of
        /// the returned instance to dispose it.
        /// </summary>
        internal static ZmcCtrl Open(string ipaddr)
        {
            var ctrl = new ZmcCtrl();
            ctrl.OpenEth(ipaddr).Unwrap();
            return ctrl;
        }

        /// <summary>
        /// Closing or disposing resets Handle to zero. Later calls then fail under their own
        /// method's name, and closing a controller that was never opened is itself an error.
        /// </summary>
        [Fact]
        public void J1_OpenCloseDispose()
        {
            var ctrl = Open("127.0.1.1");
            Assert.NotEqual(IntPtr.Zero, ctrl.Handle);
            Assert.True(ctrl.Close().IsOk);
            Assert.Equal(IntPtr.Zero, ctrl.Handle);
            Assert.Equal(nameof(ZmcCtrl.GetSpeed), ctrl.GetSpeed(0).ErrorValue.Proc);

            var disposed = Open("127.0.1.1");
            disposed.Dispose();
            Assert.Equal(IntPtr.Zero, disposed.Handle);
            Assert.Equal(nameof(ZmcCtrl.GetDpos), disposed.GetDpos(0).ErrorValue.Proc);
            Assert.Equal(nameof(ZmcCtrl.Close), new ZmcCtrl().Close().ErrorValue.Proc);
        }

        /// <summary>
        /// An assignment sent through DirectCommand answers with an empty string. A query through
        /// Execute answers with the values separated by spaces.
        /// </summary>
        [Fact]
        public void J2_OnlineCommands()
        {
            using var ctrl = Open("127.0.1.2");
            Assert.Equal("", ctrl.DirectCommand("SPEED(1)=12.5", 64).Unwrap());
            Assert.True(ctrl.DirectCommand("TABLE(7)=3", proc: "SetTableByCommand").IsOk);
            Assert.Equal("12.5 3", ctrl.Execute("?SPEED(1),TABLE(7)", 64).Unwrap());
        }

        /// <summary>
        /// Pause fails with no program loaded, and BasDown fails for a missing file.
        /// </summary>
        [Fact]
        public void J3_ControllerProgram()
        {
            using var ctrl = Open("127.0.1.3");
            Assert.Equal(nameof(ZmcCtrl.Pause), ctrl.Pause().ErrorValue.Proc);
            Assert.Equal(nameof(ZmcCtrl.BasDown), ctrl.BasDown("missing.bas", BasRunMode.RAM).ErrorValue.Proc);

            // The program mixes a comment, a blank line and a label with two assignments; after
            // loading, both assignments are visible through GetSpeed and Execute.
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, ["' set up axis 2", "SPEED(2)=7", "", "start:", "TABLE(1)=2.5"]);
            ctrl.BasDown(file, BasRunMode.ROM).Unwrap();
            Assert.Equal(7f, ctrl.GetSpeed(2).Unwrap());
            Assert.Equal("2.5", ctrl.Execute("?TABLE(1)", 16).Unwrap());
            // Resume is an error unless the program has been paused first.
            Assert.True(ctrl.Resume().IsError);
            ctrl.Pause().Unwrap();
            ctrl.Resume().Unwrap();
            ctrl.Trigger().Unwrap();
        }

        /// <summary>
        /// Each Set/Get pair gets a distinct value on axis 3, so a pair wired to the wrong
        /// parameter would show up as a mismatch.
        /// </summary>
        [Fact]
        public void J4_AxisParameters()
        {
            using var ctrl = Open("127.0.1.4");
            var floats = new (Func<Int32, Single, FSharpResult<ValueTuple, ZmcErr>> Set, Func<Int32, FSharpResult<Single, ZmcErr>> Get)[]
            {
                (ctrl.SetSpeed, ctrl.GetSpeed), (ctrl.SetCreep, ctrl.GetCreep), (ctrl.SetSramp, ctrl.GetSramp),
                (ctrl.SetUnits, ctrl.GetUnits), (ctrl.SetAccel, ctrl.GetAccel), (ctrl.SetDecel, ctrl.GetDecel),
                (ctrl.SetFastDec, ctrl.GetFastDec), (ctrl.SetLspeed, ctrl.GetLspeed), (ctrl.SetDpos, ctrl.GetDpos),
                (ctrl.SetMpos, ctrl.GetMpos), (ctrl.SetOffpos, ctrl.GetOffpos), (ctrl.SetFsLimit, ctrl.GetFsLimit),
                (ctrl.SetRsLimit, ctrl.GetRsLimit), (ctrl.SetZsmooth, ctrl.GetZsmooth),
                (ctrl.SetDecelAngle, ctrl.GetDecelAngle), (ctrl.SetStopAngle, ctrl.GetStopAngle),
            };
            var ints = new (Func<Int32, Int32, FSharpResult<ValueTuple, ZmcErr>> Set, Func<Int32, FSharpResult<Int32, ZmcErr>> Get)[]
            {
                (ctrl.SetAtype, ctrl.GetAtype), (ctrl.SetInvertStep, ctrl.GetInvertStep), (ctrl.SetFwdIn, ctrl.GetFwdIn),
                (ctrl.SetRevIn, ctrl.GetRevIn), (ctrl.SetAlmIn, ctrl.GetAlmIn), (ctrl.SetDatumIn, ctrl.GetDatumIn),
                (ctrl.SetAxisAddress, ctrl.GetAxisAddress), (ctrl.SetCornerMode, ctrl.GetCornerMode),
            };
            for (var i = 0; i < floats.Length; i++)
            {
                // Float pair i gets i + 0.5, so SetSpeed (i = 0) writes 0.5 and SetDpos (i = 8)
                // writes 8.5.
                floats[i].Set(3, i + 0.5f).Unwrap();
            }
            for (var i = 0; i < ints.Length; i++)
            {
                // Integer pair i gets 100 + i.
                ints[i].Set(3, i + 100).Unwrap();
            }
            Assert.Equal(Enumerable.Range(0, floats.Length).Select(i => i + 0.5f), floats.Select(p => p.Get(3).Unwrap()));
            Assert.Equal(Enumerable.Range(100, ints.Length), ints.Select(p => p.Get(3).Unwrap()));
            ctrl.SetMerge(3, true).Unwrap();
            Assert.True(ctrl.GetMerge(3).Unwrap());
            // Types, status and the idle flag keep their defaults on an axis that only had
            // parameters set.
            Assert.Equal((0, 0, 0, true), (ctrl.GetMtype(3).Unwrap(), ctrl.GetNtype(3).Unwrap(), ctrl.GetAxisStatus(3).Unwrap(), ctrl.GetIfIdle(3).Unwrap()));

            ctrl.SetSpeed(0, 50).Unwrap();
            // DirectSetParam and SetSpeed reach the same parameter, as the cross reads through
            // DirectGetParam, GetSpeed and Execute show.
            ctrl.DirectSetParam("SPEED", 1, 60).Unwrap();
            Assert.Equal((50f, 60f), (ctrl.DirectGetParam("SPEED", 0).Unwrap(), ctrl.GetSpeed(1).Unwrap()));
            Assert.Equal("50 60", ctrl.Execute("?SPEED(0),SPEED(1)", 32).Unwrap());
            Assert.Equal(nameof(ZmcCtrl.DirectGetParam), ctrl.DirectGetParam("NO_SUCH", 0).ErrorValue.Proc);

            var speeds = new Single[4];
            ctrl.GetAllAxisPara("SPEED", 4, speeds).Unwrap();
            // Axes 0 and 1 hold 50 and 60 from above, axis 2 was never set, and axis 3 holds 0.5
            // from the float loop.
            Assert.Equal([50f, 60f, 0f, 0.5f], speeds);
            Int32[] idle = new Int32[4], status = new Int32[4];
            Single[] dpos = new Single[4], mpos = new Single[4];
            // An empty name is accepted here. The idle array reports an idle axis as -1. DPOS 8.5
            // and MPOS 9.5 on axis 3 come from float indexes 8 and 9.
            ctrl.GetAllAxisInfo("", 4, idle, dpos, mpos, status).Unwrap();
            Assert.Equal((-1, 8.5f, 9.5f), (idle[3], dpos[3], mpos[3]));
        }

        /// <summary>
        /// Relative moves add to DPOS: 10 then 5 gives 15. Absolute moves replace it.
        /// </summary>
        [Fact]
        public void J5_PointAndInterpolatedMoves()
        {
            using var ctrl = Open("127.0.1.5");
            ctrl.Single_Move(0, 10).Unwrap();
            ctrl.Single_Move(0, 5).Unwrap();
            ctrl.Single_MoveAbs(1, 4).Unwrap();
            Assert.Equal((15f, 4f), (ctrl.GetDpos(0).Unwrap(), ctrl.GetDpos(1).Unwrap()));
            ctrl.Move([0, 1], [1, 2]).Unwrap();
            Assert.Equal((16f, 6f), (ctrl.GetDpos(0).Unwrap(), ctrl.GetMpos(1).Unwrap()));
            ctrl.MoveAbs([0, 1], [-1, 0]).Unwrap();
            Assert.Equal((-1f, 0f), (ctrl.GetDpos(0).Unwrap(), ctrl.GetDpos(1).Unwrap()));
            // The circular end point is relative: from (-1, 0), adding (3, 4) lands on (2, 4).
            ctrl.MoveCirc([0, 1], 3, 4, 1.5f, 2, RotationDirection.Clockwise).Unwrap();
            Assert.Equal((2f, 4f), (ctrl.GetDpos(0).Unwrap(), ctrl.GetDpos(1).Unwrap()));
            ctrl.MoveCircAbs([0, 1], 0, 0, 1, 2, RotationDirection.AntiClockwise).Unwrap();
            Assert.Equal((0f, 0f), (ctrl.GetDpos(0).Unwrap(), ctrl.GetMpos(1).Unwrap()));
            // An out-of-range axis in the list fails the whole move, and axis 0 stays at 0.
            Assert.Equal(nameof(ZmcCtrl.Move), ctrl.Move([0, 99], [1, 1]).ErrorValue.Proc);
            Assert.Equal(0f, ctrl.GetDpos(0).Unwrap());
        }

        /// <summary>
        /// Continuous moves keep an axis busy until something stops it.
        /// </summary>
        [Fact]
        public async Task J6_ContinuousMotionStoppingPausing()
        {
            using var ctrl = Open("127.0.1.6");
            ctrl.Single_Vmove(0, VMoveDirection.Fwd).Unwrap();
            ctrl.Single_Vmove(1, VMoveDirection.Rev).Unwrap();
            ctrl.Single_Vmove(2, VMoveDirection.Fwd).Unwrap();
            Assert.False(ctrl.GetIfIdle(0).Unwrap());
            // The poll is started without awaiting, and it must still be pending 20 ms later while
            // axis 0 moves.
            var poll = ctrl.PollUntilAxisIdleAsync(0, TimeSpan.FromMilliseconds(5), CancellationToken.None);
            await Task.Delay(20);
            Assert.False(poll.IsCompleted);
            // The cancel runs on another thread, and the pending poll then completes with Ok.
            await Task.Run(() => ctrl.Single_Cancel(0, StopMode.CancelCurrent).Unwrap());
            Assert.True((await poll).IsOk);
            // Cancelling axis 1 leaves axis 2 moving, while RapidStop afterwards stops it.
            ctrl.CancelAxes([1], StopMode.CancelCurrentAndCached).Unwrap();
            Assert.Equal((true, false), (ctrl.GetIfIdle(1).Unwrap(), ctrl.GetIfIdle(2).Unwrap()));
            ctrl.RapidStop(StopMode.ImdtStopPulse).Unwrap();
            Assert.True(ctrl.GetIfIdle(2).Unwrap());

            // While the pause is set, the queued move on axis 3 holds: DPOS stays 0 and the axis
            // is not idle. Resuming lets it finish at 5.
            ctrl.MovePause(3, PauseMode.PauseCurr).Unwrap();
            ctrl.Single_Move(3, 5).Unwrap();
            Assert.Equal((0f, false), (ctrl.GetDpos(3).Unwrap(), ctrl.GetIfIdle(3).Unwrap()));
            ctrl.MoveResume(3, PauseMode.PauseCurr).Unwrap();
            Assert.Equal((5f, true), (ctrl.GetDpos(3).Unwrap(), ctrl.GetIfIdle(3).Unwrap()));
        }

        /// <summary>
        /// Homing with mode 3 resets DPOS from 7 to 0, and the home poll returns true.
        /// </summary>
        [Fact]
        public async Task J7_Homing()
        {
            using var ctrl = Open("127.0.1.7");
            ctrl.Single_Move(0, 7).Unwrap();
            Assert.False(ctrl.GetHomeStatus(0).Unwrap());
            ctrl.Single_Datum(0, 3).Unwrap();
            Assert.True((await ctrl.PollUntilAxisHomeCompletedAsync(0, TimeSpan.FromMilliseconds(1), CancellationToken.None)).Unwrap());
            Assert.Equal(0f, ctrl.GetDpos(0).Unwrap());
            // After bus init, only axis 0, which was just homed, reports a completed home.
            ctrl.BusCmd_InitBus().Unwrap();
            Assert.Equal((true, false), (ctrl.BusCmd_GetHomeStatus(0).Unwrap(), ctrl.BusCmd_GetHomeStatus(1).Unwrap()));
        }

        /// <summary>
        /// Each of axes 1 to 6 is linked to axis 0 in its own way. The expected positions are
        /// whatever each link gives after axis 0 reaches 4 and then 16.
        /// </summary>
        [Fact]
        public void J8_LinkedMotion()
        {
            using var ctrl = Open("127.0.1.8");
            ctrl.Connect(2, 0, 1).Unwrap();
            ctrl.Connpath(0.5f, 0, 2).Unwrap();
            ctrl.SetTable(0, [1, 4]).Unwrap();
            ctrl.Cam(3, 0, 1, 2, 10).Unwrap();
            ctrl.Cambox(4, 0, 1, 1, 12, 0, 0, 0).Unwrap();
            ctrl.Movelink(5, 8, 8, 1, 1, 0, 0, 0).Unwrap();
            ctrl.Moveslink(6, -2, 8, 1, 1, 0, 0, 0).Unwrap();
            ctrl.Single_Move(0, 4).Unwrap();
            // Axis 1 follows at twice the distance (4 to 8), and axis 2 at half (4 to 2).
            Assert.Equal(new[] { 8f, 2f, 6f, 1f, 4f, -1f }, Enumerable.Range(1, 6).Select(a => ctrl.GetDpos(a).Unwrap()));
            Assert.False(ctrl.GetIfIdle(5).Unwrap());
            // After this cancel, axis 1 holds 8 while axis 0 moves on. Axis 2 keeps following: 16
            // × 0.5 gives 8.
            ctrl.Single_Cancel(1, StopMode.CancelCurrent).Unwrap();
            ctrl.Single_Move(0, 12).Unwrap();
            Assert.Equal(new[] { 8f, 8f, 6f, 3f, 8f, -2f }, Enumerable.Range(1, 6).Select(a => ctrl.GetDpos(a).Unwrap()));
            // Axis 5 was still busy after the first move and is idle after the second.
            Assert.True(ctrl.GetIfIdle(5).Unwrap());
        }

        [Fact]
        public async Task J9_ActionsInTheMotionBuffer()
        {
            using var ctrl = Open("127.0.1.9");
            // MoveTask fails before a program defining the label is loaded.
            Assert.Equal(nameof(ZmcCtrl.MoveTask), ctrl.MoveTask(0, 1, "refill").ErrorValue.Proc);
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, ["refill:", "TABLE(9)=4"]);
            ctrl.BasDown(file, BasRunMode.RAM).Unwrap();
            ctrl.SetTable(9, [0]).Unwrap();

            // Pausing before the next entry holds every buffered action queued after it, so
            // outputs and PWM stay unchanged until the resume.
            ctrl.MovePause(0, PauseMode.PauseBeforeNext).Unwrap();
            ctrl.MoveOP(0, 3, 1).Unwrap();
            ctrl.MoveOP2(0, 4, 1, 30).Unwrap();
            ctrl.MoveAOut(0, 1, 2.5f).Unwrap();
            ctrl.MoveDelay(0, 10).Unwrap();
            ctrl.MoveWait(0, "DPOS", 1, 1, 0).Unwrap();
            ctrl.MoveTask(0, 1, "refill").Unwrap();
            ctrl.MovePwm(0, 1, 0.25f, 1000).Unwrap();
            Assert.Equal((false, 0f), (ctrl.GetOp(3).Unwrap(), ctrl.GetPwmDuty(1).Unwrap()));
            ctrl.MoveResume(0, PauseMode.PauseBeforeNext).Unwrap();
            // All queued actions have run by the time MoveResume returns: both outputs are on, PWM
            // is set, and the refill task wrote 4 into TABLE(9).
            Assert.Equal((true, true, 0.25f, 1000f), (ctrl.GetOp(3).Unwrap(), ctrl.GetOp(4).Unwrap(), ctrl.GetPwmDuty(1).Unwrap(), ctrl.GetPwmFreq(1).Unwrap()));
            Assert.Equal("4", ctrl.Execute("?TABLE(9)", 16).Unwrap());
            // Output 4 was set with a 30 ms time and should switch itself off. The loop waits at
            // most 2 seconds so a stuck output fails the test instead of hanging.
            var watch = Stopwatch.StartNew();
            while (ctrl.GetOp(4).Unwrap() && watch.ElapsedMilliseconds < 2000)
            {
                await Task.Delay(5);
            }
            Assert.False(ctrl.GetOp(4).Unwrap());
            // A wait on an unknown parameter name is rejected under MoveWait.
            Assert.Equal(nameof(ZmcCtrl.MoveWait), ctrl.MoveWait(0, "NO_SUCH", 1, 1, 0).ErrorValue.Proc);
        }

        [Fact]
        public void J10_DigitalIoAndPwm()
        {
            using var ctrl = Open("127.0.1.10");
            Assert.False(ctrl.GetIn(2).Unwrap());
            ctrl.SetInvertIn(2, true).Unwrap();
            // Inverting input 2 flips its reading from false to true, and input 3 is unaffected.
            Assert.Equal((true, true, false), (ctrl.GetInvertIn(2).Unwrap(), ctrl.GetIn(2).Unwrap(), ctrl.GetIn(3).Unwrap()));
            ctrl.SetOp(5, true).Unwrap();
            Assert.Equal((true, false), (ctrl.GetOp(5).Unwrap(), ctrl.GetOp(6).Unwrap()));
            ctrl.SetPwmFreq(0, 2000).Unwrap();
            ctrl.SetPwmDuty(0, 0.3f).Unwrap();
            Assert.Equal((2000f, 0.3f), (ctrl.GetPwmFreq(0).Unwrap(), ctrl.GetPwmDuty(0).Unwrap()));
        }

        /// <summary>
        /// Modbus 4x registers are 16-bit words, and wider values span several words.
        /// </summary>
        [Fact]
        public void J11_ModbusRegisters()
        {
            using var ctrl = Open("127.0.1.11");
            ctrl.Modbus_Set4x_Float(10, [1.5f, -2f]).Unwrap();
            var floats = new Single[2];
            ctrl.Modbus_Get4x_Float(10, 2, floats).Unwrap();
            Assert.Equal([1.5f, -2f], floats);
            var raw = new UInt16[2];
            Assert.Equal(2, ctrl.Modbus_Get4x(10, 2, raw).Unwrap());
            // A float occupies two registers with the low word first, so raw[0] | raw[1] << 16
            // rebuilds its bits.
            Assert.Equal(BitConverter.SingleToInt32Bits(1.5f), raw[0] | raw[1] << 16);

            ctrl.Modbus_Set4x_Long(20, [70000, -3]).Unwrap();
            var longs = new Int32[2];
            ctrl.Modbus_Get4x_Long(20, 2, longs).Unwrap();
            Assert.Equal([70000, -3], longs);
            ctrl.Modbus_Set4x(30, [7, 8]).Unwrap();
            ctrl.Modbus_Set4x_String(31, "ZMC").Unwrap();
            ctrl.Modbus_Get4x(30, 2, raw).Unwrap();
            // Register 30 keeps 7. The string starts at 31 with two characters per register, low
            // byte first, so 31 holds 'Z' | 'M' << 8. Reading with length 4 still returns "ZMC".
            Assert.Equal(new UInt16[] { 7, 'Z' | 'M' << 8 }, raw);
            Assert.Equal("ZMC", ctrl.Modbus_Get4x_String(31, 4).Unwrap());
            // A long at the last register address would need a second register past the end, so
            // the write fails.
            Assert.Equal(nameof(ZmcCtrl.Modbus_Set4x_Long), ctrl.Modbus_Set4x_Long(UInt16.MaxValue, [1]).ErrorValue.Proc);
        }

        /// <summary>
        /// This test uses the same address as J11_ModbusRegisters, so both tests use one
        /// controller's state.
        /// </summary>
        [Fact]
        public void J11_Modbus0xBoolsAcrossAByteBoundary()
        {
            using var ctrl = Open("127.0.1.11");
            bool[] flags = [true, false, false, true, false, false, false, false, true, false, true];
            ctrl.Modbus_Set0x(100, flags).Unwrap();
            var read = new bool[11];
            Assert.Equal(11, ctrl.Modbus_Get0x(100, 11, read).Unwrap());
            Assert.Equal(flags, read);
            var bytes = new Byte[2];
            Assert.Equal(2, ctrl.Modbus_Get0x(100, 11, bytes).Unwrap());
            // Coil n goes into bit n mod 8 of byte n / 8. Coils 0 and 3 give 0b1001, and coils 8
            // and 10 give 0b101.
            Assert.Equal([0b0000_1001, 0b0000_0101], bytes);
            // Three coils from 101 take bits 0 to 2 of the byte: 101 false, 102 true, 103 true.
            // Coil 100 stays true.
            ctrl.Modbus_Set0x(101, 3, [0b0000_0110]).Unwrap();
            ctrl.Modbus_Get0x(100, 4, read).Unwrap();
            Assert.Equal([true, false, true, true], read.Take(4));
        }

        [Fact]
        public void J12_TableAndVrfMemory()
        {
            using var ctrl = Open("127.0.1.12");
            ctrl.SetTable(3, [1, 2, 3]).Unwrap();
            ctrl.SetVrf(5, [9, 8]).Unwrap();
            var table = new Single[4];
            var vrf = new Single[2];
            Assert.Equal(4, ctrl.GetTable(2, 4, table).Unwrap());
            ctrl.GetVrf(5, 2, vrf).Unwrap();
            // Reading from 2 picks up the untouched TABLE(2) as 0 before the three written values.
            Assert.Equal([0f, 1, 2, 3], table);
            Assert.Equal([9f, 8], vrf);
            // A negative start index is an error under GetTable.
            Assert.Equal(nameof(ZmcCtrl.GetTable), ctrl.GetTable(-1, 2, table).ErrorValue.Proc);
        }

        /// <summary>
        /// Reaching a node directly takes a slot and a node; reaching it through an axis uses the
        /// node set as that axis's address.
        /// </summary>
        [Fact]
        public void J13_EtherCatBus()
        {
            using var ctrl = Open("127.0.1.13");
            // SDO access fails until the bus is initialised.
            Assert.Equal(nameof(ZmcCtrl.BusCmd_SDORead), ctrl.BusCmd_SDORead(0, 1, 0x6060, 0, ZmcSdoKind.INT8).ErrorValue.Proc);
            ctrl.BusCmd_InitBus().Unwrap();
            ctrl.SetAxisAddress(2, 3).Unwrap();
            // Axis 2 now maps to node 3, so this write is read back at slot 0, node 3. As INT8,
            // 300 keeps only its low byte: 300 - 256 = 44.
            ctrl.BusCmd_SDOWrite(2, 0x6060, 0, ZmcSdoKind.INT8, 300).Unwrap();
            Assert.Equal(44, ctrl.BusCmd_SDORead(0, 3, 0x6060, 0, ZmcSdoKind.INT8).Unwrap());
            ctrl.BusCmd_SDOWrite(0, 3, 0x6077, 0, ZmcSdoKind.INT16, -120).Unwrap();
            // The drive torque read on axis 2 must equal the INT16 value just written to that
            // node.
            Assert.Equal((-120, -120), (ctrl.BusCmd_SDORead(2, 0x6077, 0, ZmcSdoKind.INT16).Unwrap(), ctrl.BusCmd_GetDriveTorque(2).Unwrap()));
            // The PDO write returns the value it was given. Reading it back as UINT16 keeps the
            // low 16 bits, 0xF, and reading as BOOL gives 1.
            Assert.Equal(0x1000F, ctrl.BusCmd_NodePdoWrite(3, 0x6040, 0, (UInt32)ZmcSdoKind.UINT16, 0x1000F).Unwrap());
            Assert.Equal(0xF, ctrl.BusCmd_NodePdoRead(3, 0x6040, 0, (UInt32)ZmcSdoKind.UINT16).Unwrap());
            Assert.Equal(1, ctrl.BusCmd_SDORead(0, 3, 0x6040, 0, ZmcSdoKind.BOOL).Unwrap());
            // Setting AXISSTATUS to 8 and then clearing the drive must bring the status back to 0.
            ctrl.DirectSetParam("AXISSTATUS", 2, 8).Unwrap();
            ctrl.BusCmd_DriveClear(2, 0).Unwrap();
            Assert.Equal(0, ctrl.GetAxisStatus(2).Unwrap());
            // A kind value cast from 9 is rejected under BusCmd_SDOWrite.
            Assert.Equal(nameof(ZmcCtrl.BusCmd_SDOWrite), ctrl.BusCmd_SDOWrite(0, 3, 0x6040, 0, (ZmcSdoKind)9, 1).ErrorValue.Proc);
        }

        [Fact]
        public void J14_ControllerIdentity()
        {
            using var ctrl = Open("127.0.1.14");
            using var other = Open("127.0.1.15");
            var info = ctrl.GetControllerInfo().Unwrap();
            Assert.NotEqual("", info.SoftType + info.SoftVersion);
            // Two addresses give two controllers with different IDs.
            Assert.NotEqual(info.ControllerId, other.GetControllerInfo().Unwrap().ControllerId);
            var spec = ctrl.GetSysSpecification().Unwrap();
            // Expected counts in order: virtual axes, motors, inputs, outputs, AD, DA.
            Assert.Equal([16, 8, 32, 16, 2, 2], new Int32[] { spec.MaxVirtAxises, spec.MaxMotors, spec.MaxIns, spec.MaxOuts, spec.MaxADs, spec.MaxDAs });
            // Each count is an exclusive bound: index count - 1 works and index count fails, for
            // outputs, inputs and axes alike.
            Assert.True(ctrl.SetOp(spec.MaxOuts - 1, true).IsOk);
            Assert.True(ctrl.SetOp(spec.MaxOuts, true).IsError);
            Assert.True(ctrl.GetIn(spec.MaxIns).IsError);
            Assert.True(ctrl.GetSpeed(spec.MaxVirtAxises).IsError);
        }

        [Fact]
        public async Task J15_Results()
        {
            using var ctrl = Open("127.0.1.16");
            ctrl.SetSpeed(0, 3).Unwrap();
            Assert.Equal(3f, ctrl.GetSpeed(0).Unwrap());
            var error = ctrl.GetSpeed(-1);
            // Unwrap on an error throws a ZmcException whose Proc and RetCode copy the error's
            // Proc and Ret, and that code is nonzero.
            var thrown = Assert.Throws<ZmcException>(() => error.Unwrap());
            Assert.Equal((nameof(ZmcCtrl.GetSpeed), error.ErrorValue.Ret), (thrown.Proc, thrown.RetCode));
            Assert.NotEqual(0, thrown.RetCode);

            var watch = Stopwatch.StartNew();
            // The Delay extension on TimeSpan completes with Ok. The check allows 25 ms for a 30
            // ms delay as slack for timer resolution.
            Assert.True((await TimeSpan.FromMilliseconds(30).Delay()).IsOk);
            Assert.True(watch.ElapsedMilliseconds >= 25);
        }
    }
}
