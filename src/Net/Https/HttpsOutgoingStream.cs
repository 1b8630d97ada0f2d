/*
 * Wraps a file transfer client as a write-only stream for a request body. Each Write hands its
 * bytes straight to the client's StreamWrite, and disposing calls StreamClose once to end the
 * body. Reading, seeking, Length and Position all throw NotSupportedException, and a write after
 * close throws ObjectDisposedException.
 */
using System;
using Crestron.SimplSharp.CrestronIO;

namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>The body of a streamed request: what is written goes to the transfer while it runs; closing ends the body.</summary>
    internal class HttpsOutgoingStream : Stream
    {
        CrestronFileTransferClient fClient;
        bool fClosed;

        internal HttpsOutgoingStream(CrestronFileTransferClient client)
        {
            fClient = client;
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return !fClosed; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, System.IO.SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (fClosed)
                throw new ObjectDisposedException("HttpsOutgoingStream");
            // If the client takes any count other than the one asked for, the write is reported as
            // an IOException, and the remaining bytes are not retried.
            if (fClient.StreamWrite(buffer, offset, count) != count)
                throw new System.IO.IOException("The request stream was not taken");
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes closing idempotent: a second Dispose or Close does not call
            // StreamClose again, and it also makes CanWrite turn false.
            if (!fClosed)
            {
                fClosed = true;
                fClient.StreamClose();
            }
        }
    }
}
