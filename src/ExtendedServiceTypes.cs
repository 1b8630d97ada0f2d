using Crestron.Infrastructure;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// The extended services a program can connect a device to.
    /// </summary>
    public enum eCrestronExtendedService
    {
        /// <summary>Strings over a channel of the device's extended-service link.</summary>
        StringService = 0,
        NoServiceRegistered = -1
    }

    /// <summary>
    /// What an extended-service event reports.
    /// </summary>
    public enum eExtendedServiceEventType
    {
        Online,
        String,
        Bool,
        UShort
    }

    public delegate void ExtendedServiceReceiveEventHandler(ExtendedServiceDevice device, ExtendedServiceEventArgs args);

    /// <summary>
    /// A message for a device group's data pump: data (type 3) or a status (type 4).
    /// </summary>
    internal struct EX_SERVICE_DATA_MSG
    {
        public int messageType;
        public uint serviceType;
        public uint channel;
        public string data;
        public uint status;
        public uint dataEncoding;
    }

    /// <summary>
    /// A device's granted request for a service.
    /// </summary>
    internal struct EX_SERVICE_REQUEST
    {
        public uint ipId;
        public uint serviceType;
    }

    internal static partial class ExtendedServiceBackend
    {
        /// <summary>
        /// The data bytes of a data message: what follows its 16-byte header.
        /// </summary>
        private static unsafe byte[] GetDataArrayFromDataMsg(EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT dataMsg)
        {
            byte[] data = new byte[dataMsg.messageLength - 16];
            System.Runtime.InteropServices.Marshal.Copy(new System.IntPtr(dataMsg.data), data, 0, data.Length);
            return data;
        }
    }
}
