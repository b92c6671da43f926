/*
 * Sends a text message to a controller IPC slot as one fixed-size packet: a serialized IPCHeader
 * followed by the encoded message and zero padding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Collections;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Messaging.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Messaging
{
public class Queue : RobotClient
{
private string m_Name;
private uint m_SlotID;

internal Queue (IPC ipc, string name, uint slot_id) : base (ipc.Url, ipc.RCP)
{
m_SlotID = slot_id;
m_Name = name;
}

public string Send (string message)
{
string response;
byte[] data;
IPCHeader hdr;
int msglen;
MemoryBuilder buf;
// The message is wrapped as string;"..." with inner quotes doubled, so a"b becomes string;"a""b",
// then encoded in code page 1252.
data = Encoding.GetEncoding (1252).GetBytes (String.Concat (new string[] {"string;\"", message.Replace ("\"", "\"\""), "\""}));
hdr = new IPCHeader ();
hdr.msg_type = (short)IPCMessageType.send;
hdr.service = (byte)IPCService.Send;
hdr.dipc_cmd = (byte)0;
hdr.slotId = this.m_SlotID;
hdr.uas_uid = this.RCP.CID;
// The header always declares the maximum message size because the payload is padded to that length
// below.
hdr.ipc_msg_len = ((uint)(msglen = IPC.IPC_MAXMSGSIZE));
// The length check runs after quoting, so the doubled quotes and the wrapper count toward the
// limit.
if (data.Length > msglen)
throw new ArgumentException ("message longer than " + msglen + " bytes", "message");
buf = new MemoryBuilder (4096);
buf.Append (MemoryConverter.ToBytes (hdr));
buf.Append (data);
// Zero bytes fill the rest of the fixed-size message body.
buf.Append (new byte[msglen - data.Length]);
this.RCP.QSend (buf.Buffer, out response);
return response;
}
}
}
