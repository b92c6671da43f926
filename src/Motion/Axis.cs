/*
 * Exposes per-axis operations of a mechanical unit. Each call passes "-Axis" with the axis offset
 * as an argument to the owning unit's URL through RCP. Status is read and unpacked by
 * MechanicalUnit, and the commands return the controller's result code.
 */
using System;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
public class Axis : RobotClient
{

internal Axis (MechanicalUnit mechanicalUnit, int offset, string name) : base (mechanicalUnit.Url, mechanicalUnit.RCP)
{
this.Offset = offset;
this.Name = name;
}

public string Name {
get;
private set;
}

public int Offset {
get;
private set;
}

public RobMechUnitStatus Status {
get {
string status_string;
// Each read makes a fresh controller query; nothing is cached.
this.RCP.Get (this.Url, "Status", ("-Axis " + this.Offset.ToString ()), out status_string);
return MechanicalUnit.UnpackRobMechUnitStatus (status_string);
}

}

public uint Commutate ()
{
// Commutate, Syncronize and FineCalibrate return the controller code as-is and do not check the
// offset.
string arguments = ("-Axis " + this.Offset.ToString ());
string response;
return this.RCP.Set (this.Url, "Commutate", arguments, out response);
}

public uint Syncronize ()
{
string arguments = ("-Axis " + this.Offset.ToString ());
string response;
return this.RCP.Set (this.Url, "Syncronize", arguments, out response);
}

public uint FineCalibrate ()
{
string arguments = ("-Axis " + this.Offset.ToString ());
string response;
return this.RCP.Set (this.Url, "FineCalibrate", arguments, out response);
}

public uint SyncRevCounter (int syncType)
{
string arguments = string.Empty;
string response = string.Empty;
// A negative offset returns the invalid-argument code without contacting the controller.
if (this.Offset < 0) {
Log.Msg (Log.Severity.Error, "SyncRevCounter. Bad axis");
return RobReturnCodes.SYS_CTRL_E_INVALIDARG;
}
// With Offset 2 and syncType 1 the arguments are "-Axis 2 -SyncType 1".
arguments = string.Format ("-Axis {0} -SyncType {1}", this.Offset.ToString (), syncType);
uint error = this.RCP.Set (this.Url, "SyncRevCounter", arguments, out response);
// Any code other than OK throws, so a returned value is always OK.
if (error != RobReturnCodes.SYS_CTRL_S_OK) {
throw new Exception (this.GetType () + "Failed to sync revolution counter!");
}
return error;
}
}
}
