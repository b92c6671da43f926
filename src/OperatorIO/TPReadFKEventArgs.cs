/*
 * Event arguments built from a split request array and a key array. Url is element 2.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.OperatorIO
{
    public class TPReadFKEventArgs : OperatorIOEventArgs
    {
        private string[] m_Request;
        private string[] m_Keys;

        public string TPText
        {
            // Element 4 must start with a quote: for "Pick" in quotes, LastIndexOf gives 5, so
            // Substring(1, 4) returns Pick.
            get { return m_Request[4].Substring(1, m_Request[4].LastIndexOf("\"") - 1); }
        }

        internal override String Url
        {
            get
            {
                return m_Request[2];
            }
        }

		public string[] Keys
		{
			get { return m_Keys; }
		}

        internal TPReadFKEventArgs(string[] request, string[] keys)
        {
            this.m_Request = request;
            this.m_Keys = keys;
        }
    }
}
