/*
 * Event arguments over a split request array. Url is element 2, and TPText is element 4 without
 * its enclosing quotes.
 */
using System;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.OperatorIO
{
    /// <summary>
    /// Represents an TPReadNumEventArgs class.
    /// </summary>
    public class TPReadNumEventArgs : OperatorIOEventArgs
    {
        
		private string[] m_Request;

		public string TPText
		{
			// Needs at least five elements, otherwise indexing throws.
			get { return m_Request[4].Substring(1, m_Request[4].LastIndexOf("\"") - 1); }
		}

        internal override String Url
        {
            get
            {
                return m_Request[2];
            }
		}

		internal TPReadNumEventArgs(string[] request)
		{
			m_Request = request;
		}
    }
}
