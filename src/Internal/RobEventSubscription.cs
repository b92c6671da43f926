/*
 * RobotEventData wraps one string payload and returns it unchanged from ToString.
 * RobEventSubscription holds what identifies one subscription: url, property, argument, the
 * handler, a poll time, and the GUID and Transaction fields that are read and written outside
 * these constructors. Clear drops the handler, the protocol reference, the property and the
 * argument, but keeps Url, PollTime, GUID and Filter.
 */
using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    public class RobotEventData
    {
        public RobotEventData(String data)
        {
            this.Data = data;
        }

        public String Data
        {
            get;
            private set;
        }

        public override String ToString()
        {
            return Data;
        }
    }

    class RobEventSubscription
    {
        public bool Filter
        {
            get;
            set;
        }

        internal RobotEventHandler Handler
        {
            get;
            private set;
        }

        public RobotCommunicationProtocol RCP
        {
            get;
            private set;
        }

        public string Url
        {
            get;
            private set;
        }

        public string Property
        {
            get;
            private set;
        }

        public string Argument
        {
            get;
            private set;
        }

        internal uint PollTime
        {
            get;
            private set;
        }

        /// <summary>
        /// GUID is used by RW as identity for the subscription. The GUID returned by subscribe call
        /// is the same as in the supplied xml in an event. So in order to short-circuit subscriptions
        /// match supplied GUID with subscription GUID before hitting unsubscribe/subscribe.
        /// </summary>
        internal uint GUID;
        internal ushort Transaction;

        /// <summary>
        /// Delegates to the full constructor with a poll time of 0.
        /// </summary>
        public RobEventSubscription(string url, string property, string argument, RobotEventHandler handler)
            : this(url, property, argument, handler, 0)
        {
        }


        /// <summary>
        /// RCP starts null and GUID starts at 0. Filter defaults to true and is the only property
        /// with a public setter.
        /// </summary>
        public RobEventSubscription(string url, string property, string argument, RobotEventHandler handler, uint polltime)
        {
            this.RCP = null;
            this.Handler = handler;
            this.Url = url;
            this.Property = property;
            this.Argument = argument;
            this.PollTime = polltime;
            this.GUID = 0;
            this.Filter = true;
        }

        /// <summary>
        /// Empties the property and argument to String.Empty rather than null, so ToString still
        /// formats without null text. Url is left as it was, so a cleared subscription still
        /// reports where it pointed.
        /// </summary>
        internal void Clear()
        {
            this.RCP = null;
            this.Property = String.Empty;
            this.Argument = String.Empty;
            this.Handler = null;
        }

        public override string ToString()
        {
            return "RobEventSubscription(url='" + Url + "', property='" + Property + "', argument='" + Argument + "')";
        }
    }
}
