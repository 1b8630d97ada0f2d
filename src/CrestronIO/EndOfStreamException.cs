using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// EndOfStreamException Class.
    /// </summary>
    [System.Serializable]
    public class EndOfStreamException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the EndOfStreamException Class.
        /// </summary>
        public EndOfStreamException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the EndOfStreamException Class.
        /// </summary>
        /// <param name="message">EndOfStreamException message value.</param>
        public EndOfStreamException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the EndOfStreamException Class.
        /// </summary>
        /// <param name="message">EndOfStreamException message value.</param>
        /// <param name="inner">Inner exception value.</param>
        public EndOfStreamException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal EndOfStreamException(Exception ex)
            : this(ex.Message, ex.InnerException)
        {
        }
    }
}
