/*
 * Exception type with only a message; only this assembly can create one.
 */
using System;


namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport
{

    public class CommunicationTimedOutException : Exception
    {
        internal CommunicationTimedOutException(string text)
            : base(text)
        {

        }
    }

}
