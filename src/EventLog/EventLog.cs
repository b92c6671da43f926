using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog
{
	/// <summary>
	/// Represents an Event Log domain.
	/// </summary>
	public class Domain : RobotClient
	{
		private EventLog _eventlog;
		private string _name;

		internal FileSystemHelper FileSystem
		{
			get { return _eventlog.FileSystemHelper; }
		}

		internal Registry Registry
		{
			get { return _eventlog.Registry; }
		}

		/// <summary>
		/// Gets the name of this Event Log domain.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Each domain addresses its own node under the event log, e.g. domain 3 gets
		/// "&lt;controller url&gt;/EVENTLOGS/3".
		/// </summary>
		internal Domain(Internal.Domain domain, EventLog eventLog, RobotCommunicationProtocol rcp)
			: base(eventLog.Url + "/" + domain.Number.ToString(), rcp)
		{
			_name = domain.Name;
			_eventlog = eventLog;
		}

		/// <summary>
		/// Gets the number of messages currently stored in this Event Log domain.
		/// </summary>
		public long MessageCount
		{
			get
			{
				string value;
				try
				{
					RCP.Get(Url, "NoOfEvents", "", out value);
				}
				catch (Exception exception)
				{
					// The failure is logged and then rethrown unchanged.
					DRAVEVIO.Robotics.Paint.Logging.Log.Exception(exception);
					throw;
				}
				// The reply must contain "-NoOfEvents" followed by digits; otherwise the raw reply
				// is carried in a RapFormatException.
				Match match = Regex.Match(value, "-NoOfEvents[ ]+(?<NoOfEvents>[\\d]+)");
				if (!match.Success)
				{
					throw new RapFormatException(this.GetType() + "::GetMessageCount()", ExceptionType.Format, value);
				}
				return long.Parse(match.Groups["NoOfEvents"].Value);
			}
		}

		/// <summary>
		/// Gets an array of messages stored in this Event Log domain.
		/// </summary>
		public Message[] Messages
		{
			get { return EventLog.GetMessages(RCP, Registry, Url, -1, "LIFO", 0); }
		}

		/// <summary>
		/// Gets an array of messages stored in this Event Log domain.  If the
		/// number of messages in the system exceed that specified, the message
		/// list will be incomplete.
		/// </summary>
		/// <param name="startSequenceNumber">Sequence number of first message.  This is the first message that will be added to the list if it is available.</param>
		/// <param name="count">The maximum number of messages in the list.  A count of 0 or less will retrieve all messages.</param>
		/// <param name="reverse">If true, the list of messages will be in the reverse order of the event log.</param>
		public Message[] GetMessages(int startSequenceNumber, int count, bool reverse)
		{
			// The query asks for numbers beyond the one sent, so the start is moved one step back
			// to include startSequenceNumber itself. Forward start 10 sends 9; reverse start 10
			// sends 11. -1 is passed unchanged.
			if (startSequenceNumber != -1)
			{
				if (reverse)
				{
					startSequenceNumber++;
				}
				else
				{
					startSequenceNumber--;
				}
			}

			if (reverse)
			{
				return EventLog.GetMessages(RCP, Registry, Url, startSequenceNumber, "LIFO", count);
			}
			else
			{
				return EventLog.GetMessages(RCP, Registry, Url, startSequenceNumber, "FIFO", count);
			}
		}

		/// <summary>
		/// Gets the last message stored in this Event Log domain.
		/// </summary>
		public Message LastMessage
		{
			get
			{
				// With a count of 1, GetMessages makes exactly one request.
				Message[] messages = EventLog.GetMessages(RCP, Registry, Url, -1, "LIFO", 1);
				if (messages.Length == 0)
				{
					return null;
				}
				return messages[0];
			}
		}

		internal void SetLanguage(Language language)
		{
		}

		/// <summary>
		/// Clears all messages from the event log.
		/// </summary>
		public void ClearMessages()
		{
			string value;
			RCP.Set(Url, "ClearLog", "", out value);
		}

		/// <summary>
		/// Gets the name of this Event Log domain.
		/// </summary>
		/// <returns>The name of this Event Log domain.</returns>
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Controller Event Log.
	/// </summary>
	public class EventLog : RobotClient
	{
		Lazy<Registry> _registry;
		private List<Domain> _domains;
		private Controller _controller;
		private int m_SQN;
		private RobEventSubscription m_subscriptionNewMessage;

		internal FileSystemHelper FileSystemHelper
		{
			get { return _controller.FileSystem; }
		}

		internal Registry Registry
		{
			get { return _registry.Value; }
		}

		private event Handler<EventLog, Message> _newMessage;

		internal EventLog(Controller controller)
			: base(controller.Url + "/EVENTLOGS", controller.RCP)
		{
			_domains = new List<Domain>();
			_controller = controller;
			
			try
			{
				// The registry is built on first use, and the Lazy is created thread-safe, so
				// concurrent first reads build it once.
				_registry = new Lazy<Registry>(() => new Registry(FileSystemHelper), true);
			}
			catch
			{
				throw;
			}
			m_SQN = 0;
		}

		/// <summary>
		/// Lets at most two new-message notifications fetch at the same time; further notifications
		/// are dropped while both are busy.
		/// </summary>
		int semCount = 2;
		object _lockObject = new object();
		object _lockGet = new object();

		/// <summary>
		/// Gets a list of all domains that are accessible.
		/// </summary>
		public IList<Domain> Domains
		{
			get
			{
				// Domains are built once and cached. SetLanguage clears the cache so the next read
				// rebuilds it.
				lock (_domains)
				{
					if (_domains.Count == 0)
					{
						List<Internal.Domain> domains = Registry.GetDomains();
						List<Domain> list = new List<Domain>();
						IList<string> children = RCP.GetChildren(Url);
						foreach (string child in children)
						{
							// Each child name starts with the domain number before the first ';',
							// e.g. "3;..." gives 3. A name without ';' makes Substring throw.
							// Children with no matching registry domain are left out.
							int number = int.Parse(child.Substring(0, child.IndexOf(";")));
							foreach (Internal.Domain domain in domains)
							{
								if (domain.Number == number)
								{
									list.Add(new Domain(domain, this, RCP));
									break;
								}
							}
						}
						_domains.AddRange(list);
					}
					return _domains.AsReadOnly();
				}
			}
		}

		/// <summary>
		/// Clears all messages in all Domains in the Event Log.
		/// </summary>
		public void ClearMessages()
		{
			string value;
			RCP.Set(Url, "ClearLog", "", out value);
		}

		/// <summary>
		/// Handles new messages.
		/// </summary>
		public event Handler<EventLog, Message> NewMessage
		{
			add
			{
				// The first subscriber records the newest sequence number in domain 0, so only
				// later messages are raised, and then starts the ChangeCount subscription. Later
				// subscribers are only added to the delegate.
				if (_newMessage == null || _newMessage.GetInvocationList().Length < 1)
				{
					_newMessage += value;
					Message[] messages = GetMessages(RCP, Registry, Url + "/0", -1, "LIFO", 1);
					if (messages.Length > 0)
					{
						lock (_lockGet)
						{
							m_SQN = messages[0].SequenceNumber;
						}
					}
					m_subscriptionNewMessage = new RobEventSubscription(Url, "ChangeCount", "", new RobotEventHandler(EventNewMessage));
					RCP.Subscribe(m_subscriptionNewMessage);
				}
				else
				{
					_newMessage += value;
				}
			}
			remove
			{
				_newMessage -= value;
				// When the last handler is removed, the controller subscription is dropped.
				if (_newMessage == null || _newMessage.GetInvocationList().Length < 1)
				{
					RCP.Unsubscribe(m_subscriptionNewMessage);
					m_subscriptionNewMessage = null;
				}
			}
		}
		private void EventNewMessage(RobotEventData data)
		{
			// Notifications without a "-SeqNo" value are ignored.
			Match match = Regex.Match(data.Data, "-SeqNo (?<SeqNo>[\\d]+)");
			if (!match.Success)
			{
				return;
			}
			
			Message[] messages;
			lock (_lockObject)
			{
				if (semCount == 0) return;
				semCount--;
			}
			lock (_lockGet)
			{
				// Fetches every domain 0 message numbered above the last one raised, oldest first.
				messages = GetMessages(RCP, Registry, Url + "/0", m_SQN, "FIFO", 0);
			}
			lock (_lockObject)
			{
				semCount++;
			}
			foreach (Message message in messages)
				lock (_lockGet)
				{
					// Checked again under the lock because two fetches can return the same
					// messages. This way each sequence number is raised once and in increasing
					// order. A handler exception is logged and does not stop the remaining
					// messages.
					if (message.SequenceNumber > m_SQN && _newMessage != null)
					{
						m_SQN = message.SequenceNumber;
						try
						{
							_newMessage(this, message);
						}
						catch (Exception e)
						{
							DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
						}
					}
				}
		}

		#region Statics
		internal static Message[] GetMessages(RobotCommunicationProtocol rcp, Registry registry, string url, int sqn, string mode, int count)
		{
			string value;
			string[] lines;

			bool done = false;
			int curSQN = sqn;
			List<Message> uniqueMessages = new List<Message>();
			Message[] messages;
			do
			{
				StringBuilder args = new StringBuilder();
				args.Append("-GTSeqNo ");
				args.Append(curSQN.ToString());
				args.Append(" -Mode ");
				args.Append(mode);
				if (count > 0)
				{
					args.Append(" -MaxNoMess ");
					args.Append(count);
				}

				rcp.Get(url, "Log", args.ToString(), out value);
				lines = value.Split('\t');

				// The first tab field is a header such as "-NoMess,<word> <n>,<complete>". If it
				// does not match, an empty array is returned, even if earlier requests collected
				// messages. A complete flag of "1" ends the loop.
				Match match = Regex.Match(value, "-NoMess,[\\w]+[ ]+(?<Messages>[\\d]+),(?<Complete>[\\d]+)[ ]+");
				if (!match.Success)
				{
					return new Message[] { };
				}

				if (match.Groups["Complete"].Success)
				{
					done = match.Groups["Complete"].Value.Equals("1");
				}

				// Field 0 is the header. Empty or unparsable fields are skipped, the latter after
				// logging.
				for (int i = 1; i < lines.Length; i++)
				{
					try
					{
						if (lines[i].Length > 0)
						{
							Message message = new Message(registry, lines[i]);
							// Together with the increment below, the next request continues after
							// the last parsed message: last 57 gives 56, then 57, and the next
							// request sends "-GTSeqNo 57".
							curSQN = message.SequenceNumber - 1;

							// Once count messages are collected, the next message ends paging; a
							// count of 0 or less collects everything.
							if (count <= 0 || uniqueMessages.Count < count)
							{
								uniqueMessages.Add(message);
							}
							else
							{
								done = true;
								break;
							}
						}
					}
					catch (Exception exception)
					{
						DRAVEVIO.Robotics.Paint.Logging.Log.Exception(exception);
					}
				}

				if (count == 1)
				{
					// no need to continue.
					break;
				}
				
				if (curSQN != -1 && !done)
				{
					if (mode == "LIFO")
					{
						curSQN++;
					}
					else
					{
						curSQN++;
					}
				}
			}
			while (!done);

			messages = new Message[uniqueMessages.Count];

			int cnt = 0;
			foreach (Message m in uniqueMessages)
			{
				messages[cnt++] = m;
			}			
			return messages;
		}

		#endregion Statics

		internal void SetLanguage(Language language)
		{
			Registry.SetLanguage(language);
			lock (_domains)
			{
				_domains.Clear();
			}
		}
	}
}
