/*
 * Runs the ZmcCtrl calls in a fixed order through the Show helper, which prints each result and
 * records any error in the shared failed flag that sets the exit code.
 */
using System;
using System.Threading;
using Brabevik.ZmcLibs;
using Microsoft.FSharp.Core;

// Opens the controller at the address given as the first argument, moves and homes axis 0,
// writes and reads back Modbus floats, and prints each result.
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <controller address>");
    return 2;
}

var failed = false;
void Show<T>(string what, FSharpResult<T, ZmcErr> res)
{
    // The |= keeps failed true once any call has returned an error, so a later success cannot
    // clear it and the final exit code is 1.
    failed |= res.IsError;
    Console.WriteLine(res.IsOk ? $"{what}: {res.ResultValue}" : $"{what}: error in {res.ErrorValue.Proc}, code {res.ErrorValue.Ret}");
}

using var ctrl = new ZmcCtrl();
Show("OpenEth", ctrl.OpenEth(args[0]));
// Only OpenEth has been shown at this point, so failed means the open itself failed, and the
// program exits 1 without trying any other call.
if (failed)
{
    return 1;
}
Show("GetControllerInfo", ctrl.GetControllerInfo());
Show("GetSysSpecification", ctrl.GetSysSpecification());

Show("SetUnits(0)", ctrl.SetUnits(0, 1000));
Show("SetSpeed(0)", ctrl.SetSpeed(0, 50));
Show("Single_Move(0, 10)", ctrl.Single_Move(0, 10));
Show("Move([0, 1], [5, 20])", ctrl.Move([0, 1], [5, 20]));
Show("DPOS(0)", ctrl.GetDpos(0));
Show("DPOS(1)", ctrl.GetDpos(1));

Show("Single_Datum(0)", ctrl.Single_Datum(0, 3));
Show("homed(0)", await ctrl.PollUntilAxisHomeCompletedAsync(0, TimeSpan.FromMilliseconds(10), CancellationToken.None));
Show("DPOS(0)", ctrl.GetDpos(0));

Show("Modbus_Set4x_Float(0)", ctrl.Modbus_Set4x_Float(0, [1.5f, -2.25f]));
var floats = new Single[2];
// The buffer holds two floats, matching the count of 2 passed here, and is printed after the call
// returns.
Show("Modbus_Get4x_Float(0)", ctrl.Modbus_Get4x_Float(0, 2, floats));
Console.WriteLine($"MODBUS_IEEE(0..1): {string.Join(", ", floats)}");

Show("Close", ctrl.Close());
return failed ? 1 : 0;
