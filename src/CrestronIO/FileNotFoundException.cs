using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// FileNotFoundException Class.
    /// </summary>
    [System.Serializable]
    public class FileNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the FileNotFoundException Class.
        /// </summary>
        public FileNotFoundException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FileNotFoundException Class.
        /// </summary>
        /// <param name="message">FileNotFoundException message value.</param>
        public FileNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FileNotFoundException Class.
        /// </summary>
        /// <param name="message">FileNotFoundException message value.</param>
        /// <param name="inner">Inner exception value.</param>
        public FileNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal FileNotFoundException(Exception ex)
            : this(ex.Message, ex.InnerException)
        {
        }
    }
}
