/*
 * Stand-in for the control stack's side of a program's extended-service queues: it takes what the
 * program writes on APP_<app>_TO_CIP_QUEUE (status, response and data messages, kept per device)
 * and writes on CIP_TO_APP_<app>_QUEUE what a device sends: its service request, its strings as
 * 0x34 data packets, its going off line. Tests drive the device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Crestron.SimplSharp;

namespace Crestron.Infrastructure
{
    public static class ControlStack
    {
        private static readonly Dictionary<uint, ControlStackDevice> _devices = new Dictionary<uint, ControlStackDevice>();
        private static readonly CresMsgQMessage _message = new CresMsgQMessage();
        private static CresMsgQ _fromApp;
        private static CresMsgQ _toApp;

        /// <summary>The device with this IP id as the stack sees it; opens the running program's queues.</summary>
        public static ControlStackDevice Device(uint ipId)
        {
            lock (_devices)
            {
                if (_fromApp == null)
                {
                    uint app = InitialParametersClass.ApplicationNumber;
                    _toApp = new CresMsgQP2P(false, string.Format("CIP_TO_APP_{0}_QUEUE", app), Process.GetCurrentProcess(), 0x1064, InitialParametersClass.ExServiceCipToAppMsgQSize);
                    _fromApp = new CresMsgQP2P(true, string.Format("APP_{0}_TO_CIP_QUEUE", app), Process.GetCurrentProcess(), 0x1064, InitialParametersClass.ExServiceAppToCipMsgQSize);
                    _fromApp.DataOnQueueChanged += (sender, e) => Read();
                }
                Read();
                return Find(ipId);
            }
        }

        private static ControlStackDevice Find(uint ipId)
        {
            ControlStackDevice device;
            if (!_devices.TryGetValue(ipId, out device))
                _devices[ipId] = device = new ControlStackDevice(ipId);
            return device;
        }

        /// <summary>Takes every message the program has written, for the device it names.</summary>
        private static void Read()
        {
            lock (_devices)
            {
                int length;
                while (_fromApp.ReceiveForNonReentrantCaller(_message, out length) == CresMsgQReadWriteResult.cmqTransferSuccessful)
                    Find(BitConverter.ToUInt32(_message.MessageBytes, 8)).Take(_message.MessageBytes);
            }
        }

        internal static void Send(uint ipId, EX_SERVICE_INTERFACE_MESSAGE_TYPES type, uint service, byte[] body)
        {
            var bytes = new byte[16 + body.Length];
            Buffer.BlockCopy(new uint[] { (uint)bytes.Length, (uint)type, ipId, service }, 0, bytes, 0, 16);
            Buffer.BlockCopy(body, 0, bytes, 16, body.Length);
            if (_toApp.Send(new CresMsgQMessage(bytes), 20) != CresMsgQReadWriteResult.cmqTransferSuccessful)
                throw new InvalidOperationException("The program's queue takes no more messages.");
        }
    }

    public class ControlStackDevice
    {
        private readonly uint _ipId;
        private readonly object _lock = new object();
        private readonly Queue<KeyValuePair<uint, string>> _strings = new Queue<KeyValuePair<uint, string>>();
        private string _field;
        private uint _service;

        /// <summary>The last status the program sent for this device.</summary>
        public EX_SERVICE_INTERFACE_STATUS_TYPES? Status { get; private set; }

        /// <summary>The program's response to the device's request; 0 when no service is on.</summary>
        public uint Response { get; private set; }

        internal ControlStackDevice(uint ipId)
        {
            _ipId = ipId;
        }

        /// <summary>The device asks the program for a service (request bit 0: start it).</summary>
        public void RequestService(uint service, uint requestBits = 1)
        {
            _service = service;
            ControlStack.Send(_ipId, EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_REQUEST_MESSAGE, service, BitConverter.GetBytes(requestBits));
        }

        /// <summary>The device goes off line: status 0 for its service.</summary>
        public void GoOffline()
        {
            ControlStack.Send(_ipId, EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_STATUS_MESSAGE, _service, BitConverter.GetBytes(0u));
        }

        /// <summary>
        /// The device sends a string on a channel, in 0x34 packets of at most bytesPerPacket bytes:
        /// [ipId, length (bytes + 4), 0x34, channel, encoding | start (1) | end (2) of field, bytes].
        /// </summary>
        public void SendString(uint channel, string text, CrestronStringEncoding encoding, int bytesPerPacket = 1024)
        {
            bool utf16 = encoding == CrestronStringEncoding.eEncodingUTF16;
            byte[] data = utf16 ? Encoding.Unicode.GetBytes(text) : Encoding.GetEncoding(InitialParametersClass.CODE_PAGE_TO_USE).GetBytes(text);
            for (int offset = 0; offset == 0 || offset < data.Length; offset += bytesPerPacket)
            {
                int count = Math.Min(bytesPerPacket, data.Length - offset);
                var packet = new byte[7 + count];
                packet[0] = (byte)_ipId;
                packet[1] = (byte)((count + 4) >> 8);
                packet[2] = (byte)(count + 4);
                packet[3] = 0x34;
                packet[4] = (byte)(channel >> 8);
                packet[5] = (byte)channel;
                packet[6] = (byte)((utf16 ? 4 : 0) | (offset == 0 ? 1 : 0) | (offset + count == data.Length ? 2 : 0));
                Buffer.BlockCopy(data, offset, packet, 7, count);
                ControlStack.Send(_ipId, EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_DATA_MESSAGE, _service, packet);
            }
        }

        /// <summary>The next whole string the program sent to the device, or null if none comes in time.</summary>
        public string ReadString(out uint channel, int timeoutInMs = 2000)
        {
            lock (_lock)
            {
                if (_strings.Count == 0)
                    Monitor.Wait(_lock, timeoutInMs);
                channel = 0;
                if (_strings.Count == 0)
                    return null;
                var next = _strings.Dequeue();
                channel = next.Key;
                return next.Value;
            }
        }

        /// <summary>Takes a message the program sent: [length, type, ipId, service, body].</summary>
        internal void Take(byte[] message)
        {
            var type = (EX_SERVICE_INTERFACE_MESSAGE_TYPES)BitConverter.ToUInt32(message, 4);
            uint value = BitConverter.ToUInt32(message, 16);
            lock (_lock)
            {
                if (type == EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_STATUS_MESSAGE)
                {
                    Status = (EX_SERVICE_INTERFACE_STATUS_TYPES)value;
                    if (Status == EX_SERVICE_INTERFACE_STATUS_TYPES.NO_USER_IN_DEV_GROUP)
                        Response = 0;
                }
                else if (type == EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_RESPONSE_MESSAGE)
                    Response = value;
                else if (type == EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_DATA_MESSAGE && message[19] == 0x34)
                {
                    byte flags = message[22];
                    Encoding encoding = (flags & 4) != 0 ? Encoding.Unicode : Encoding.GetEncoding(InitialParametersClass.CODE_PAGE_TO_USE);
                    if ((flags & 1) != 0)
                        _field = "";
                    _field += encoding.GetString(message, 23, (int)BitConverter.ToUInt32(message, 0) - 23);
                    if ((flags & 2) != 0)
                    {
                        _strings.Enqueue(new KeyValuePair<uint, string>((uint)(message[20] << 8 | message[21]), _field));
                        Monitor.PulseAll(_lock);
                    }
                }
            }
        }
    }
}
