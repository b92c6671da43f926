/*
 * Carries the URL, message and argument values for answering a pendant instruction; ArgValues is a
 * params array, so with no values passed it is empty.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    public class TPCompleteEventArgs : EventArgs
    {
        public string Url;
        public string Msg;
        public string[] ArgValues;

        public TPCompleteEventArgs(string url, string msg, params string[] argValues)
        {
            Url = url;
            Msg = msg;
            ArgValues = argValues;
        }

    }
}
