/*
 * Stand-in for the control stack's extended-service interface: the messages a program and the
 * stack exchange over the program's two queues, each starting with its length, type, CIP id and
 * service type.
 */
using System.Runtime.InteropServices;

namespace Crestron.Infrastructure
{
    public enum EX_SERVICE_INTERFACE_MESSAGE_TYPES : uint
    {
        SERVICE_REQUEST_MESSAGE = 1,
        SERVICE_RESPONSE_MESSAGE = 2,
        SERVICE_DATA_MESSAGE = 3,
        SERVICE_STATUS_MESSAGE = 4
    }

    /// <summary>
    /// The program's statuses; a status from the stack is read by the program as 0: the device is
    /// off line, 2: its request is received.
    /// </summary>
    public enum EX_SERVICE_INTERFACE_STATUS_TYPES : uint
    {
        NO_USER_IN_DEV_GROUP = 0,
        EX_SERVICE_CAPABLE = 1,
        USER_CONNECTED_IN_DEV_GROUP = 2
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EX_SERVICE_INTERFACE_SERVICE_REQUEST_MESSAGE_STRUCT
    {
        public uint messageLength;
        public uint messageType;
        public uint cipId;
        public uint serviceType;
        public uint requestBitField;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EX_SERVICE_INTERFACE_SERVICE_RESPONSE_MESSAGE_STRUCT
    {
        public uint messageLength;
        public uint messageType;
        public uint cipId;
        public uint serviceType;
        public uint responseBitField;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EX_SERVICE_INTERFACE_SERVICE_STATUS_MESSAGE_STRUCT
    {
        public uint messageLength;
        public uint messageType;
        public uint cipId;
        public uint serviceType;
        public uint status;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT
    {
        public uint messageLength;
        public uint messageType;
        public uint cipId;
        public uint serviceType;
        public fixed byte data[0x1064 - 16];
    }
}
