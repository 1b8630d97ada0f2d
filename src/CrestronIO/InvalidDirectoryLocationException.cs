using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// InvalidDirectoryLocationException Class.
    /// </summary>
    [System.Serializable]
    public class InvalidDirectoryLocationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the InvalidDirectoryLocationException Class.
        /// </summary>
        public InvalidDirectoryLocationException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidDirectoryLocationException Class.
        /// </summary>
        /// <param name="message">InvalidDirectoryLocationException message value.</param>
        public InvalidDirectoryLocationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidDirectoryLocationException Class.
        /// </summary>
        /// <param name="message">InvalidDirectoryLocationException message value.</param>
        /// <param name="inner">Inner exception value.</param>
        public InvalidDirectoryLocationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal InvalidDirectoryLocationException(Exception ex)
            : this(ex.Message, ex.InnerException)
        {
        }
    }
}
