/*
 * Stand-in for the firmware's shared socket table (DS memory), where programs record their
 * sockets for the console: keeps each program's records by socket id until they are invalidated.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Crestron.Infrastructure
{
    public static class DSMemoryInterface
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DIRECT_SOCKET_STRUCT
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string ModuleName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string InstanceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string SocketAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string SocketConnectTime;
            public uint SocketType;
            public uint SocketId;
            public uint SocketStatus;
            public uint SocketPort;
            public uint InterfaceType;
        }

        private static readonly Dictionary<long, DIRECT_SOCKET_STRUCT> Records = new Dictionary<long, DIRECT_SOCKET_STRUCT>();

        /// <summary>Stores (or replaces) the record at socketInfo for the program.</summary>
        public static bool SaveDirectSocketInfo(IntPtr socketInfo, int appNumber)
        {
            var record = (DIRECT_SOCKET_STRUCT)Marshal.PtrToStructure(socketInfo, typeof(DIRECT_SOCKET_STRUCT));
            lock (Records)
                Records[((long)appNumber << 32) | record.SocketId] = record;
            return true;
        }

        /// <summary>Removes the program's record for the socket id.</summary>
        public static bool InValidateDirectSocketInfoEx(int appNumber, int socketId)
        {
            lock (Records)
                Records.Remove(((long)appNumber << 32) | (uint)socketId);
            return true;
        }
    }
}
