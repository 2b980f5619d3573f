using System;

namespace BCEngine
{
    /// <summary>
    /// A scan that cannot be parsed. BCMsg holds the scanned text for the error log.
    /// </summary>
    public class MessageException : Exception
    {
        private string _bcMsg;

        public string BCMsg
        {
            get { return _bcMsg; }
        }

        public MessageException(string message, string bcMsg) : base(message)
        {
            _bcMsg = bcMsg;
        }

        public MessageException(string message, string bcMsg, Exception inner) : base(message, inner)
        {
            _bcMsg = bcMsg;
        }
    }
}
