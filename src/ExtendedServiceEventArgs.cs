/*
 * Event arguments passed to ReceiveEvent handlers; every value is fixed by the internal
 * constructor and cannot change afterwards.
 */
using System;

namespace Crestron.SimplSharp
{
    public class ExtendedServiceEventArgs : System.EventArgs
    {
        public eCrestronExtendedService Service { get; private set; }
        public eExtendedServiceEventType Type { get; private set; }
        public uint Channel { get; private set; }
        public bool BoolValue { get; private set; }
        public string StringValue { get; private set; }
        public uint UShortValue { get; private set; }
        public CrestronStringEncoding IncomingStringEncoding { get; private set; }

        /// <summary>
        /// Online events from the device group and Connect pass channel 0, a null string and
        /// eEncodingUnknown; String events carry the channel, text and decoded encoding.
        /// </summary>
        internal ExtendedServiceEventArgs(
            eExtendedServiceEventType type,
            eCrestronExtendedService service,
            uint channel,
            string stringVal,
            bool boolVal,
            uint ushortVal,
            CrestronStringEncoding stringEncoding)
        {
            this.Service = service;
            this.Type = type;
            this.Channel = channel;
            this.StringValue = stringVal;
            this.BoolValue = boolVal;
            this.UShortValue = ushortVal;
            this.IncomingStringEncoding = stringEncoding;
        }
    }
}
