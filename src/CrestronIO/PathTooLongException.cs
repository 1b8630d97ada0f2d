using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// PathTooLongException Class.
    /// </summary>
    [System.Serializable]
    public class PathTooLongException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the PathTooLongException Class.
        /// </summary>
        public PathTooLongException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PathTooLongException Class.
        /// </summary>
        /// <param name="message">PathTooLongException message value.</param>
        public PathTooLongException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PathTooLongException Class.
        /// </summary>
        /// <param name="message">PathTooLongException message value.</param>
        /// <param name="inner">Inner exception value.</param>
        public PathTooLongException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal PathTooLongException(Exception ex)
            : this(ex.Message, ex.InnerException)
        {
        }
    }
}
