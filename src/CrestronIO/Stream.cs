using System;
using System.IO;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// Base of the library's streams. A stream that wraps a System.IO stream keeps it in
    /// InternalStream; System.IO readers and writers reach any stream through GetSystemStream.
    /// </summary>
    public abstract class Stream : IDisposable
    {
        /// <summary>
        /// A stream with no backing store.
        /// </summary>
        public static readonly Stream Null = new MemoryStream(System.IO.Stream.Null);

        internal virtual System.IO.Stream InternalStream { get; set; }

        /// <summary>
        /// A System.IO stream that reads and writes through this stream, so that overridden
        /// members (such as AsyncStream's blocking reads) are kept.
        /// </summary>
        internal System.IO.Stream GetSystemStream()
        {
            return new SystemStream(this);
        }

        public abstract bool CanRead { get; }

        public abstract bool CanSeek { get; }

        public abstract bool CanWrite { get; }

        public virtual bool CanTimeout
        {
            get { return false; }
        }

        public abstract long Length { get; }

        public abstract long Position { get; set; }

        public virtual int ReadTimeout
        {
            get { throw new InvalidOperationException("Timeouts are not supported on this stream."); }
            set { throw new InvalidOperationException("Timeouts are not supported on this stream."); }
        }

        public virtual int WriteTimeout
        {
            get { throw new InvalidOperationException("Timeouts are not supported on this stream."); }
            set { throw new InvalidOperationException("Timeouts are not supported on this stream."); }
        }

        public abstract void Flush();

        public abstract int Read(byte[] buffer, int offset, int count);

        public abstract long Seek(long offset, SeekOrigin origin);

        public abstract void SetLength(long value);

        public abstract void Write(byte[] buffer, int offset, int count);

        public virtual int ReadByte()
        {
            var oneByte = new byte[1];
            return Read(oneByte, 0, 1) == 0 ? -1 : oneByte[0];
        }

        public virtual void WriteByte(byte value)
        {
            Write(new byte[] { value }, 0, 1);
        }

        public virtual IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        public virtual int EndRead(IAsyncResult asyncResult)
        {
            throw new NotSupportedException();
        }

        public virtual void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Close();
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
