using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// IOException Class.
    /// </summary>
    [System.Serializable]
    public class IOException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the IOException Class.
        /// </summary>
        public IOException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the IOException Class.
        /// </summary>
        /// <param name="message">IOException message value.</param>
        public IOException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the IOException Class.
        /// </summary>
        /// <param name="message">IOException message value.</param>
        /// <param name="inner">Inner exception value.</param>
        public IOException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal IOException(Exception ex)
            : this(ex.Message, ex.InnerException)
        {
        }
    }
}
