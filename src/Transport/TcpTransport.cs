using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;

using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport
{
	/// <summary>
	/// RCP over one TCP connection, as a plain line protocol (UTF-8, one message per line).
	/// Every field is percent-escaped (<see cref="Uri.EscapeDataString"/>) and fields are separated by one space.
	/// <code>
	/// request:  &lt;seq&gt; GET|SET|QSEND &lt;url&gt; &lt;property&gt; &lt;arguments&gt;
	///           &lt;seq&gt; QSENDB &lt;base64 of the buffer&gt;
	///           &lt;seq&gt; SUB &lt;url&gt; &lt;property&gt; &lt;argument&gt;      (the reply's result is the subscription id)
	///           &lt;seq&gt; UNSUB &lt;id&gt;
	/// reply:    &lt;seq&gt; &lt;hr, decimal&gt; &lt;result&gt;
	/// event:    EVENT &lt;subscription id&gt; &lt;data&gt;
	/// </code>
	/// No reply within the timeout, or the loss of the connection, throws <see cref="CommunicationTimedOutException"/>.
	/// </summary>
	internal class TcpTransport : ITransport
	{
		private const int DefaultTimeout = 10000;

		private readonly string _host;
		private readonly int _port;
		private readonly string _guid;
		private readonly FileServices _fileServices;
		private readonly object _writeLock = new object();
		private readonly ConcurrentDictionary<int, PendingReply> _pending = new ConcurrentDictionary<int, PendingReply>();
		private readonly ConcurrentDictionary<uint, RobEventSubscription> _subscriptions = new ConcurrentDictionary<uint, RobEventSubscription>();
		private readonly BlockingCollection<KeyValuePair<RobEventSubscription, string>> _events = new BlockingCollection<KeyValuePair<RobEventSubscription, string>>();
		private event Handler<ITransport, bool> _connectionChanged;
		private TcpClient _client;
		private StreamWriter _writer;
		private int _seq;

		private class PendingReply
		{
			public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
			public uint Hr;
			public string Result;
			public RobEventSubscription Subscription;
		}

		internal TcpTransport(string host, int port, string guid)
		{
			_host = host;
			_port = port;
			_guid = guid;
			_fileServices = new FileServices(host);
			// A single background thread delivers all events in arrival order, so a slow handler
			// delays later events but never the reader.
			Thread dispatcher = new Thread(DispatchEvents);
			dispatcher.IsBackground = true;
			dispatcher.Start();
		}

		public uint CID { get; set; }

		public string GUID
		{
			get { return _guid; }
		}

		public string Url
		{
			get { return _host; }
		}

		public FileServices FileServices
		{
			get { return _fileServices; }
		}

		public bool Connected
		{
			get { return _client != null && _client.Connected; }
		}

		public bool Connect()
		{
			TcpClient old = _client;
			// The new client is stored before the old one is closed, so the old reader already
			// sees itself replaced when it ends.
			_client = new TcpClient();
			if (old != null)
				old.Close(); // its reader ends without reporting: the connection is replaced, not lost
			_client.NoDelay = true;
			// Throws when the connection cannot be made; true is returned only on success.
			_client.Connect(_host, _port);
			NetworkStream stream = _client.GetStream();
			// No byte order mark, which would otherwise precede the first request line.
			_writer = new StreamWriter(stream, new UTF8Encoding(false));
			_writer.NewLine = "\n";
			// The reader keeps the client it was started for, so it can later tell whether it is
			// still the current one.
			TcpClient client = _client;
			Thread reader = new Thread(() => Read(client, new StreamReader(stream, Encoding.UTF8)));
			reader.IsBackground = true;
			reader.Start();
			RaiseConnectionChanged(true);
			return true;
		}

		public void AddConnectionChanged(Handler<ITransport, bool> handler)
		{
			_connectionChanged += handler;
		}

		public uint Get(string url, string property, string arguments, out string result)
		{
			return Request(DefaultTimeout, out result, "GET", url, property, arguments);
		}

		public uint Set(string url, string property, string arguments, out string result)
		{
			return Request(DefaultTimeout, out result, "SET", url, property, arguments);
		}

		public uint Set(string url, string property, string arguments, out string result, Int32 timeout)
		{
			return Request(timeout, out result, "SET", url, property, arguments);
		}

		public uint QSend(byte[] buffer, out string result)
		{
			return Request(DefaultTimeout, out result, "QSENDB", System.Convert.ToBase64String(buffer));
		}

		public uint QSend(string url, string property, string arguments, out string result)
		{
			return Request(DefaultTimeout, out result, "QSEND", url, property, arguments);
		}

		/// <summary>
		/// Passing the subscription lets the reader register it under the id in the reply. Any hr
		/// other than SYS_CTRL_S_OK gives false.
		/// </summary>
		public bool Subscribe(RobEventSubscription eventSubscription)
		{
			string id;
			return Request(DefaultTimeout, out id, eventSubscription, "SUB", eventSubscription.Url, eventSubscription.Property, eventSubscription.Argument) == RobReturnCodes.SYS_CTRL_S_OK;
		}

		public void Unsubscribe(RobEventSubscription eventSubscription)
		{
			RobEventSubscription removed;
			// Removed locally first, so events arriving before the UNSUB reply are dropped; an
			// unknown subscription sends nothing.
			if (!_subscriptions.TryRemove(eventSubscription.GUID, out removed))
				return;
			string result;
			Request(DefaultTimeout, out result, "UNSUB", eventSubscription.GUID.ToString());
		}

		private uint Request(int timeout, out string result, string op, params string[] fields)
		{
			return Request(timeout, out result, null, op, fields);
		}

		private uint Request(int timeout, out string result, RobEventSubscription subscription, string op, params string[] fields)
		{
			if (_writer == null)
				throw new CommunicationTimedOutException("Not connected to " + _host);
			// Unique across threads; the reply is matched by this number.
			int seq = Interlocked.Increment(ref _seq);
			PendingReply reply = new PendingReply();
			reply.Subscription = subscription;
			// Registered before the line is written, so a reply that arrives before Wait starts is
			// still found.
			_pending[seq] = reply;
			StringBuilder line = new StringBuilder();
			line.Append(seq).Append(' ').Append(op);
			foreach (string field in fields)
				line.Append(' ').Append(Uri.EscapeDataString(field ?? string.Empty));
			try
			{
				// One line at a time, so concurrent requests never interleave on the stream.
				lock (_writeLock)
				{
					_writer.WriteLine(line.ToString());
					_writer.Flush();
				}
			}
			catch (Exception ex)
			{
				_pending.TryRemove(seq, out reply);
				throw new CommunicationTimedOutException(op + " to " + _host + " failed: " + ex.Message);
			}
			bool answered = reply.Done.Wait(timeout);
			// Removed in every case, so a reply that arrives after the timeout finds no entry and
			// is ignored.
			_pending.TryRemove(seq, out reply);
			if (!answered || reply.Result == null)
				throw new CommunicationTimedOutException(op + " " + string.Join(" ", fields) + " to " + _host + (answered ? " lost the connection" : " timed out"));
			result = reply.Result;
			return reply.Hr;
		}

		private void Read(TcpClient client, StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] parts = line.Split(' ');
					if (parts[0] == "EVENT")
					{
						RobEventSubscription subscription;
						if (_subscriptions.TryGetValue(uint.Parse(parts[1]), out subscription))
							_events.Add(new KeyValuePair<RobEventSubscription, string>(subscription, Uri.UnescapeDataString(parts[2])));
						continue;
					}
					PendingReply reply;
					// Any unparsable line throws, is logged below, and ends this connection as if
					// it were lost.
					if (_pending.TryGetValue(int.Parse(parts[0]), out reply))
					{
						reply.Hr = uint.Parse(parts[1]);
						reply.Result = Uri.UnescapeDataString(parts[2]);
						if (reply.Subscription != null && reply.Hr == RobReturnCodes.SYS_CTRL_S_OK)
						{
							// registered before the next line is read: the current value follows at once
							reply.Subscription.GUID = uint.Parse(reply.Result);
							_subscriptions[reply.Subscription.GUID] = reply.Subscription;
						}
						reply.Done.Set();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex, Log.Severity.Warning);
			}
			client.Close();
			// Only the current client clears the writer, releases waiters and reports the loss.
			if (client != _client)
				return;
			// Later requests now fail at once; released waiters find a null Result, which Request
			// reports as a lost connection.
			_writer = null;
			foreach (PendingReply pending in _pending.Values)
				pending.Done.Set();
			RaiseConnectionChanged(false);
		}

		private void DispatchEvents()
		{
			foreach (KeyValuePair<RobEventSubscription, string> e in _events.GetConsumingEnumerable())
			{
				try
				{
					RobotEventHandler handler = e.Key.Handler;
					if (handler != null)
						handler(new RobotEventData(e.Value));
				}
				catch (Exception ex)
				{
					// Logged so one failing handler does not stop delivery of later events.
					Log.Exception(ex);
				}
			}
		}

		private void RaiseConnectionChanged(bool connected)
		{
			// Read once, so the check and the call see the same handlers.
			Handler<ITransport, bool> handler = _connectionChanged;
			if (handler != null)
				handler(this, connected);
		}
	}
}
