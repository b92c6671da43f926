/*
 * Relays operator-dialog instructions from the controller's TPInstruction resource to .NET events,
 * and sends the operator's answers back. All six events share one subscription to the resource's
 * Value, reference-counted by m_SubscriptionCount. Each notification goes to HandleTPInstruction,
 * which splits the data on commas and dispatches on the first field. Read requests may make
 * further RCP reads before raising their event. A consumer replies with SendTPAnswer and
 * SendTPCompleted, using the request's Url.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.OperatorIO
{
public class OperatorIO : RobotClient
{
private RobEventSubscription m_subscription;
/// <summary>
/// The count covers all six events together, so the subscription lives until every add on any event
/// has a matching remove.
/// </summary>
private int m_SubscriptionCount;

internal OperatorIO (Controller controller) : base (controller.Url + "/DHROOT/TPInstruction", controller.RCP)
{
m_SubscriptionCount = 0;
}

private event Handler<OperatorIO> m_OnAbort;


private event Handler<OperatorIO, TPReadFKEventArgs> m_OnReadFK;


private event Handler<OperatorIO, TPReadNumEventArgs> m_OnReadNum;


private event Handler<OperatorIO, string> m_OnMessage;


private event Handler<OperatorIO> m_OnClear;


private event Handler<OperatorIO, TPShowEventArgs> m_OnShow;


public event Handler<OperatorIO, TPReadFKEventArgs> OnReadFK
{
add
{
this.m_OnReadFK += value;
// The post-increment means only the first add across all events creates and registers the
// subscription.
if ((this.m_SubscriptionCount++ == 0))
{
this.m_subscription = new RobEventSubscription(this.Url, "Value", "", new RobotEventHandler(this.HandleTPInstruction));
this.m_subscription.Filter = false;
this.RCP.Subscribe(this.m_subscription);
}
}
remove
{
this.m_OnReadFK -= value;
// The pre-decrement unsubscribes when the count returns to zero. Every remove decrements, even for
// a handler that was never added.
if ((--this.m_SubscriptionCount == 0))
{
this.RCP.Unsubscribe(this.m_subscription);
this.m_subscription = null;
}
}
}

public event Handler<OperatorIO, TPReadNumEventArgs> OnReadNum
{
add
{
this.m_OnReadNum += value;
if ((this.m_SubscriptionCount++ == 0))
{
this.m_subscription = new RobEventSubscription(this.Url, "Value", "", new RobotEventHandler(this.HandleTPInstruction));
this.m_subscription.Filter = false;
this.RCP.Subscribe(this.m_subscription);
}
}
remove
{
this.m_OnReadNum -= value;
if ((--this.m_SubscriptionCount == 0))
{
this.RCP.Unsubscribe(this.m_subscription);
this.m_subscription = null;
}
}
}

public event Handler<OperatorIO, string> OnMessage
{
add
{
this.m_OnMessage += value;
if ((this.m_SubscriptionCount++ == 0))
{
this.m_subscription = new RobEventSubscription(this.Url, "Value", "", new RobotEventHandler(this.HandleTPInstruction));
this.m_subscription.Filter = false;
this.RCP.Subscribe(this.m_subscription);
}
}
remove
{
this.m_OnMessage -= value;
if ((--this.m_SubscriptionCount == 0))
{
this.RCP.Unsubscribe(this.m_subscription);
this.m_subscription = null;
}
}
}

public event Handler<OperatorIO> OnClear
{
add
{
this.m_OnClear += value;
if ((this.m_SubscriptionCount++ == 0))
{
this.m_subscription = new RobEventSubscription(this.Url, "Value", "", new RobotEventHandler(this.HandleTPInstruction));
this.m_subscription.Filter = false;
this.RCP.Subscribe(this.m_subscription);
}
}
remove
{
this.m_OnClear -= value;
if ((--this.m_SubscriptionCount == 0))
{
this.RCP.Unsubscribe(this.m_subscription);
this.m_subscription = null;
}
}
}

public event Handler<OperatorIO> OnAbort
{
add
{
this.m_OnAbort += value;
if ((this.m_SubscriptionCount++ == 0))
{
this.m_subscription = new RobEventSubscription(this.Url, "Value", "", new RobotEventHandler(this.HandleTPInstruction));
this.m_subscription.Filter = false;
this.RCP.Subscribe(this.m_subscription);
}
}
remove
{
this.m_OnAbort -= value;
if ((--this.m_SubscriptionCount == 0))
{
this.RCP.Unsubscribe(this.m_subscription);
this.m_subscription = null;
}
}
}

public event Handler<OperatorIO, TPShowEventArgs> OnShow
{
add
{
this.m_OnShow += value;
if ((this.m_SubscriptionCount++ == 0))
{
this.m_subscription = new RobEventSubscription(this.Url, "Value", "", new RobotEventHandler(this.HandleTPInstruction));
this.m_subscription.Filter = false;
this.RCP.Subscribe(this.m_subscription);
}
}
remove
{
this.m_OnShow -= value;
if ((--this.m_SubscriptionCount == 0))
{
this.RCP.Unsubscribe(this.m_subscription);
this.m_subscription = null;
}
}
}

private void HandleTPInstruction(RobotEventData data)
{
string[] inst;
string msg;
int i;
string[] values;
string prefix;
int j;
StringBuilder url;
inst = data.Data.Split(new char[]{
		','
	});
// Fields 0 to 4 are read below, so shorter notifications are dropped silently.
if ((inst.Length < 5))
{
return;
}
switch (inst[0])
{
// Erase needs no data beyond the type and just raises OnClear.
case "TPErase":
if ((this.m_OnClear != null))
{
this.m_OnClear(this);
}
return;
case "TPReadFK":
// Fields 4 onward are rejoined with commas, because the quoted text may itself contain commas that
// Split broke apart. '"Hi' and ' you"' become '"Hi, you"'.
i = 5;
msg = inst[4];
while ((i < inst.Length))
{
msg = (msg + ("," + inst[i]));
i = (i + 1);
}
// remove prefix & (re)set suffix 
msg = msg.Substring(1, (msg.LastIndexOf("\"") - 1));
switch (inst[1])
{
// For a send, the five function-key labels are read one at a time from TPFK1 to TPFK5 under the
// instruction path in field 2.
case "SEND":
values = new string[5];
prefix = (Controller.GetUrl(this.RCP) + "/");
// j runs from 1 to 5 to match the TPFK suffixes, and the label is stored at j - 1.
for (j = 1; (j <= values.Length); j = (j + 1))
{
url = new StringBuilder();
url.Append(prefix);
url.Append(inst[2]);
url.Append("/TPFK");
url.Append(j);
this.RCP.Get(url.ToString(), "Value", "", out values[(j - 1)]);
// Surrounding double quotes are trimmed from each label.
values[(j - 1)] = values[(j - 1)].Trim(new char[]{
		'\"'
	});
}
if ((this.m_OnReadFK != null))
{
this.m_OnReadFK(this, new TPReadFKEventArgs(inst, values));
}
return;
// An abort of a function-key read raises OnAbort. Other values of field 1 raise nothing.
case "ABORT":
if ((this.m_OnAbort != null))
{
this.m_OnAbort(this);
}
return;
}
return;
case "TPReadNum":
// A numeric read raises OnReadNum on SEND and OnAbort on ABORT. Any other value raises nothing.
if ((inst[1] == "SEND"))
{
if ((this.m_OnReadNum != null))
{
this.m_OnReadNum(this, new TPReadNumEventArgs(inst));
}
}
else
{
if ((inst[1] == "ABORT"))
{
if ((this.m_OnAbort != null))
{
this.m_OnAbort(this);
}
}
}
return;
case "TPShow":
if ((this.m_OnShow != null))
{
this.m_OnShow(this, new TPShowEventArgs(inst));
}
return;
// Write and print share one path: the rejoined text, with its quotes removed, goes to OnMessage.
case "TPWrite":
case "TPPrint":
i = 5;
msg = inst[4];
while ((i < inst.Length))
{
msg = (msg + ("," + inst[i]));
i = (i + 1);
}
// remove prefix & (re)set suffix 
msg = msg.Substring(1, (msg.LastIndexOf("\"") - 1));
if ((this.m_OnMessage != null))
{
this.m_OnMessage(this, msg);
}
return;
}
// Every known type returns earlier, so only unrecognized instruction types are logged here.
Log.Msg(Log.Severity.Error, (this.GetType().ToString() + ("::HandleTPInstruction(...): Unknown type \'" + (inst[0] + "\'"))));
}

public void SendTPAnswer(OperatorIOEventArgs request, double value)
{
string response;
// The target is the controller URL, then "/", the request's Url and "/TPAnswer". The value is
// formatted by Convert.Convert.ToString.
this.RCP.Set((Controller.GetUrl(this.RCP) + ("/" + (request.Url + "/TPAnswer"))), "ValueTPx", Convert.Convert.ToString(value), out response);
}

public void SendTPCompleted(OperatorIOEventArgs request, bool valid)
{
string response;
// The flag is sent as TRUE or FALSE.
this.RCP.Set((Controller.GetUrl(this.RCP) + ("/" + (request.Url + "/TPCompleted"))), "ValueTPx", valid.ToString().ToUpper(), out response);
}
}
}
