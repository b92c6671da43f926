/*
 * Internal contract for a controller connection: get and set calls against a url, property and
 * arguments, queued sends, event subscriptions and connection state. Each request returns a uint
 * code and hands text back through result.
 */
using System;

using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport
{
	internal interface ITransport
	{
		#region public methods

		uint Get(string url, string property, string arguments, out string result);
		uint Set(string url, string property, string arguments, out string result);
		uint Set(string url, string property, string arguments, out string result, Int32 timeout);

		uint QSend(byte[] buffer, out string result);
		uint QSend(string url, string property, string arguments, out string result);

		bool Subscribe(RobEventSubscription eventSubscription);
		void Unsubscribe(RobEventSubscription eventSubscription);
		bool Connect();
		/// <summary>
		/// Registers a Handler typed over the transport and a Boolean.
		/// </summary>
		void AddConnectionChanged(Handler<ITransport, Boolean> handler);

		#endregion

		#region public properties

		/// <summary>
		/// CID can be set as well as read, unlike every other property here, which is get-only.
		/// </summary>
		uint CID {
			get;
			set;
		}

		string GUID {
			get;
		}

		string Url {
			get;
		}

		FileServices FileServices
		{
			get;
		}

		bool Connected
		{
			get;
		}

		#endregion public properties
	}
}
