using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// DirectoryNotFoundException Class.
    /// </summary>
    [System.Serializable]
    public class DirectoryNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the DirectoryNotFoundException Class.
        /// </summary>
        public DirectoryNotFoundException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DirectoryNotFoundException Class.
        /// </summary>
        /// <param name="message">DirectoryNotFoundException message value.</param>
        public DirectoryNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DirectoryNotFoundException Class.
        /// </summary>
        /// <param name="message">DirectoryNotFoundException message value.</param>
        /// <param name="inner">Inner exception value.</param>
        public DirectoryNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal DirectoryNotFoundException(Exception ex)
            : this(ex.Message, ex.InnerException)
        {
        }
    }
}
