using System.Net.Sockets;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// What an asynchronous socket call hands to its completion routine: the owner, the byte
    /// count, the client index, the caller's callback and object, and the socket or client used.
    /// </summary>
    internal class AsyncCallbackObject<T>
    {
        public object m_UDPTCPServerOrTCPClient;
        public int m_iNumBytesToSend;
        public uint m_iClientIndex;
        public object m_pSendOrReceiveFunctionCallback;
        public string m_sAddressToConnectTo;
        public object m_userSpecifiedObject;
        public T m_ActualClient;
        public NetworkStream m_NetworkStreamForClientSocket;

        /// <summary>The same socket or client, under the name the socket callers use.</summary>
        public T m_ActualSocket
        {
            get { return m_ActualClient; }
        }

        public AsyncCallbackObject(object owner, int numBytesToSend, uint clientIndex, object callback, string addressToConnectTo, object userSpecifiedObject, T actualClient)
            : this(owner, numBytesToSend, clientIndex, callback, addressToConnectTo, userSpecifiedObject, actualClient, null)
        {
        }

        public AsyncCallbackObject(object owner, int numBytesToSend, uint clientIndex, object callback, string addressToConnectTo, object userSpecifiedObject, T actualClient, NetworkStream networkStream)
        {
            m_UDPTCPServerOrTCPClient = owner;
            m_iNumBytesToSend = numBytesToSend;
            m_iClientIndex = clientIndex;
            m_pSendOrReceiveFunctionCallback = callback;
            m_sAddressToConnectTo = addressToConnectTo;
            m_userSpecifiedObject = userSpecifiedObject;
            m_ActualClient = actualClient;
            m_NetworkStreamForClientSocket = networkStream;
        }
    }
}
