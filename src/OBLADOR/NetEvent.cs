using System;

namespace OBLADOR
{
    public class NetEvent : EventArgs
    {
        // When some data on the net has changed
        public string changedName;
        public string changedAction;

        /// <summary>
        /// Both values are stored as given, with no null check.
        /// </summary>
        public NetEvent(string name, string action) {
            changedName = name; changedAction = action; }
    }
}
