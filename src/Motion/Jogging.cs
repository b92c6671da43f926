/*
 * Drives manual jogging on the controller. Selecting the mechanical unit, reading the change count
 * and poll rate, and sending jog vectors all go through RCP calls on this object's URL. The
 * incremental size is kept only locally and is applied when a jog command is built.
 * MechanicalUnitChanged holds one controller subscription while at least one handler is attached.
 * Each handler that raises the event re-reads MechanicalUnit from the controller and passes that
 * value on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
public class Jogging : RobotClient
{
private RobEventSubscription m_subscriptionMechanicalUnitChanged;

internal Jogging (Motion motion) : base (motion.Url, motion.RCP)
{
this.m_IncrementalSize = IncrementalSize.None;
}

private event Handler<Jogging, string> m_MechanicalUnitChanged;

public event Handler<Jogging, string> MechanicalUnitChanged {
add {
// The first handler creates and registers the subscription. If registration fails, the exception
// is thrown before the handler is added.
if (((this.m_MechanicalUnitChanged == null) || (this.m_MechanicalUnitChanged.GetInvocationList().Length < 1))) {
this.m_subscriptionMechanicalUnitChanged = new RobEventSubscription (this.Url, "MecModeChCo", "", new RobotEventHandler (this.MechanicalUnitChangedHandler));
if ((!this.RCP.Subscribe (this.m_subscriptionMechanicalUnitChanged))) {
throw new RapFormatException ((this.GetType().ToString () + "::MechanicalUnitChanged{add}"), ExceptionType.Format, string.Empty);
}
this.m_MechanicalUnitChanged = ((Handler<Jogging, string>)(System.Delegate.Combine (this.m_MechanicalUnitChanged, value)));
}
 else {
this.m_MechanicalUnitChanged = ((Handler<Jogging, string>)(System.Delegate.Combine (this.m_MechanicalUnitChanged, value)));
}
}

remove {
this.m_MechanicalUnitChanged = ((Handler<Jogging, string>)(System.Delegate.Remove (this.m_MechanicalUnitChanged, value)));
// When the last handler is removed, the controller subscription is released and cleared so the
// next add subscribes again.
if (((this.m_MechanicalUnitChanged == null) || (this.m_MechanicalUnitChanged.GetInvocationList().Length < 1))) {
this.RCP.Unsubscribe (this.m_subscriptionMechanicalUnitChanged);
this.m_subscriptionMechanicalUnitChanged = null;
}
}

}


/// <summary>
/// The event payload is ignored apart from the null check. Subscriber exceptions are logged so they
/// do not reach the event dispatcher.
/// </summary>
private void MechanicalUnitChangedHandler(RobotEventData msg)
{
if ((msg == null)) {
return;
}
try {
if ((this.m_MechanicalUnitChanged != null)) {
this.m_MechanicalUnitChanged (this, this.MechanicalUnit);
}
}
 catch (Exception ex) {
Log.Exception (ex);
}
}

private RobEventSubscription m_subscriptionJoggingData;

private void SubscribeJoggingDataChanged()
{
// The null check keeps a second call from registering a duplicate subscription.
if ((this.m_subscriptionJoggingData != null)) {
return;
}
this.m_subscriptionJoggingData = new RobEventSubscription (this.Url, "ChangeCount", "JoggingParam", new RobotEventHandler (this.JoggingDataChangedHandler));
this.RCP.Subscribe (this.m_subscriptionJoggingData);
}

private void UnsubscribeJoggingDataChanged()
{
if ((this.m_subscriptionJoggingData == null)) {
return;
}
this.RCP.Unsubscribe (this.m_subscriptionJoggingData);
this.m_subscriptionJoggingData = null;
}

/// <summary>
/// A change in jogging parameters raises the same MechanicalUnitChanged event.
/// </summary>
private void JoggingDataChangedHandler(RobotEventData msg)
{
if ((msg == null)) {
return;
}
try {
if ((this.m_MechanicalUnitChanged != null)) {
this.m_MechanicalUnitChanged (this, this.MechanicalUnit);
}
}
 catch (Exception ex) {
Log.Exception (ex);
}
}

private IncrementalSize m_IncrementalSize;

public event Handler<Jogging, IncrementalSize> IncrementalSizeChanged;

public IncrementalSize IncrementalSize {
get {
return this.m_IncrementalSize;
}

set {
// Assigning the current value raises no event.
if ((this.m_IncrementalSize == value)) {
return;
}
this.m_IncrementalSize = value;
if ((this.IncrementalSizeChanged != null)) {
try {
this.IncrementalSizeChanged (this, this.m_IncrementalSize);
}
 catch (Exception ex) {
Log.Exception (ex);
}
}
}

}

public string MechanicalUnit {
get {
string result;
this.RCP.Get (this.Url, "MechUnit", "", out result);
return result;
}

// After the set, the event carries the unit read back from the controller, not the assigned value.
// The set response is discarded.
set {
string ignoreable;
this.RCP.Set (this.Url, "MechUnit", value, out ignoreable);
try {
if ((this.m_MechanicalUnitChanged != null)) {
this.m_MechanicalUnitChanged (this, this.MechanicalUnit);
}
}
 catch (Exception ex) {
Log.Exception (ex);
}
}

}

public int ChangeCount {
get {
string result;
this.RCP.Get (this.Url, "GetChangeCount", "", out result);
// int.Parse throws if the controller answer is not an integer.
return int.Parse (result);
}

}

/// <summary>
/// jogvector {0,0,100,0,0,0} with changeCount 7 and Small gives "-Joy 0,0,100,0,0,0 -CCount 7 -Incr
/// Small".
/// </summary>
public uint SendJogCommand(int[] jogvector, int changeCount)
{
string response;
// Exactly six values are required; any other length throws before anything is sent.
if ((jogvector.Length != 6)) {
throw new Exception ("Invalid jogvector length (6 ch exprected.");
}
StringBuilder arguments = new StringBuilder ();
arguments.Append ("-Joy ");
bool first = true;
foreach (int d in jogvector) {
if ((!first)) {
arguments.Append(',');
}
 else {
first = false;
}
arguments.Append (d);
}
arguments.Append (" -CCount ");
arguments.Append (changeCount);
switch (this.IncrementalSize) {
case IncrementalSize.None:
arguments.Append (" -Incr No");
break;
case IncrementalSize.Small:
arguments.Append (" -Incr Small");
break;
case IncrementalSize.Medium:
arguments.Append (" -Incr Medium");
break;
case IncrementalSize.Large:
arguments.Append (" -Incr Large");
break;
case IncrementalSize.User:
arguments.Append (" -Incr User");
break;
// This is reached only by an IncrementalSize value outside the named members, for example one made
// by casting an integer.
default:
Log.Msg (Log.Severity.Error, "Controller.IRC5.Motion.Jogging::SendJogCommand(...): Unknown incremental mode");
throw new Exception (this.GetType() + "::SendJogCommand(...): Unknown IncrementalSize");
}
return this.RCP.Set (this.Url, "JogVector", arguments.ToString (), out response);
}

public int PollRate {
get {
string answer;
this.RCP.Get (this.Url, "PollRate", "", out answer);
// The controller value is halved by a right shift, so 200 becomes 100 and 201 also becomes 100.
return (int.Parse (answer) >> 1);
}

}
}
}
