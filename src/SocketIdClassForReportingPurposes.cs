/*
 * Hands out numeric socket ids for reporting from one shared pool holding ids 1 through 499,
 * lowest free id first. The static wrapper forwards every call to a single internal instance. The
 * pool list is built on the first GetNextSimplSharpSocketId call, so ReleaseSocketId needs at
 * least one Get before it. When all 499 ids are out, callers get 500, which is the same value
 * GetInvalidSocketId returns.
 */
using System;
using System.Collections.Generic;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp
{
    internal static class SocketIdClassForReportingPurposes
    {
        static SocketIdClassForReportingPurposesInternal m_InternalClass = new SocketIdClassForReportingPurposesInternal(499);

        public static void ReleaseSocketId(uint socketIDToRemove)
        {
            m_InternalClass.ReleaseSocketId(socketIDToRemove);
        }
        public static uint GetNextSimplSharpSocketId()
        {
            return m_InternalClass.GetNextSimplSharpSocketId();
        }
        public static uint GetInvalidSocketId()
        {
            return m_InternalClass.InvalidSocketID;
        }
    }

    internal class SocketIdClassForReportingPurposesInternal
    {
        CCriticalSection tempLockCS;        

        List<uint> AvailableSocketIds;

        uint MaxNumberOfSockets;
        public uint InvalidSocketID; 

        public SocketIdClassForReportingPurposesInternal(uint maxNumberOfConnections)
        {
            tempLockCS = new CCriticalSection();
            MaxNumberOfSockets = maxNumberOfConnections;
            // With 499 this gives 500, one past the largest id the pool holds, so it cannot match
            // any real id.
            InvalidSocketID = MaxNumberOfSockets + 1; // INVALID_SOCKET is generated if Max Number is reached
        }

        ~SocketIdClassForReportingPurposesInternal()
        {
            tempLockCS.Dispose();
        }

        public void ReleaseSocketId(uint socketIDToRemove)
        {
            try
            {
                tempLockCS.Enter();
                // The id is added as given, with no duplicate or range check. Sorting keeps the
                // smallest free id at index 0 for the next Get.
                AvailableSocketIds.Add(socketIDToRemove);
                AvailableSocketIds.Sort();
            }
            finally
            {
                tempLockCS.Leave();
            }
        }
        public uint GetNextSimplSharpSocketId()
        {
            try
            {
                tempLockCS.Enter();
                // Filled under the lock on the first call, with ids 1 through MaxNumberOfSockets
                // in ascending order.
                if (AvailableSocketIds == null)
                {
                    AvailableSocketIds = new List<uint>();
                    uint i = 0;
                    for (i = 1; i <= MaxNumberOfSockets; ++i )
                    {
                        AvailableSocketIds.Add(i);
                    }
                }
                
                uint freeSocket = 1;
                if (AvailableSocketIds.Count > 0)
                {
                    // Takes the lowest free id. For example, after ids 1 and 2 are handed out and
                    // 1 is released, the next call returns 1 again.
                    freeSocket = AvailableSocketIds[0];
                    AvailableSocketIds.RemoveAt(0);
                }
                else
                {
                    freeSocket = InvalidSocketID;
                }
                return freeSocket;
            }
            finally
            {
                tempLockCS.Leave();
            }
        }
    }
}
