// Stand-in for ZMotion's C# binding cszmcaux.Zmcaux, its native library and the ZMC controller that it
// reaches over Ethernet. It is a plain in-memory controller, one per address, holding only the members
// that Brabevik.ZmcLibs calls: every answer is computed from what it was given, moves complete at once.
// Replace this file with ZMotion's own binding (and its native library) to drive a real controller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace cszmcaux
{
    public static unsafe class Zmcaux
    {
        private const Int32 ErrNotOpen = 1001, ErrAddress = 1002, ErrRange = 1003, ErrName = 1004, ErrCommand = 1005,
            ErrState = 1006, ErrFile = 1007, ErrBus = 1008, ErrType = 1009;

        private const UInt16 MaxAxes = 16;
        private const Byte MaxMotors = 8, MaxIns = 32, MaxOuts = 16, MaxADs = 2, MaxDAs = 2;
        private const Int32 PwmChannels = 4, ModbusBits = 8192, ModbusRegs = 8192, TableSize = 10000, VrfSize = 1000;

        private static readonly string[] ParamNames =
        {
            "SPEED", "ACCEL", "DECEL", "CREEP", "SRAMP", "UNITS", "FASTDEC", "LSPEED", "DPOS", "MPOS", "OFFPOS",
            "ATYPE", "MTYPE", "NTYPE", "INVERT_STEP", "AXISSTATUS", "IDLE", "FWD_IN", "REV_IN", "FS_LIMIT",
            "RS_LIMIT", "ALM_IN", "DATUM_IN", "AXIS_ADDRESS", "MERGE", "ZSMOOTH", "CORNER_MODE", "DECEL_ANGLE",
            "STOP_ANGLE",
        };

        private static readonly Regex Term = new(@"^\s*([A-Za-z_]+)\((\d+)\)\s*(?:=\s*(\S+))?\s*$");
        private static readonly object Gate = new();
        private static readonly Dictionary<string, Controller> Controllers = new();
        private static readonly Dictionary<IntPtr, Controller> Opened = new();
        private static Int64 lastHandle;

        private sealed class Fault : Exception
        {
            public Fault(Int32 code) => Code = code;

            public Int32 Code { get; }
        }

        private sealed class Link
        {
            public Int32 Ref, Follower;
            public Single Ratio, Left;
        }

        private sealed class Controller
        {
            public string Address;
            public Dictionary<string, Single>[] Axes = Enumerable.Range(0, MaxAxes).Select(_ => ParamNames.ToDictionary(
                n => n, n => n switch { "UNITS" => 1f, "IDLE" or "FWD_IN" or "REV_IN" or "ALM_IN" or "DATUM_IN" => -1f, _ => 0f },
                StringComparer.OrdinalIgnoreCase)).ToArray();
            public Queue<Action>[] Held = new Queue<Action>[MaxAxes];
            public bool[] Vmoving = new bool[MaxAxes], Homed = new bool[MaxAxes];
            public List<Link> Links = new();
            public bool[] Outputs = new bool[MaxOuts], InvertIn = new bool[MaxIns], Bits = new bool[ModbusBits];
            public Single[] Aout = new Single[MaxDAs], PwmFreq = new Single[PwmChannels], PwmDuty = new Single[PwmChannels];
            public Single[] Table = new Single[TableSize], Vrf = new Single[VrfSize];
            public UInt16[] Regs = new UInt16[ModbusRegs];
            public bool BusReady;
            public Dictionary<(UInt32, UInt32, UInt32, UInt32), Int32> Objects = new();
            public string[] Program;
            public bool ProgramPaused;

            public Single Param(Int32 axis, string name) => name.Equals("IDLE", StringComparison.OrdinalIgnoreCase)
                ? (Vmoving[axis] || Held[axis] != null || Links.Any(l => l.Follower == axis) ? 0f : -1f)
                : Axes[axis][name];

            public void SetParam(Int32 axis, string name, Single value)
            {
                Need(Axes[axis].ContainsKey(name), ErrName);
                Axes[axis][name] = value;
            }

            public Int32 Axis(Int32 axis) => Check(axis, MaxAxes);

            public UInt32 Node(UInt32 axis)
            {
                Need(BusReady, ErrBus);
                return (UInt32)Param((Int32)axis, "AXIS_ADDRESS");
            }

            /// <summary>Runs a motion command now, or keeps it in the axis's buffer while the axis is paused.</summary>
            public void Do(Int32 axis, Action action)
            {
                if (Held[Axis(axis)] != null)
                {
                    Held[axis].Enqueue(action);
                }
                else
                {
                    action();
                }
            }

            /// <summary>Moves an axis by a distance; the axes linked to it follow.</summary>
            public void Shift(Int32 axis, Single distance)
            {
                Axes[axis]["DPOS"] += distance;
                Axes[axis]["MPOS"] += distance;
                foreach (var link in Links.Where(l => l.Ref == axis).ToList())
                {
                    var step = Single.IsInfinity(link.Left) ? distance : Math.Min(Math.Abs(distance), link.Left);
                    link.Left -= Math.Abs(step);
                    if (link.Left <= 0)
                    {
                        Links.Remove(link);
                    }
                    Shift(link.Follower, link.Ratio * step);
                }
            }

            public void Follow(Int32 follower, Int32 reference, Single ratio, Single refDistance)
            {
                Axis(reference);
                Need(refDistance != 0, ErrRange);
                Do(follower, () => Links.Add(new Link { Ref = reference, Follower = follower, Ratio = ratio, Left = Math.Abs(refDistance) }));
            }

            public Single CamDistance(Int32 start, Int32 end, Single multi) => (Table[end] - Table[start]) * multi;

            public void Stop(Int32 axis)
            {
                Vmoving[axis] = false;
                Held[axis] = null;
                Links.RemoveAll(l => l.Follower == axis);
                Axes[axis]["MTYPE"] = 0;
            }

            /// <summary>Runs <c>NAME(i)=value</c>, or <c>?NAME(i)[,NAME(i)…]</c> writing the values to the response.</summary>
            public void Command(string command, StringBuilder response)
            {
                var text = command.TrimStart();
                var query = text.StartsWith('?');
                var terms = (query ? text[1..].Split(',') : new[] { text }).Select(t => Term.Match(t)).ToList();
                Need(terms.All(m => m.Success && m.Groups[3].Success != query), ErrCommand);
                foreach (var m in terms)
                {
                    var name = m.Groups[1].Value.ToUpperInvariant();
                    var index = Int32.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    if (query)
                    {
                        var value = name == "TABLE" ? Table[index] : Param(index, name);
                        response?.Append(response.Length > 0 ? " " : "").Append(value.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (name == "TABLE")
                    {
                        Table[index] = Single.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        SetParam(index, name, Single.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture));
                    }
                }
            }

            /// <summary>Runs the downloaded program's lines from a line on, past labels, blank and comment lines.</summary>
            public void RunProgram(Int32 from)
            {
                foreach (var line in Program.Skip(from).Select(l => l.Trim()))
                {
                    if (line.Length > 0 && !line.StartsWith('\'') && !line.EndsWith(':'))
                    {
                        Command(line, null);
                    }
                }
            }
        }

        private static void Need(bool ok, Int32 code)
        {
            if (!ok)
            {
                throw new Fault(code);
            }
        }

        private static Int32 Check(Int32 index, Int32 size)
        {
            Need(index >= 0 && index < size, ErrRange);
            return index;
        }

        /// <summary>Runs an action on the controller behind an open handle, under the one lock, and gives its return code.</summary>
        private static Int32 Run(IntPtr handle, Action<Controller> action)
        {
            lock (Gate)
            {
                if (!Opened.TryGetValue(handle, out var controller))
                {
                    return ErrNotOpen;
                }
                try
                {
                    action(controller);
                    return 0;
                }
                catch (Fault fault)
                {
                    return fault.Code;
                }
                catch (Exception e) when (e is IndexOutOfRangeException or ArgumentOutOfRangeException)
                {
                    return ErrRange;
                }
                catch (KeyNotFoundException)
                {
                    return ErrName;
                }
                catch (Exception e) when (e is FormatException or OverflowException)
                {
                    return ErrCommand;
                }
            }
        }

        private static Int32 Get<T>(IntPtr handle, Func<Controller, T> read, ref T value)
        {
            T result = default;
            var ret = Run(handle, c => result = read(c));
            if (ret == 0)
            {
                value = result;
            }
            return ret;
        }

        private static Int32 SetP(IntPtr handle, string name, Int32 axis, Single value) => Run(handle, c => c.SetParam(axis, name, value));

        private static Int32 GetP(IntPtr handle, string name, Int32 axis, ref Single value) => Get(handle, c => c.Param(axis, name), ref value);

        private static Int32 GetP(IntPtr handle, string name, Int32 axis, ref Int32 value) => Get(handle, c => (Int32)c.Param(axis, name), ref value);

        private static Int32 Stop(IntPtr handle, Int32 count, Int32* axes)
        {
            var list = new Span<Int32>(axes, count).ToArray();
            return Run(handle, c =>
            {
                foreach (var axis in list)
                {
                    c.Stop(c.Axis(axis));
                }
            });
        }

        // Connection and identity

        public static Int32 ZAux_OpenEth(string ipaddr, out IntPtr handle)
        {
            // Any parseable IP address opens at once and shares one in-memory controller with
            // every other handle for the same address. ZMotion's own call connects over Ethernet
            // and returns an error when no controller answers.
            handle = IntPtr.Zero;
            if (!IPAddress.TryParse(ipaddr ?? "", out var address))
            {
                return ErrAddress;
            }
            lock (Gate)
            {
                var key = address.ToString();
                if (!Controllers.TryGetValue(key, out var controller))
                {
                    Controllers[key] = controller = new Controller { Address = key };
                }
                handle = new IntPtr(++lastHandle);
                Opened[handle] = controller;
                return 0;
            }
        }

        public static Int32 ZAux_Close(IntPtr handle)
        {
            lock (Gate)
            {
                return Opened.Remove(handle) ? 0 : ErrNotOpen;
            }
        }

        public static Int32 ZAux_GetControllerInfo(IntPtr handle, StringBuilder softType, StringBuilder softVersion, StringBuilder controllerId) =>
            Run(handle, c =>
            {
                softType.Append("ZMC-STANDIN");
                softVersion.Append("1.0");
                controllerId.Append("ZMC").Append(string.Concat(IPAddress.Parse(c.Address).GetAddressBytes().Select(b => b.ToString("X2"))));
            });

        public static Int32 ZAux_GetSysSpecification(IntPtr handle, ref UInt16 maxVirtAxises, ref Byte maxMotors, Byte[] maxIOs)
        {
            var ret = Run(handle, _ => new[] { MaxIns, MaxOuts, MaxADs, MaxDAs }.CopyTo(maxIOs, 0));
            if (ret == 0)
            {
                maxVirtAxises = MaxAxes;
                maxMotors = MaxMotors;
            }
            return ret;
        }

        // Commands and programs

        public static Int32 ZAux_Execute(IntPtr handle, string pszCommand, StringBuilder psResponse, UInt32 uiResponseLength) =>
            Run(handle, c => c.Command(pszCommand, psResponse));

        public static Int32 ZAux_DirectCommand(IntPtr handle, string pszCommand, StringBuilder psResponse, UInt32 uiResponseLength) =>
            Run(handle, c => c.Command(pszCommand, psResponse));

        public static Int32 ZAux_BasDown(IntPtr handle, string pszFileName, UInt32 runMode) => Run(handle, c =>
        {
            Need(File.Exists(pszFileName), ErrFile);
            c.Program = File.ReadAllLines(pszFileName);
            c.ProgramPaused = false;
            c.RunProgram(0);
        });

        public static Int32 ZAux_Pause(IntPtr handle) => Run(handle, c =>
        {
            Need(c.Program != null, ErrState);
            c.ProgramPaused = true;
        });

        public static Int32 ZAux_Resume(IntPtr handle) => Run(handle, c =>
        {
            Need(c.Program != null && c.ProgramPaused, ErrState);
            c.ProgramPaused = false;
        });

        public static Int32 ZAux_Trigger(IntPtr handle) => Run(handle, _ => { });

        // Axis parameters

        public static Int32 ZAux_Direct_SetParam(IntPtr handle, string sParam, Int32 iaxis, Single fset) => SetP(handle, sParam, iaxis, fset);
        public static Int32 ZAux_Direct_GetParam(IntPtr handle, string sParam, Int32 iaxis, ref Single pfValue) => GetP(handle, sParam, iaxis, ref pfValue);

        public static Int32 ZAux_Direct_GetAllAxisPara(IntPtr handle, string sParam, Int32 imaxaxis, Single* pfValue) => Run(handle, c =>
        {
            for (var i = 0; i < imaxaxis; i++)
            {
                pfValue[i] = c.Param(i, sParam);
            }
        });

        public static Int32 ZAux_Direct_GetAllAxisInfo(IntPtr handle, Int32 imaxaxis, Int32* idle, Single* dpos, Single* mpos, Int32* status) => Run(handle, c =>
        {
            for (var i = 0; i < imaxaxis; i++)
            {
                idle[i] = (Int32)c.Param(i, "IDLE");
                dpos[i] = c.Param(i, "DPOS");
                mpos[i] = c.Param(i, "MPOS");
                status[i] = (Int32)c.Param(i, "AXISSTATUS");
            }
        });

        public static Int32 ZAux_Direct_SetSpeed(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "SPEED", iaxis, fValue);
        public static Int32 ZAux_Direct_GetSpeed(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "SPEED", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetCreep(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "CREEP", iaxis, fValue);
        public static Int32 ZAux_Direct_GetCreep(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "CREEP", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetSramp(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "SRAMP", iaxis, fValue);
        public static Int32 ZAux_Direct_GetSramp(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "SRAMP", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetUnits(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "UNITS", iaxis, fValue);
        public static Int32 ZAux_Direct_GetUnits(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "UNITS", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetAccel(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "ACCEL", iaxis, fValue);
        public static Int32 ZAux_Direct_GetAccel(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "ACCEL", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetDecel(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "DECEL", iaxis, fValue);
        public static Int32 ZAux_Direct_GetDecel(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "DECEL", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetFastDec(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "FASTDEC", iaxis, fValue);
        public static Int32 ZAux_Direct_GetFastDec(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "FASTDEC", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetLspeed(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "LSPEED", iaxis, fValue);
        public static Int32 ZAux_Direct_GetLspeed(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "LSPEED", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetDpos(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "DPOS", iaxis, fValue);
        public static Int32 ZAux_Direct_GetDpos(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "DPOS", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetMpos(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "MPOS", iaxis, fValue);
        public static Int32 ZAux_Direct_GetMpos(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "MPOS", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetOffpos(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "OFFPOS", iaxis, fValue);
        public static Int32 ZAux_Direct_GetOffpos(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "OFFPOS", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetAtype(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "ATYPE", iaxis, iValue);
        public static Int32 ZAux_Direct_GetAtype(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "ATYPE", iaxis, ref piValue);
        public static Int32 ZAux_Direct_GetMtype(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "MTYPE", iaxis, ref piValue);
        public static Int32 ZAux_Direct_GetNtype(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "NTYPE", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetInvertStep(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "INVERT_STEP", iaxis, iValue);
        public static Int32 ZAux_Direct_GetInvertStep(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "INVERT_STEP", iaxis, ref piValue);
        public static Int32 ZAux_Direct_GetAxisStatus(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "AXISSTATUS", iaxis, ref piValue);
        public static Int32 ZAux_Direct_GetIfIdle(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "IDLE", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetFwdIn(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "FWD_IN", iaxis, iValue);
        public static Int32 ZAux_Direct_GetFwdIn(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "FWD_IN", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetRevIn(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "REV_IN", iaxis, iValue);
        public static Int32 ZAux_Direct_GetRevIn(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "REV_IN", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetFsLimit(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "FS_LIMIT", iaxis, fValue);
        public static Int32 ZAux_Direct_GetFsLimit(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "FS_LIMIT", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetRsLimit(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "RS_LIMIT", iaxis, fValue);
        public static Int32 ZAux_Direct_GetRsLimit(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "RS_LIMIT", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetAlmIn(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "ALM_IN", iaxis, iValue);
        public static Int32 ZAux_Direct_GetAlmIn(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "ALM_IN", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetDatumIn(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "DATUM_IN", iaxis, iValue);
        public static Int32 ZAux_Direct_GetDatumIn(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "DATUM_IN", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetAxisAddress(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "AXIS_ADDRESS", iaxis, iValue);
        public static Int32 ZAux_Direct_GetAxisAddress(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "AXIS_ADDRESS", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetMerge(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "MERGE", iaxis, iValue);
        public static Int32 ZAux_Direct_GetMerge(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "MERGE", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetZsmooth(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "ZSMOOTH", iaxis, fValue);
        public static Int32 ZAux_Direct_GetZsmooth(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "ZSMOOTH", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetCornerMode(IntPtr handle, Int32 iaxis, Int32 iValue) => SetP(handle, "CORNER_MODE", iaxis, iValue);
        public static Int32 ZAux_Direct_GetCornerMode(IntPtr handle, Int32 iaxis, ref Int32 piValue) => GetP(handle, "CORNER_MODE", iaxis, ref piValue);
        public static Int32 ZAux_Direct_SetDecelAngle(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "DECEL_ANGLE", iaxis, fValue);
        public static Int32 ZAux_Direct_GetDecelAngle(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "DECEL_ANGLE", iaxis, ref pfValue);
        public static Int32 ZAux_Direct_SetStopAngle(IntPtr handle, Int32 iaxis, Single fValue) => SetP(handle, "STOP_ANGLE", iaxis, fValue);
        public static Int32 ZAux_Direct_GetStopAngle(IntPtr handle, Int32 iaxis, ref Single pfValue) => GetP(handle, "STOP_ANGLE", iaxis, ref pfValue);

        // Moves

        public static Int32 ZAux_Direct_Single_Move(IntPtr handle, Int32 iaxis, Single fDistance) =>
            Run(handle, c => c.Do(iaxis, () => c.Shift(iaxis, fDistance)));

        public static Int32 ZAux_Direct_Single_MoveAbs(IntPtr handle, Int32 iaxis, Single fDistance) =>
            Run(handle, c => c.Do(iaxis, () => c.Shift(iaxis, fDistance - c.Param(iaxis, "DPOS"))));

        public static Int32 ZAux_Direct_Move(IntPtr handle, Int32 imoveLen, Int32* piAxislist, Single* pfDisancelist) =>
            MoveList(handle, imoveLen, piAxislist, pfDisancelist, false);

        public static Int32 ZAux_Direct_MoveAbs(IntPtr handle, Int32 imoveLen, Int32* piAxislist, Single* pfDisancelist) =>
            MoveList(handle, imoveLen, piAxislist, pfDisancelist, true);

        private static Int32 MoveList(IntPtr handle, Int32 count, Int32* axisList, Single* distanceList, bool absolute)
        {
            var axes = new Span<Int32>(axisList, count).ToArray();
            var distances = new Span<Single>(distanceList, count).ToArray();
            return Run(handle, c =>
            {
                Array.ForEach(axes, a => c.Axis(a));
                c.Do(axes[0], () =>
                {
                    for (var i = 0; i < axes.Length; i++)
                    {
                        c.Shift(axes[i], distances[i] - (absolute ? c.Param(axes[i], "DPOS") : 0));
                    }
                });
            });
        }

        /// <summary>An arc ends where its first two axes reach the end point; the centre and direction only shape the path.</summary>
        public static Int32 ZAux_Direct_MoveCirc(IntPtr handle, Int32 imaxaxises, Int32* piAxislist, Single fend1, Single fend2, Single fcenter1, Single fcenter2, Int32 idirection)
        {
            Single* ends = stackalloc Single[] { fend1, fend2 };
            return imaxaxises < 2 ? ErrRange : MoveList(handle, 2, piAxislist, ends, false);
        }

        public static Int32 ZAux_Direct_MoveCircAbs(IntPtr handle, Int32 imaxaxises, Int32* piAxislist, Single fend1, Single fend2, Single fcenter1, Single fcenter2, Int32 idirection)
        {
            Single* ends = stackalloc Single[] { fend1, fend2 };
            return imaxaxises < 2 ? ErrRange : MoveList(handle, 2, piAxislist, ends, true);
        }

        public static Int32 ZAux_Direct_Single_Vmove(IntPtr handle, Int32 iaxis, Int32 idir) => Run(handle, c => c.Do(iaxis, () =>
        {
            c.Vmoving[iaxis] = true;
            c.Axes[iaxis]["MTYPE"] = idir > 0 ? 10 : 11;
        }));

        /// <summary>
        /// The imode argument is ignored here: the stub stops the axis and drops its paused buffer
        /// and links whatever mode is passed. ZMotion's cancel modes act differently, for example
        /// cancelling only the current move or only the buffered ones.
        /// </summary>
        public static Int32 ZAux_Direct_Single_Cancel(IntPtr handle, Int32 iaxis, Int32 imode) => Stop(handle, 1, &iaxis);

        public static Int32 ZAux_Direct_CancelAxisList(IntPtr handle, Int32 imaxaxises, Int32* piAxislist, Int32 imode) => Stop(handle, imaxaxises, piAxislist);

        public static Int32 ZAux_Direct_Rapidstop(IntPtr handle, Int32 imode) =>
            Run(handle, c => Enumerable.Range(0, MaxAxes).ToList().ForEach(c.Stop));

        public static Int32 ZAux_Direct_MovePause(IntPtr handle, Int32 iaxis, Int32 imode) =>
            Run(handle, c => c.Held[iaxis] ??= new Queue<Action>());

        public static Int32 ZAux_Direct_MoveResume(IntPtr handle, Int32 iaxis) => Run(handle, c =>
        {
            var held = c.Held[iaxis];
            c.Held[iaxis] = null;
            foreach (var action in held ?? new Queue<Action>())
            {
                action();
            }
        });

        public static Int32 ZAux_Direct_Single_Datum(IntPtr handle, Int32 iaxis, Int32 imode) => Run(handle, c => c.Do(iaxis, () =>
        {
            c.Axes[iaxis]["DPOS"] = 0;
            c.Axes[iaxis]["MPOS"] = 0;
            c.Homed[iaxis] = true;
        }));

        public static Int32 ZAux_Direct_GetHomeStatus(IntPtr handle, Int32 iaxis, ref UInt32 homeStatus) =>
            Get(handle, c => c.Homed[iaxis] ? 1U : 0U, ref homeStatus);

        // Linked motion

        public static Int32 ZAux_Direct_Connect(IntPtr handle, Single ratio, Int32 link_axis, Int32 move_axis) =>
            Run(handle, c => c.Follow(move_axis, link_axis, ratio, Single.PositiveInfinity));

        public static Int32 ZAux_Direct_Connpath(IntPtr handle, Single ratio, Int32 link_axis, Int32 move_axis) =>
            Run(handle, c => c.Follow(move_axis, link_axis, ratio, Single.PositiveInfinity));

        public static Int32 ZAux_Direct_Cam(IntPtr handle, Int32 iaxis, Int32 istartpoint, Int32 iendpoint, Single ftablemulti, Single fDistance) =>
            Run(handle, c =>
            {
                var distance = c.CamDistance(istartpoint, iendpoint, ftablemulti);
                c.Do(iaxis, () => c.Shift(iaxis, distance));
            });

        public static Int32 ZAux_Direct_Cambox(IntPtr handle, Int32 iaxis, Int32 istartpoint, Int32 iendpoint, Single ftablemulti, Single fDistance, Int32 ilinkaxis, Int32 ioption, Single flinkstartpos) =>
            Run(handle, c => c.Follow(iaxis, ilinkaxis, c.CamDistance(istartpoint, iendpoint, ftablemulti) / fDistance, fDistance));

        public static Int32 ZAux_Direct_Movelink(IntPtr handle, Int32 iaxis, Single fDistance, Single fLinkDis, Single fLinkAcc, Single fLinkDec, Int32 iLinkaxis, Int32 ioption, Single flinkstartpos) =>
            Run(handle, c => c.Follow(iaxis, iLinkaxis, fDistance / fLinkDis, fLinkDis));

        public static Int32 ZAux_Direct_Moveslink(IntPtr handle, Int32 iaxis, Single fDistance, Single fLinkDis, Single startsp, Single endsp, Int32 iLinkaxis, Int32 ioption, Single flinkstartpos) =>
            Run(handle, c => c.Follow(iaxis, iLinkaxis, fDistance / fLinkDis, fLinkDis));

        // Actions in the motion buffer

        public static Int32 ZAux_Direct_MoveOp(IntPtr handle, Int32 iBaseAxis, Int32 ioutnum, Int32 ivalue) => Run(handle, c =>
        {
            Check(ioutnum, MaxOuts);
            c.Do(iBaseAxis, () => c.Outputs[ioutnum] = ivalue != 0);
        });

        public static Int32 ZAux_Direct_MoveOp2(IntPtr handle, Int32 iBaseAxis, Int32 ioutnum, Int32 ivalue, Int32 iofftimems) => Run(handle, c =>
        {
            Check(ioutnum, MaxOuts);
            c.Do(iBaseAxis, () =>
            {
                c.Outputs[ioutnum] = ivalue != 0;
                Task.Delay(iofftimems).ContinueWith(_ =>
                {
                    lock (Gate)
                    {
                        c.Outputs[ioutnum] = ivalue == 0;
                    }
                });
            });
        });

        public static Int32 ZAux_Direct_MoveAout(IntPtr handle, Int32 iBaseAxis, Int32 ioutnum, Single fvalue) => Run(handle, c =>
        {
            Check(ioutnum, MaxDAs);
            c.Do(iBaseAxis, () => c.Aout[ioutnum] = fvalue);
        });

        public static Int32 ZAux_Direct_MoveDelay(IntPtr handle, Int32 iBaseAxis, Int32 itimems) => Run(handle, c =>
        {
            // The delay time is only checked to be non-negative and never waited for, so the
            // buffer moves straight on. ZMotion's call holds the axis's motion buffer for that
            // many milliseconds.
            Need(itimems >= 0, ErrRange);
            c.Do(iBaseAxis, () => { });
        });

        public static Int32 ZAux_Direct_MoveWait(IntPtr handle, UInt32 iBaseAxis, string paraname, Int32 inum, Int32 Cmp_mode, Single fvalue) => Run(handle, c =>
        {
            // The parameter name and index are only checked to exist; the comparison mode and
            // value are ignored, and nothing waits. ZMotion's call holds the axis's buffer until
            // the parameter meets the comparison.
            c.Param(inum, paraname);
            c.Do((Int32)iBaseAxis, () => { });
        });

        public static Int32 ZAux_Direct_MoveTask(IntPtr handle, UInt32 iBaseAxis, UInt32 tasknum, string labelname) => Run(handle, c =>
        {
            var line = Array.FindIndex(c.Program ?? Array.Empty<string>(), l => l.Trim() == labelname + ":");
            Need(line >= 0, ErrName);
            c.Do((Int32)iBaseAxis, () => c.RunProgram(line + 1));
        });

        public static Int32 ZAux_Direct_MovePwm(IntPtr handle, UInt32 iBaseAxis, UInt32 pwm_num, Single pwm_duty, Single pwm_freq) => Run(handle, c =>
        {
            var channel = Check((Int32)pwm_num, PwmChannels);
            c.Do((Int32)iBaseAxis, () =>
            {
                c.PwmDuty[channel] = pwm_duty;
                c.PwmFreq[channel] = pwm_freq;
            });
        });

        // Digital IO and PWM

        public static Int32 ZAux_Direct_GetIn(IntPtr handle, Int32 ionum, ref UInt32 piValue) => Get(handle, c => c.InvertIn[ionum] ? 1U : 0U, ref piValue);
        public static Int32 ZAux_Direct_SetOp(IntPtr handle, Int32 ionum, UInt32 iValue) => Run(handle, c => c.Outputs[ionum] = iValue != 0);
        public static Int32 ZAux_Direct_GetOp(IntPtr handle, Int32 ionum, ref UInt32 piValue) => Get(handle, c => c.Outputs[ionum] ? 1U : 0U, ref piValue);
        public static Int32 ZAux_Direct_SetInvertIn(IntPtr handle, Int32 ionum, Int32 bifInvert) => Run(handle, c => c.InvertIn[ionum] = bifInvert != 0);
        public static Int32 ZAux_Direct_GetInvertIn(IntPtr handle, Int32 ionum, ref Int32 piValue) => Get(handle, c => c.InvertIn[ionum] ? 1 : 0, ref piValue);
        public static Int32 ZAux_Direct_SetPwmFreq(IntPtr handle, Int32 ionum, Single fValue) => Run(handle, c => c.PwmFreq[ionum] = fValue);
        public static Int32 ZAux_Direct_GetPwmFreq(IntPtr handle, Int32 ionum, ref Single pfValue) => Get(handle, c => c.PwmFreq[ionum], ref pfValue);
        public static Int32 ZAux_Direct_SetPwmDuty(IntPtr handle, Int32 ionum, Single fValue) => Run(handle, c => c.PwmDuty[ionum] = fValue);
        public static Int32 ZAux_Direct_GetPwmDuty(IntPtr handle, Int32 ionum, ref Single pfValue) => Get(handle, c => c.PwmDuty[ionum], ref pfValue);

        // Modbus: bits packed least significant bit first; floats and longs take two registers, strings two characters a register

        public static Int32 ZAux_Modbus_Set0x(IntPtr handle, UInt16 start, UInt16 inum, Byte* pdata) => Run(handle, c =>
        {
            var bits = c.Bits.AsSpan(start, inum);
            for (var i = 0; i < inum; i++)
            {
                bits[i] = (pdata[i / 8] & (1 << (i % 8))) != 0;
            }
        });

        public static Int32 ZAux_Modbus_Get0x(IntPtr handle, UInt16 start, UInt16 inum, Byte* pdata) => Run(handle, c =>
        {
            var bits = c.Bits.AsSpan(start, inum);
            new Span<Byte>(pdata, (inum + 7) / 8).Clear();
            for (var i = 0; i < inum; i++)
            {
                pdata[i / 8] |= (Byte)(bits[i] ? 1 << (i % 8) : 0);
            }
        });

        public static Int32 ZAux_Modbus_Set4x(IntPtr handle, UInt16 start, UInt16 inum, UInt16* pdata) =>
            Run(handle, c => new Span<UInt16>(pdata, inum).CopyTo(c.Regs.AsSpan(start, inum)));

        public static Int32 ZAux_Modbus_Get4x(IntPtr handle, UInt16 start, UInt16 inum, UInt16* pdata) =>
            Run(handle, c => c.Regs.AsSpan(start, inum).CopyTo(new Span<UInt16>(pdata, inum)));

        public static Int32 ZAux_Modbus_Set4x_Float(IntPtr handle, UInt16 start, UInt16 inum, Single* pfdata) =>
            Run(handle, c => new Span<Single>(pfdata, inum).CopyTo(MemoryMarshal.Cast<UInt16, Single>(c.Regs.AsSpan(start, 2 * inum))));

        public static Int32 ZAux_Modbus_Get4x_Float(IntPtr handle, UInt16 start, UInt16 inum, Single* pfdata) =>
            Run(handle, c => MemoryMarshal.Cast<UInt16, Single>(c.Regs.AsSpan(start, 2 * inum)).CopyTo(new Span<Single>(pfdata, inum)));

        public static Int32 ZAux_Modbus_Set4x_Long(IntPtr handle, UInt16 start, UInt16 inum, Int32* pidata) =>
            Run(handle, c => new Span<Int32>(pidata, inum).CopyTo(MemoryMarshal.Cast<UInt16, Int32>(c.Regs.AsSpan(start, 2 * inum))));

        public static Int32 ZAux_Modbus_Get4x_Long(IntPtr handle, UInt16 start, UInt16 inum, Int32* pidata) =>
            Run(handle, c => MemoryMarshal.Cast<UInt16, Int32>(c.Regs.AsSpan(start, 2 * inum)).CopyTo(new Span<Int32>(pidata, inum)));

        public static Int32 ZAux_Modbus_Set4x_String(IntPtr handle, UInt16 start, UInt16 inum, string pdata) => Run(handle, c =>
        {
            var bytes = MemoryMarshal.AsBytes(c.Regs.AsSpan(start, (inum + 1) / 2));
            bytes.Clear();
            Encoding.ASCII.GetBytes(pdata.AsSpan(0, inum), bytes);
        });

        public static Int32 ZAux_Modbus_Get4x_String(IntPtr handle, UInt16 start, UInt16 inum, StringBuilder pdata) =>
            Run(handle, c => pdata.Append(Encoding.ASCII.GetString(MemoryMarshal.AsBytes(c.Regs.AsSpan(start, (inum + 1) / 2))[..inum]).Split('\0')[0]));

        // TABLE and VRF

        public static Int32 ZAux_Direct_SetTable(IntPtr handle, Int32 tabstart, Int32 numes, Single* pfValue) =>
            Run(handle, c => new Span<Single>(pfValue, numes).CopyTo(c.Table.AsSpan(tabstart, numes)));

        public static Int32 ZAux_Direct_GetTable(IntPtr handle, Int32 tabstart, Int32 numes, Single* pfValue) =>
            Run(handle, c => c.Table.AsSpan(tabstart, numes).CopyTo(new Span<Single>(pfValue, numes)));

        public static Int32 ZAux_Direct_SetVrf(IntPtr handle, Int32 vrstartnum, Int32 numes, Single* pfValue) =>
            Run(handle, c => new Span<Single>(pfValue, numes).CopyTo(c.Vrf.AsSpan(vrstartnum, numes)));

        public static Int32 ZAux_Direct_GetVrf(IntPtr handle, Int32 vrstartnum, Int32 numes, Single* pfValue) =>
            Run(handle, c => c.Vrf.AsSpan(vrstartnum, numes).CopyTo(new Span<Single>(pfValue, numes)));

        // EtherCAT bus: one object store per (slot, node, index, subindex), values cut to their type's width

        private static Int32 Cut(Int32 value, UInt32 type) => type switch
        {
            1 => value != 0 ? 1 : 0,
            2 => (SByte)value,
            3 => (Int16)value,
            4 or 7 => value,
            5 => (Byte)value,
            6 => (UInt16)value,
            _ => throw new Fault(ErrType),
        };

        private static Int32 ObjectWrite(IntPtr handle, Func<Controller, UInt32> node, UInt32 slot, UInt32 index, UInt32 subindex, UInt32 type, Int32 value) =>
            Run(handle, c => c.Objects[(slot, node(c), index, subindex)] = Cut(value, type));

        private static Int32 ObjectRead(IntPtr handle, Func<Controller, UInt32> node, UInt32 slot, UInt32 index, UInt32 subindex, UInt32 type, ref Int32 value) =>
            Get(handle, c => Cut(c.Objects.GetValueOrDefault((slot, node(c), index, subindex)), type), ref value);

        private static Func<Controller, UInt32> OnBus(UInt32 node) => c =>
        {
            Need(c.BusReady, ErrBus);
            return node;
        };

        public static Int32 ZAux_BusCmd_InitBus(IntPtr handle) => Run(handle, c => c.BusReady = true);

        public static Int32 ZAux_BusCmd_SDOWrite(IntPtr handle, UInt32 slot, UInt32 node, UInt32 index, UInt32 subindex, UInt32 type, Int32 value) =>
            ObjectWrite(handle, OnBus(node), slot, index, subindex, type, value);

        public static Int32 ZAux_BusCmd_SDORead(IntPtr handle, UInt32 slot, UInt32 node, UInt32 index, UInt32 subindex, UInt32 type, ref Int32 value) =>
            ObjectRead(handle, OnBus(node), slot, index, subindex, type, ref value);

        public static Int32 ZAux_BusCmd_SDOWriteAxis(IntPtr handle, UInt32 iaxis, UInt32 index, UInt32 subindex, UInt32 type, Int32 value) =>
            ObjectWrite(handle, c => c.Node(iaxis), 0, index, subindex, type, value);

        public static Int32 ZAux_BusCmd_SDOReadAxis(IntPtr handle, UInt32 iaxis, UInt32 index, UInt32 subindex, UInt32 type, ref Int32 value) =>
            ObjectRead(handle, c => c.Node(iaxis), 0, index, subindex, type, ref value);

        public static Int32 ZAux_BusCmd_NodePdoWrite(IntPtr handle, UInt32 inode, UInt32 index, UInt32 subindex, UInt32 type, Int32 value) =>
            ObjectWrite(handle, OnBus(inode), 0, index, subindex, type, value);

        public static Int32 ZAux_BusCmd_NodePdoRead(IntPtr handle, UInt32 inode, UInt32 index, UInt32 subindex, UInt32 type, ref Int32 value) =>
            ObjectRead(handle, OnBus(inode), 0, index, subindex, type, ref value);

        public static Int32 ZAux_BusCmd_GetDriveTorque(IntPtr handle, UInt32 iaxis, ref Int32 piValue) =>
            Get(handle, c => c.Objects.GetValueOrDefault((0U, c.Node(iaxis), 0x6077U, 0U)), ref piValue);

        public static Int32 ZAux_BusCmd_GetHomeStatus(IntPtr handle, UInt32 iaxis, ref UInt32 homeStatus) => Get(handle, c =>
        {
            c.Node(iaxis);
            return c.Homed[iaxis] ? 1U : 0U;
        }, ref homeStatus);

        public static Int32 ZAux_BusCmd_DriveClear(IntPtr handle, UInt32 iaxis, UInt32 mode) => Run(handle, c =>
        {
            c.Node(iaxis);
            c.Axes[iaxis]["AXISSTATUS"] = 0;
        });
    }
}
