/*
 * Stand-in for the firmware's named message queues: a queue is known by its name within the
 * process; a writer's Send enqueues a copy of the message and raises the reader's
 * DataOnQueueChanged; the reader takes messages in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Crestron.Infrastructure
{
    public enum CresMsgQReadWriteResult
    {
        cmqTransferSuccessful,
        cmqQueueEmpty,
        cmqQueueFull,
        cmqQueueClosed
    }

    public class CresMsgQMessage
    {
        public byte[] MessageBytes;

        public CresMsgQMessage() { MessageBytes = new byte[0x1064]; }
        public CresMsgQMessage(byte[] bytes) { MessageBytes = bytes; }
    }

    public class CresMsgQ
    {
        private class NamedQueue
        {
            public readonly Queue<byte[]> Messages = new Queue<byte[]>();
            public CresMsgQ Reader;
        }

        private static readonly Dictionary<string, NamedQueue> _queues = new Dictionary<string, NamedQueue>();
        private readonly NamedQueue _queue;
        private readonly int _maxMessages;
        private bool _closed;

        public event EventHandler DataOnQueueChanged;

        protected CresMsgQ(bool reader, string name, int maxMessages)
        {
            lock (_queues)
            {
                if (!_queues.TryGetValue(name, out _queue))
                    _queues[name] = _queue = new NamedQueue();
                if (reader)
                    _queue.Reader = this;
            }
            _maxMessages = maxMessages;
        }

        public CresMsgQReadWriteResult Send(CresMsgQMessage message, int timeoutInMs)
        {
            CresMsgQ reader;
            lock (_queue)
            {
                if (_closed)
                    return CresMsgQReadWriteResult.cmqQueueClosed;
                if (_queue.Messages.Count >= _maxMessages)
                    return CresMsgQReadWriteResult.cmqQueueFull;
                _queue.Messages.Enqueue((byte[])message.MessageBytes.Clone());
                reader = _queue.Reader;
            }
            if (reader != null && reader.DataOnQueueChanged != null)
                reader.DataOnQueueChanged(reader, EventArgs.Empty);
            return CresMsgQReadWriteResult.cmqTransferSuccessful;
        }

        /// <summary>Copies the next message into the caller's message; returns its length.</summary>
        public CresMsgQReadWriteResult ReceiveForNonReentrantCaller(CresMsgQMessage message, out int length)
        {
            lock (_queue)
            {
                length = 0;
                if (_closed)
                    return CresMsgQReadWriteResult.cmqQueueClosed;
                if (_queue.Messages.Count == 0)
                    return CresMsgQReadWriteResult.cmqQueueEmpty;
                byte[] next = _queue.Messages.Dequeue();
                Array.Clear(message.MessageBytes, 0, message.MessageBytes.Length);
                Array.Copy(next, message.MessageBytes, Math.Min(next.Length, message.MessageBytes.Length));
                length = next.Length;
                return CresMsgQReadWriteResult.cmqTransferSuccessful;
            }
        }

        public void Purge()
        {
            lock (_queue)
                _queue.Messages.Clear();
        }

        public void Close()
        {
            lock (_queue)
            {
                _closed = true;
                if (_queue.Reader == this)
                    _queue.Reader = null;
            }
        }
    }

    /// <summary>One end of a named queue: its reader or a writer.</summary>
    public class CresMsgQP2P : CresMsgQ
    {
        public CresMsgQP2P(bool reader, string name, Process process, int maxMessageSize, int maxMessages)
            : base(reader, name, maxMessages)
        {
        }

        public CresMsgQP2P(bool reader, string name, Process process, int maxMessageSize, int maxMessages, int priority)
            : base(reader, name, maxMessages)
        {
        }
    }
}
