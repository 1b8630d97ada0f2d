using System;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Ethernet adapters a socket can be bound to; servers take several at once.
    /// </summary>
    [Flags]
    public enum EthernetAdapterType
    {
        EthernetUnknownAdapter = 0,
        EthernetLANAdapter = 1,
        EthernetCSAdapter = 2,
        EthernetWIFIAdapter = 4,
        EthernetLAN2Adapter = 8
    }
}
