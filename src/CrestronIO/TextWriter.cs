/*
 * An abstract text writer mirroring System.IO.TextWriter, whose subclasses supply every write. A
 * subclass that wraps a System.IO writer exposes it through InternalObject, and the library
 * reaches it through InternalWriter. Dispose calls Close, which calls Dispose(true), so an
 * overridden Close also runs when the writer is disposed.
 */
using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// Crestron.SimplSharp.CrestronIO.TextWriter Class.
    /// Counterpart of the System.IO.TextWriter Abstract Class.
    /// </summary>
    public abstract class TextWriter : IDisposable
    {
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// The base returns null, so InternalWriter is null unless a subclass overrides this.
        /// </summary>
        internal virtual object InternalObject
        {
            get { return null; }
        }

        /// <summary>
        /// The System.IO writer that the subclass wraps.
        /// </summary>
        internal System.IO.TextWriter InternalWriter
        {
            // The cast with as yields null when the subclass's object is not a
            // System.IO.TextWriter, instead of throwing.
            get { return InternalObject as System.IO.TextWriter; }
        }

        public abstract System.Text.Encoding Encoding { get; }

        public abstract string NewLine { get; set; }

        /// <summary>
        /// Close method.
        /// </summary>
        public virtual void Close()
        {
            // Close does not suppress finalization; only Dispose() does, after Close returns.
            Dispose(true);
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            Close();
            // Runs after Close, so a Close that throws leaves finalization in place.
            GC.SuppressFinalize(this);
        }

        public abstract void Flush();

        public abstract void Write(bool value);

        public abstract void Write(char value);

        public abstract void Write(char[] buffer);

        public abstract void Write(char[] buffer, int index, int count);

        public abstract void Write(decimal value);

        public abstract void Write(double value);

        public abstract void Write(float value);

        public abstract void Write(int value);

        public abstract void Write(long value);

        public abstract void Write(object value);

        public abstract void Write(string value);

        public abstract void Write(uint value);

        public abstract void Write(ulong value);

        public abstract void Write(string format, object arg0);

        public abstract void Write(string format, object arg0, object arg1);

        public abstract void Write(string format, params object[] arg);

        public abstract void WriteLine();

        public abstract void WriteLine(bool value);

        public abstract void WriteLine(char value);

        public abstract void WriteLine(char[] buffer);

        public abstract void WriteLine(char[] buffer, int index, int count);

        public abstract void WriteLine(decimal value);

        public abstract void WriteLine(double value);

        public abstract void WriteLine(float value);

        public abstract void WriteLine(int value);

        public abstract void WriteLine(long value);

        public abstract void WriteLine(object value);

        public abstract void WriteLine(string value);

        public abstract void WriteLine(uint value);

        public abstract void WriteLine(ulong value);

        public abstract void WriteLine(string format, object arg0);

        public abstract void WriteLine(string format, object arg0, object arg1);

        public abstract void WriteLine(string format, params object[] arg);
    }
}
