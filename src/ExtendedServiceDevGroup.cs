/*
 * Groups the ExtendedServiceDevice objects that share one ID, rebuilds incoming text from raw
 * packets, and delivers it to those devices on a background thread. AssembleFullDataMsgAndPostIt
 * parses a packet header and collects text fragments in MessageBeingReceived until the flags mark
 * an end. It then queues a message through PostIncomingDataMsg. DataPumpThreadFunction drains the
 * bounded queue, eventForDevice turns each message into event arguments, and
 * NotifyDevicesByServiceType hands them to every device on the matching service. One critical
 * section guards the device list, and Shutdown stops the thread and releases the list, queue and
 * lock, after which the device and queue methods return early.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Crestron.Infrastructure;
using Crestron.SimplSharp.NativeInterop;
using Crestron.SimplSharp.PriorityQueue;

namespace Crestron.SimplSharp
{
    class ExtendedServiceDevGroup
    {
        internal uint ID { get; private set; }
        private Thread m_IncomingDataPumpThread;
        /// <summary>
        /// Capacity given to the fixed-size queue; a post that the queue refuses in
        /// PostIncomingDataMsg is logged and the message is lost.
        /// </summary>
        private const int m_iServiceDataQSize = 500;
        /// <summary>
        /// Applied to the pump thread only on Windows CE, through the native SetThreadPriority call
        /// in the constructor.
        /// </summary>
        private byte m_iBaseThreadPriority = 140;
        private FixedSizePriorityQueue<EX_SERVICE_DATA_MSG> m_exServiceDataQueue;
        /// <summary>
        /// Guards m_pDevices; each method that touches the list enters it and leaves it in a
        /// finally block. Shutdown disposes it and sets it to null, and the other methods test for
        /// that before entering.
        /// </summary>
        internal CCriticalSection m_pDevGroupDevCriticalSection;
        /// <summary>
        /// Created by the first AddExServiceDevice call and set to null by Shutdown, so readers
        /// must treat null as an empty group.
        /// </summary>
        internal List<ExtendedServiceDevice> m_pDevices;

        /// <summary>
        /// Values of bits 2 to 4 of the packet flags byte (mask 0x1c); SetString picks a decoder
        /// from them.
        /// </summary>
        internal enum eStringEncodingFlags : int //Encoding of incoming strings
	    {
		    eEncodingASCII          = 0x0000,
		    eEncodingUTF16          = 0x0004,
            eEncodingUTF8           = 0x0008,
	    }

        /// <summary>
        /// Values of the low two bits of the flags byte: bit 0 means clear the buffer first, and
        /// bit 1 means deliver the assembled string.
        /// </summary>
        enum eInboundTextModes : int
        {
            e_InboundTextModeAppendToBuffer = 0,   // Keep current string, append new string to it
            e_InboundTextModeClear = 1,            // Clear current string, start over with new string
            e_InboundTextModeEnd = 2,              // Keep current string, append new string to it, make string available to program on this cycle
            e_InboundTextModeClearAndEnd = 0x3     // Clear current string, start over with new string, make string available to program on this cycle
        }
        
        /// <summary>
        /// Text gathered across packets until a packet with an end mode arrives; null between
        /// messages.
        /// </summary>
        internal string MessageBeingReceived;
        /// <summary>
        /// Timeout for PostItemWithTimeout; AddExServiceDevice also uses it as the device limit, so
        /// a group holds at most 10 devices.
        /// </summary>
        private const int m_iPostServiceDataQTimeout = 10;
        /// <summary>
        /// Encoding of the last decoded fragment, set by SetString and copied into the posted
        /// message; reset to eEncodingUnknown after each delivery.
        /// </summary>
        private CrestronStringEncoding stringEncodingType;
        /// <summary>
        /// Set by Shutdown, or by the pump itself on ThreadAbortException, to end the pump loop.
        /// </summary>
        private bool m_bThreadAborted;

        /// <summary>
        /// The queue and lock are created before the thread starts, because the thread's loop reads
        /// the queue at once and exits if it is null.
        /// </summary>
        internal ExtendedServiceDevGroup(uint paramID)
        {
            this.ID = paramID;
            this.m_exServiceDataQueue = new FixedSizePriorityQueue<EX_SERVICE_DATA_MSG>(m_iServiceDataQSize);
            this.m_pDevGroupDevCriticalSection = new CCriticalSection();

            this.m_bThreadAborted = false;
            // Start the data pump thread:
            this.m_IncomingDataPumpThread = new Thread(new System.Threading.ThreadStart(this.DataPumpThreadFunction));
            this.m_IncomingDataPumpThread.Name = string.Format("ExServiceDataPump_ID{0}", this.ID);
            if (InitialParametersClass.IsPlatformWindowsCe())
            {
                CoreDLL.SetThreadPriority(m_IncomingDataPumpThread, m_iBaseThreadPriority);
            }
            m_IncomingDataPumpThread.Start();

            if (InitialParametersClass.IsShowExtraEnabled)
            {
                Logger.Notice(string.Format("ExtendedServiceDevGroup {0} Thread {1} starts.\r\n", this.ID, m_IncomingDataPumpThread.Name));
            }
        }

        /// <summary>
        /// Adds a device under the lock and returns true only if it was added. A missing or empty
        /// list takes the device without a duplicate check. A list with 1 to 9 devices takes it
        /// only if it is not already present. A list with 10 logs an error and returns false, and
        /// exceptions are logged and also yield false.
        /// </summary>
        internal bool AddExServiceDevice(ExtendedServiceDevice dev)
        {
            bool res = false;
            if (this.m_pDevGroupDevCriticalSection == null)
            {
                return false;
            }
            try
            {
                this.m_pDevGroupDevCriticalSection.Enter();
                if (this.m_pDevices == null)
                {
                    this.m_pDevices = new List<ExtendedServiceDevice>();
                    this.m_pDevices.Add(dev);
                    res = true;
                }
                else if (this.m_pDevices.Count == 0)
                {
                    this.m_pDevices.Add(dev);
                    res = true;
                }
                else if (this.m_pDevices.Count < m_iPostServiceDataQTimeout)
                {
                    if (!this.m_pDevices.Contains(dev))
                    {
                        this.m_pDevices.Add(dev);
                        res = true;
                    }
                }
                else
                {
                    Logger.Error(string.Format("ExtendedServiceDevGroup {0} Cannot add in more ex-service device.\r\n", this.ID));
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("ExtendedServiceDevGroup {0} AddExServiceDevice Exception: {1}\r\n", this.ID, e.ToString()));
            }
            finally
            {
                this.m_pDevGroupDevCriticalSection.Leave();
            }
            return res;
        }
        
        /// <summary>
        /// Removes a device under the lock and returns true if it was in the list. Removing the
        /// last one reports NO_USER_IN_DEV_GROUP to the backend, using the removed device's ID.
        /// </summary>
        internal bool RemoveExServiceDevice(ExtendedServiceDevice dev)
        {
            bool res = false;
            if (this.m_pDevGroupDevCriticalSection == null || this.m_pDevices == null)
            {
                return res;
            }
            try
            {
                this.m_pDevGroupDevCriticalSection.Enter();
                if (this.m_pDevices.Remove(dev))
                {
                    // If this is the last device in the group, send the indication down.
                    if (this.m_pDevices.Count == 0)
                    {
                        ExtendedServiceBackend.SendStatus(dev.ID, 
                            0x0FFFFFFF, 
                            EX_SERVICE_INTERFACE_STATUS_TYPES.NO_USER_IN_DEV_GROUP);
                        if (InitialParametersClass.IsShowExtraEnabled)
                        {
                            Logger.Notice(string.Format("ExtendedServiceDevGroup {0} Remove - Device group empty.\r\n", ID));
                        }
                    }
                    res = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("ExtendedServiceDevGroup {0} RemoveExServiceDevice Exception: {1}\r\n", this.ID, e.ToString()));
            }
            finally
            {
                this.m_pDevGroupDevCriticalSection.Leave();
            }
            return res;
        }

        /// <summary>
        /// Returns the earliest-added device whose Service equals the given one, or null if there
        /// is none or the group is shut down. Exceptions are not caught here, but the finally block
        /// still releases the lock.
        /// </summary>
        internal ExtendedServiceDevice Find1stDeviceByServiceType(eCrestronExtendedService service)
        {
            ExtendedServiceDevice res = null;
            if (this.m_pDevGroupDevCriticalSection == null || this.m_pDevices == null)
            {
                return res;
            }
            try
            {
                this.m_pDevGroupDevCriticalSection.Enter();
                foreach (ExtendedServiceDevice d in this.m_pDevices)
                {
                    if (d.Service == service)
                    {
                        res = d;
                        break;
                    }
                }
            }
            finally
            {
                this.m_pDevGroupDevCriticalSection.Leave();
            }
            return res;
        }

        /// <summary>
        /// Runs on the pump thread. It sets IsOnline and raises the event on each device bound to
        /// serviceType, and returns true if at least one matched, so handlers run while the group
        /// lock is held.
        /// </summary>
        private bool NotifyDevicesByServiceType(eCrestronExtendedService serviceType,
            ExtendedServiceEventArgs arg,
            bool online)
        {
            bool res = false;
            if (this.m_pDevGroupDevCriticalSection == null || this.m_pDevices == null)
            {
                return res;
            }
            try
            {
                this.m_pDevGroupDevCriticalSection.Enter();
                // Arguments built for an unknown message type carry NoServiceRegistered and stop
                // here, so such messages reach no device.
                if (this.m_pDevices != null && arg.Service != eCrestronExtendedService.NoServiceRegistered)
                {
                    foreach (ExtendedServiceDevice d in this.m_pDevices)
                    {
                        if (d.Service == serviceType)
                        {
                            // For string messages online is true, so receiving data also marks the
                            // device online.
                            d.IsOnline = online;
                            d.UserNotify(arg);
                            res = true;
                        }
                    }
                }
            }
            finally
            {
                this.m_pDevGroupDevCriticalSection.Leave();
            }
            return res;
        }

        /// <summary>
        /// Marks each device offline without raising any event; the loop runs over a copy made by
        /// ToList.
        /// </summary>
        internal void SetDevicesOffline()
        {
            if (this.m_pDevGroupDevCriticalSection == null || this.m_pDevices == null)
            {
                return;
            }
            try
            {
                this.m_pDevGroupDevCriticalSection.Enter();
                foreach (ExtendedServiceDevice d in this.m_pDevices.ToList())
                {
                    d.IsOnline = false;
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("ExtendedServiceDevGroup {0} SetDevicesOffline Exception: {1}\r\n", this.ID, e.ToString()));
            }
            finally
            {
                this.m_pDevGroupDevCriticalSection.Leave();
            }
        }

        /// <summary>
        /// Stops the pump first, then empties and releases the list, queue and lock. A second call
        /// finds every field null and does nothing.
        /// </summary>
        internal void Shutdown()
        {
            if (this.m_IncomingDataPumpThread != null)
            {
                // The flag is set before Abort so that both the loop condition and the check after
                // the wait also end the loop.
                m_bThreadAborted = true;
                this.m_IncomingDataPumpThread.Abort();
                this.m_IncomingDataPumpThread = null;
            }
            try
            {
                if (this.m_pDevGroupDevCriticalSection != null)
                {
                    this.m_pDevGroupDevCriticalSection.Enter();
                }
                if (this.m_pDevices != null)
                {
                    this.m_pDevices.Clear();
                    this.m_pDevices = null;
                }
                if (this.m_exServiceDataQueue != null)
                {
                    this.m_exServiceDataQueue.ClearQueue();
                    this.m_exServiceDataQueue.Dispose();
                    this.m_exServiceDataQueue = null;
                }
            }
            finally
            {
                // The lock is left, then disposed and nulled, so later calls to the other methods
                // return early instead of using it.
                if (this.m_pDevGroupDevCriticalSection != null)
                {
                    this.m_pDevGroupDevCriticalSection.Leave ();
                    this.m_pDevGroupDevCriticalSection.Dispose();
                    this.m_pDevGroupDevCriticalSection = null;
                }
            }
        }

        /// <summary>
        /// Queues a finished message for the pump thread. Does nothing after Shutdown; a message
        /// the queue does not accept within the timeout is logged and dropped.
        /// </summary>
        internal void PostIncomingDataMsg(EX_SERVICE_DATA_MSG msg)
        {
            if (this.m_exServiceDataQueue == null)
            {
                return;
            }
            if (!this.m_exServiceDataQueue.PostItemWithTimeout(msg, m_iPostServiceDataQTimeout))
            {
                Logger.Error(string.Format("ExtendedServiceDevGroup {0} Service Data queue is full.\r\n", this.ID));
            }
        }

        /// <summary>
        /// Parses one raw packet for this group. Byte 0 is the group ID, bytes 1-2 the big-endian
        /// packet length, byte 3 must be 0x34, bytes 4-5 the big-endian channel, byte 6 the flags,
        /// and text starts at byte 7. Packets that fail these checks are logged and ignored, and
        /// any partial text is kept.
        /// </summary>
        internal void AssembleFullDataMsgAndPostIt(uint serviceType, byte[] cresdata)
        {
            if (cresdata == null || cresdata.Length < 7 || cresdata[0] != this.ID || cresdata[3] != 0x34)
            {
                Logger.Error(string.Format("ExtendedServiceDevGroup {0} Incoming data invalid.\r\n", this.ID));
                return;
            }
            // Example: bytes 0x01 and 0x0A give 256 + 10 = 266; the channel in bytes 4-5 is built
            // the same way.
            uint cresnetPacketLen = (uint)(cresdata[1] << 8) + cresdata[2];
            uint rxChannel = (uint)(cresdata[4] << 8) + cresdata[5];
            uint rxFlags = cresdata[6];

            // Example: flags 0x0B give mode 3 (clear and end) here and encoding 0x08 (UTF-8) at
            // the SetString call.
            eInboundTextModes iInboundTextModeASCII = (eInboundTextModes)(rxFlags & 3);
            // The length field counts from byte 3, so 4 of it are header bytes: a length of 16
            // expects 12 text bytes, an array of at least 19. A shorter payload is only logged,
            // and decoding goes on.
            if ((cresnetPacketLen - 4) > (cresdata.Length - 7))
            {
                Logger.Error(string.Format("ExtendedServiceDevGroup {0} Incoming data cresnet pkt data length invalid: {1}.\r\n", this.ID, cresnetPacketLen - 4));
            }
            if (iInboundTextModeASCII == eInboundTextModes.e_InboundTextModeClear ||
                iInboundTextModeASCII == eInboundTextModes.e_InboundTextModeClearAndEnd)
            {
                this.MessageBeingReceived = null;
            }
            // Decodes every byte after the header whatever the length field says; appending to a
            // null buffer yields just the new text.
            MessageBeingReceived += SetString (cresdata, 7, (uint)(cresdata.Length - 7), (eStringEncodingFlags)(rxFlags & 0x1c));

            // Modes 2 and 3 complete the message. It is queued as type 3, which eventForDevice
            // turns into a String event, and then the buffer and recorded encoding are reset for
            // the next message.
            if (iInboundTextModeASCII == eInboundTextModes.e_InboundTextModeClearAndEnd ||
			    iInboundTextModeASCII == eInboundTextModes.e_InboundTextModeEnd)
            {
                EX_SERVICE_DATA_MSG msg = new EX_SERVICE_DATA_MSG ();
                msg.messageType = 3;
                msg.channel = rxChannel;
                msg.data = this.MessageBeingReceived;
                msg.serviceType = serviceType;
                msg.dataEncoding = (uint)this.stringEncodingType;
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    Logger.Notice(string.Format("ExtendedServiceDevGroup {0} Post a full data packet to user.\r\n", this.ID));
                }
                this.PostIncomingDataMsg(msg);
                this.MessageBeingReceived = null;
                stringEncodingType = CrestronStringEncoding.eEncodingUnknown;
            }
        }

        /// <summary>
        /// Decodes a byte range according to the flag value and, as a side effect, records the
        /// matching encoding in stringEncodingType. The ASCII case uses the configured code page,
        /// and UTF-16 uses Encoding.Unicode, which is little-endian.
        /// </summary>
        private string SetString (byte[] data, uint index, uint Length, eStringEncodingFlags encodingFlags)
        {
            string messageString;
            switch (encodingFlags)
            {
                case eStringEncodingFlags.eEncodingASCII:
                    this.stringEncodingType = CrestronStringEncoding.eEncodingASCII;
                    messageString = Encoding.GetEncoding ( InitialParametersClass.CODE_PAGE_TO_USE).GetString(data, (int)index, (int)Length);
                    break;

                case eStringEncodingFlags.eEncodingUTF16:
                    stringEncodingType = CrestronStringEncoding.eEncodingUTF16;
                    messageString = Encoding.Unicode.GetString(data, (int)index, (int)Length);
                    break;

                case eStringEncodingFlags.eEncodingUTF8:
                    // UTF-8 text is decoded but reported as eEncodingUnknown in the event
                    // arguments.
                    stringEncodingType = CrestronStringEncoding.eEncodingUnknown;
                    messageString = Encoding.UTF8.GetString(data, (int)index, (int)Length);
                    break;

                // Any other flag value, such as 0x0C or 0x10, is logged and decoded like ASCII.
                default:
                    Logger.Error(string.Format("ExtendedServiceDevGroup {0} Incoming data unknown string encoding specified, assuming ASCII.\r\n", this.ID));
                    stringEncodingType = CrestronStringEncoding.eEncodingASCII;
                    messageString = Encoding.GetEncoding(InitialParametersClass.CODE_PAGE_TO_USE).GetString(data, (int)index, (int)Length);
                    break;
			}
            return messageString;
        }

        /// <summary>
        /// Waits on the queue, then drains it, turning each message into event arguments for the
        /// devices of its service type. Runs until m_bThreadAborted is set or the queue is
        /// released; an exception in one pass is logged when extra logging is on, and the loop
        /// continues.
        /// </summary>
        private void DataPumpThreadFunction()
        {
            try
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Notice(string.Format("ExtendedServiceDevGroup {0}: DataPumpThreadFunction running.\r\n", this.ID));
                }

                while (!this.m_bThreadAborted && this.m_exServiceDataQueue != null)
                {
                    try 
                    {
                        // waits until there is any dato to process
                        this.m_exServiceDataQueue.IsDataAvailable();
                        // Checked again after the wait, so a shutdown requested during it stops
                        // the thread before any item is processed.
                        if (this.m_bThreadAborted)
                        {
                            break;
                        }
                        
                        // Process as many items as available
                        while (this.m_exServiceDataQueue.SizeOfQueue() != 0)
                        {
                            // Retrieve the item
                            EX_SERVICE_DATA_MSG serviceData;
                            if (this.m_exServiceDataQueue.GetItem (out serviceData))
                            {
                                bool online = true;
                                // Got an item, push to device
                                ExtendedServiceEventArgs arg = this.eventForDevice (serviceData, out online);

                                // Notify the user device
                                if (this.NotifyDevicesByServiceType((eCrestronExtendedService)serviceData.serviceType, arg, online))
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Notice(string.Format("ExtendedServiceDevGroup {0}: DataPumpThreadFunction notify user device for service {1}.\r\n", this.ID, serviceData.serviceType.ToString()));
                                    }
                                }
                            }

                        } //end while service data queue size != 0
                    } //end try
                    catch (System.Exception e)
                    {
                        // Setting the flag makes the outer loop stop instead of starting another
                        // pass.
                        if (e is System.Threading.ThreadAbortException)
                        {
                            m_bThreadAborted = true;
                        }
                        else if (InitialParametersClass.IsShowExtraEnabled)
                        {
                            Logger.Error(string.Format("ExtendedServiceDevGroup {0} DataPumpThreadFunction Exception: {1}\r\n", this.ID, e.ToString()));
                        }
                    }
                } 
            }
            catch (System.Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error(string.Format("ExtendedServiceDevice {0} DataPumpThreadFunction Outer Exception: {1}\r\n", this.ID, e.ToString()));
                }
            }
        }

        /// <summary>
        /// Maps a queued message to event arguments and the online state to apply. Type 4 is a
        /// status notice: status 2 sets online, status 0 sets offline, and any other status leaves
        /// it true, with an Online event that carries no data. Type 3 becomes a String event with
        /// channel, text and encoding. Any other type, or an exception, yields arguments with
        /// NoServiceRegistered.
        /// </summary>
        private ExtendedServiceEventArgs eventForDevice(EX_SERVICE_DATA_MSG serviceData, out bool online)
        {
            online = true;
            ExtendedServiceEventArgs arg;
            try
            {
                switch (serviceData.messageType)
                {
                    case 4:
                        if (serviceData.status == 2)
                        {
                            if (InitialParametersClass.IsShowExtraEnabled)
                            {
                                Logger.Notice(string.Format("ExServiceDeviceGroup {0} get DEV_REQUEST_RECEIVED notice.\r\n", this.ID));
                            }
                            online = true;
                        }

                        else if (serviceData.status == 0)
                        {
                            if (InitialParametersClass.IsShowExtraEnabled)
                            {
                                Logger.Notice(string.Format("ExServiceDeviceGroup {0} get DEVICE_OFF_LINE notice.\r\n", this.ID));
                            }
                            online = false;
                        }
                        // The Online event does not carry the state itself; handlers read
                        // IsOnline, which NotifyDevicesByServiceType sets before raising the
                        // event.
                        arg = new ExtendedServiceEventArgs(
                                    eExtendedServiceEventType.Online,
                                    (eCrestronExtendedService)serviceData.serviceType,
                                    0,
                                    null,
                                    false,
                                    0,
                                    CrestronStringEncoding.eEncodingUnknown);
                        break;

                    case 3:
                        arg = new ExtendedServiceEventArgs(
                                    eExtendedServiceEventType.String,
                                    (eCrestronExtendedService)serviceData.serviceType,
                                    serviceData.channel,
                                    serviceData.data,
                                    false,
                                    0,
                                    (CrestronStringEncoding)serviceData.dataEncoding);
                        break;
                    
                    default:
                        arg = new ExtendedServiceEventArgs(
                                    eExtendedServiceEventType.Online,
                                    eCrestronExtendedService.NoServiceRegistered,
                                    0,
                                    null,
                                    false,
                                    0,
                                    CrestronStringEncoding.eEncodingUnknown);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("ExServiceDeviceGroup {0} eventForDevice Exception: {1}\r\n", this.ID, e.ToString()));
                arg = new ExtendedServiceEventArgs(
                            eExtendedServiceEventType.Online,
                            eCrestronExtendedService.NoServiceRegistered,
                            0,
                            null,
                            false,
                            0,
                            CrestronStringEncoding.eEncodingUnknown);
            }
            return arg;
        }
    }
}
