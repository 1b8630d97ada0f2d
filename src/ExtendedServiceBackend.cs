/*
 * Bridges the program's extended-service devices and the CIP process through a pair of named
 * message queues, one inbound and one outbound. Registering the first device through AddDeviceByID
 * creates the device-group dictionary and calls Start, which opens both queues, announces
 * capability with SendStatus and subscribes to inbound queue notifications. Each notification
 * drains the inbound queue in msgHandler, which decodes request, data and status messages from one
 * shared buffer and routes them to the ExtendedServiceDevGroup keyed by the message's CIP ID.
 * Granted requests are tracked in an active list capped at 20 entries. Outbound data, responses
 * and status all pass through one send lock, and a program Stopping event runs Shutdown to close
 * the queues and groups.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// The ExtendedServiceBackend shall be used by 3-series C# libaries only.
    /// It provides a control interface to CIP processor at the backend.
    /// Use this module to send/receive incoming service data msgs, send/receive 
    /// incoming requests to start end stop the service. The use of this moudle
    /// should be static so that all finction calls into the class shall be static either.
    /// </summary>
    internal static partial class ExtendedServiceBackend
    {
        /// <summary>
        /// Application number that Initialize copies from the program's start parameters; Start
        /// builds both queue names from it and every log line carries it.
        /// </summary>
        private static uint m_appNumber = 0;
        /// <summary>
        /// This filed is for finally shut down of all the devices. The registered devices
        /// wont be closed unless it's disposed by the registered module itself.
        /// </summary>
        internal	static Dictionary<uint, ExtendedServiceDevGroup> ExServiceDevices = null;//all Ex-Service Devices in the registered Lib
        /// <summary>
        /// Guards ExServiceDevices; AddDeviceByID, FindDeviceGroupByID and Shutdown all enter it
        /// before reading or changing the dictionary.
        /// </summary>
        internal	static CCriticalSection		devGroupSyncCCriticalSection = new CCriticalSection();
        /// <summary>
        /// Inbound queue from CIP; Start creates and purges it, and its DataOnQueueChanged event is
        /// what drives msgHandler.
        /// </summary>
        private		static CresMsgQ m_pFromCIPMsgQ;
        /// <summary>
        /// Outbound queue to CIP; SendData, SendResponse and SendStatus return false while it is
        /// null, which holds until Start creates it.
        /// </summary>
        private		static CresMsgQ m_pToCIPMsgQ;
        /// <summary>
        /// Single receive buffer reused for every inbound message; the ConvertPointerTo methods
        /// reinterpret whatever it last received, so they only give meaningful results right after
        /// a successful receive.
        /// </summary>
        private		static CresMsgQMessage m_IncomingMsg;
        /// <summary>
        /// Set true by Start once both queues exist and false by Initialize and Shutdown;
        /// msgHandler's loop and the queue event handler stop processing as soon as it reads false.
        /// </summary>
        private		static bool m_bServiceBackendUp;
        /// <summary>
        /// Grants recorded by msgHandler, unique per pair of IP ID and service type and capped at
        /// 20 entries; Shutdown sets it to null, after which the list helpers return false.
        /// </summary>
        private		static List<EX_SERVICE_REQUEST> ActiveRequestsFromDevices = new List<EX_SERVICE_REQUEST>();
        private		static CCriticalSection ActiveRequestListCCriticalSection = new CCriticalSection();
        /// <summary>
        /// Serializes writes to the outbound queue; it stays null until Start creates it, and each
        /// send method returns false while it is null.
        /// </summary>
        private		static CCriticalSection sendCCriticalSection;

        /// <summary>
        /// Read-only view of the application number; it reads 0 until Initialize has run.
        /// </summary>
        internal static uint ApplicationId
        {
            get
            {
                return m_appNumber;
            }
        }

        internal static void Initialize()
        {
            // Initialize has to run before the first AddDeviceByID, since Start reads this number
            // to build the queue names and would otherwise build them with 0.
            m_appNumber = InitialParametersClass.ApplicationNumber;
            // The backend counts as down until Start has created both queues.
            m_bServiceBackendUp = false;
        }
        /// <summary>
        /// Stops and closes down all the ExtendedServiceBackend infrastructure. This function is called when
        /// the User program is stopping. The incoming request nor the incoming data stream
        /// will be archieved or passed to the upper layers after this function is called.
        /// </summary>
        private static void Shutdown()
        {
            // Calls made before Start or repeated after a Shutdown return here, so the teardown
            // runs once per successful Start.
            if (!m_bServiceBackendUp)
                return;
            m_bServiceBackendUp = false;
            if (m_pFromCIPMsgQ != null)
            {
                // Unsubscribing before Close keeps further queue notifications from reaching
                // msgHandler once the queue is closed.
                m_pFromCIPMsgQ.DataOnQueueChanged -= FromCIPMsgQ_DataOnQueueChanged;
                m_pFromCIPMsgQ.Close();
            }
            if(m_pToCIPMsgQ != null)
                m_pToCIPMsgQ.Close();
            //close all the device group
            try
            {
                // The send lock is entered before the device lock, so no send can run while the
                // groups are being taken offline and shut down.
                if (sendCCriticalSection != null)
                {
                    sendCCriticalSection.Enter();
                }
                if (devGroupSyncCCriticalSection != null)
                {
                    devGroupSyncCCriticalSection.Enter();
                }
                if (ExServiceDevices != null)
                {
                    foreach (var deviceGroup in ExServiceDevices)
                    {
                        try
                        {
                            // Each group is taken offline and shut down on its own; an exception
                            // from one group is logged with its key in hex, e.g. key 26 logs as
                            // 1A, and the loop moves on to the remaining groups.
                            deviceGroup.Value.SetDevicesOffline();
                            deviceGroup.Value.Shutdown();
                        }
                        catch
                        {
                            Logger.Error(String.Format(" Error shutting down ExtendedServiceDevGroup Id {0:X} ", deviceGroup.Key));
                        }
                    }
                    // With the dictionary null, msgHandler drops incoming messages and the next
                    // AddDeviceByID builds a new dictionary and calls Start again.
                    ExServiceDevices.Clear();
                    ExServiceDevices = null;
                }
            }
            finally
            {
                // Locks are left in the reverse order they were entered, and the finally block
                // releases them even if clearing the dictionary throws.
                if (devGroupSyncCCriticalSection != null)
                    devGroupSyncCCriticalSection.Leave();
                if (sendCCriticalSection != null)
                    sendCCriticalSection.Leave();
            }
            try
            {
                if (ActiveRequestListCCriticalSection != null)
                {
                    ActiveRequestListCCriticalSection.Enter();
                }
                // Clearing and nulling the active list under its own lock makes later Save, Remove
                // and Find calls return false at their null check.
                if (ActiveRequestsFromDevices != null)
                {
                    ActiveRequestsFromDevices.Clear();
                    ActiveRequestsFromDevices = null;
                }
            }
            finally
            {
                if (ActiveRequestListCCriticalSection != null)
                    ActiveRequestListCCriticalSection.Leave();
            }
        }
 

        static void CrestronEnvironment_ProgramStatusEventHandler(eProgramStatusEventType programEventType)
        {
            // Only the Stopping event is acted on; any exception from Shutdown is logged here
            // rather than escaping the handler.
            if (programEventType == eProgramStatusEventType.Stopping)
            {
                try
                {
                    Shutdown();
                }
                catch (Exception e)
                {
                    Logger.Exception("Program Stopping Handler:", e);
                }
            }
        }

        /// <summary>
        /// Copy the byte array data to EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT structure.
        /// </summary>
        /// <returns></returns>
        private static unsafe EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT ConvertPointerToCIPDataMsg()
        {
            EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT serMsg;
            fixed (byte* ptr = &m_IncomingMsg.MessageBytes[0])
            {
                // Dereferencing the cast pointer copies struct-sized bytes from the start of the
                // shared buffer into the local value, so later receives into the buffer do not
                // change the returned struct; indexing element 0 throws if the byte array is
                // empty.
                serMsg = *(EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT*)ptr;
            }
            return serMsg;
        }
        //convert Pointer To request msg
        private static unsafe EX_SERVICE_INTERFACE_SERVICE_REQUEST_MESSAGE_STRUCT ConvertPointerToCIPRequestMsg()
        {
            EX_SERVICE_INTERFACE_SERVICE_REQUEST_MESSAGE_STRUCT serMsg;
            fixed (byte* ptr = &m_IncomingMsg.MessageBytes[0])
            {
                // Same reinterpretation as ConvertPointerToCIPDataMsg, read as a request message
                // whose bit field RequestValid checks.
                serMsg = *(EX_SERVICE_INTERFACE_SERVICE_REQUEST_MESSAGE_STRUCT*)ptr;
            }
            return serMsg;
        }
        /// <summary>
        /// Reads the shared buffer as a status message; msgHandler forwards its status value to the
        /// group, and a status of 0 removes the matching active-list entry.
        /// </summary>
        private static unsafe EX_SERVICE_INTERFACE_SERVICE_STATUS_MESSAGE_STRUCT ConvertPointerToCIPStatusMsg()
        {
            EX_SERVICE_INTERFACE_SERVICE_STATUS_MESSAGE_STRUCT serMsg;
            fixed (byte* ptr = &m_IncomingMsg.MessageBytes[0])
            {
                serMsg = *(EX_SERVICE_INTERFACE_SERVICE_STATUS_MESSAGE_STRUCT*)ptr;
            }
            return serMsg;
        }

        /// <summary>
        /// Opens the queue pair and starts listening; AddDeviceByID calls it only when the first
        /// device creates the dictionary, passing that device's IP ID. Any exception is logged and
        /// swallowed, leaving the backend flag false if it happened before both queues were
        /// created.
        /// </summary>
        internal static void Start(uint ipID)
        {
            // Subscribing here routes the program's Stopping event to Shutdown.
            CrestronEnvironment.ProgramStatusEventHandler += new ProgramStatusEventHandler(CrestronEnvironment_ProgramStatusEventHandler);
            try
            {
                // The receive buffer is created on the first Start and kept across later restarts.
                if (m_IncomingMsg == null)
                    m_IncomingMsg = new CresMsgQMessage(); 
                // A fresh send lock is created on each Start; before this point every send method
                // returns false at its null check.
                sendCCriticalSection = new CCriticalSection();
                //create the CIP to app's msg queue
                string toAppQName = string.Format("CIP_TO_APP_{0}_QUEUE", m_appNumber);
                // The inbound name is built from the application number, e.g. number 1 gives
                // CIP_TO_APP_1_QUEUE; on Windows CE the constructor gets one extra trailing
                // argument.
                if (InitialParametersClass.IsPlatformWindowsCe())
                {
                    m_pFromCIPMsgQ = new CresMsgQP2P(true, toAppQName, System.Diagnostics.Process.GetCurrentProcess(), 0x1064, InitialParametersClass.ExServiceCipToAppMsgQSize, 130);
                }
                else
                {
                    m_pFromCIPMsgQ = new CresMsgQP2P(true, toAppQName, System.Diagnostics.Process.GetCurrentProcess(), 0x1064, InitialParametersClass.ExServiceCipToAppMsgQSize);
                }
                if (InitialParametersClass.IsShowExtraEnabled)
                    Logger.Notice("ExtendedServiceBackend: Rx Queue Name = " + toAppQName + "\r\n");
                // Purging before subscribing discards anything already on the inbound queue, so
                // msgHandler only sees messages that arrive after this start.
                m_pFromCIPMsgQ.Purge();
                //create the app to CIP msg queue
                string toCipQName = string.Format("APP_{0}_TO_CIP_QUEUE", m_appNumber);
                // The outbound name mirrors the inbound one, e.g. APP_1_TO_CIP_QUEUE, and passes
                // false as the first argument where the inbound queue passes true.
                m_pToCIPMsgQ = new CresMsgQP2P(false, toCipQName, System.Diagnostics.Process.GetCurrentProcess(), 0x1064, InitialParametersClass.ExServiceAppToCipMsgQSize);
                if (InitialParametersClass.IsShowExtraEnabled)
                    Logger.Notice("ExtendedServiceBackend: Tx Queue Name = " + toCipQName + "\r\n");
                // The flag is raised before the event subscription so the first notification is
                // processed by msgHandler instead of being dropped by
                // FromCIPMsgQ_DataOnQueueChanged.
                m_bServiceBackendUp = true;
                m_pFromCIPMsgQ.DataOnQueueChanged += FromCIPMsgQ_DataOnQueueChanged;
                // Announces EX_SERVICE_CAPABLE for the registering IP ID with 0x0FFFFFFF as the
                // service type; SendStatus applies no ServiceSupported check, so this value is
                // sent as given.
                SendStatus(ipID, 0x0FFFFFFF, EX_SERVICE_INTERFACE_STATUS_TYPES.EX_SERVICE_CAPABLE);
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("ExtendedServiceBackend {0}: Got Exception starting: {1}\r\n", m_appNumber, e.ToString()));
            }
            return ;
        }
        /// <summary>
        /// Drains the inbound queue until a receive is not successful or the backend flag drops,
        /// decoding each message by its type word and routing it to the device group for its CIP
        /// ID. Any exception ends this drain after logging, and the remaining messages are not read
        /// in this call.
        /// </summary>
        private static void msgHandler()
        {
            // Both queues must exist; this covers a notification arriving after Start failed
            // partway.
            if (m_pFromCIPMsgQ == null || m_pToCIPMsgQ == null)
            {
                Logger.Error(String.Format("ExtendedServiceBackend MsgHandler {0}: Message Queues not created.\r\n", m_appNumber));
                return;
            }
            try
            {
                int returnCode;
                CresMsgQReadWriteResult result = m_pFromCIPMsgQ.ReceiveForNonReentrantCaller(m_IncomingMsg, out returnCode);
                while (result == CresMsgQReadWriteResult.cmqTransferSuccessful && m_bServiceBackendUp)
                {
                    // The message type is the 32-bit value at byte offset 4 of the received bytes,
                    // decoded by BitConverter in the machine's byte order.
                    EX_SERVICE_INTERFACE_MESSAGE_TYPES msgType = (EX_SERVICE_INTERFACE_MESSAGE_TYPES)BitConverter.ToUInt32(m_IncomingMsg.MessageBytes, 4);
                    // With no device dictionary the message is read past and dropped, and the loop
                    // fetches the next one.
                    if (ExServiceDevices == null)
                    {
                        Logger.Notice(String.Format("ExtendedServiceBackend MsgHandler {0}: No device data base is created yet.\r\n", m_appNumber));
                        result = m_pFromCIPMsgQ.ReceiveForNonReentrantCaller(m_IncomingMsg, out returnCode);
                        continue;
                    }
                    //first send the EX_SERVICE_DATA_MSG to registered devices
                    switch (msgType)
                    {
                        case EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_REQUEST_MESSAGE:
                            EX_SERVICE_INTERFACE_SERVICE_REQUEST_MESSAGE_STRUCT requestMsg = ConvertPointerToCIPRequestMsg();
                            if (InitialParametersClass.IsShowExtraEnabled)
                                Logger.Notice(String.Format("ExtendedServiceBackend MsgHandler {0}: Received request: {1} from ID {2} for service : {3}\r\n",
                                    m_appNumber, requestMsg.requestBitField, requestMsg.cipId, requestMsg.serviceType));
                            // A request is acted on only for service type 0 with bit 0 of its
                            // request bit field set; any other request gets no response and no
                            // log.
                            if (ServiceSupported(requestMsg.serviceType) && RequestValid(requestMsg))
                            {
                                EX_SERVICE_REQUEST requestGranted = new EX_SERVICE_REQUEST();
                                requestGranted.serviceType = requestMsg.serviceType;
                                requestGranted.ipId = requestMsg.cipId;
                                // The group is looked up by the CIP ID in the message, so a
                                // request for an unregistered ID is only logged when extra logging
                                // is on.
                                ExtendedServiceDevGroup devGroup = FindDeviceGroupByID(requestMsg.cipId);
                                if (devGroup != null)
                                {
                                    //we will give a special EX_SERVICE_DATA_MSG to downstream layer instead of the raw request.
                                    if (devGroup.Find1stDeviceByServiceType((eCrestronExtendedService)requestMsg.serviceType) != null)
                                    {
                                        // Only when some device in the group serves the requested
                                        // type does the backend answer CIP, forward a notice to
                                        // the group and record the grant, in that order; for ID
                                        // 0x1A the response field is 0x1A000006.
                                        uint responseField = ServiceResponseField(requestMsg.cipId, requestMsg.serviceType);
                                        SendResponse(requestMsg.cipId, requestMsg.serviceType, responseField);
                                        EX_SERVICE_DATA_MSG requestMsgToDevice = new EX_SERVICE_DATA_MSG();
                                        // The notice forwarded to the group in place of the raw
                                        // request carries message type 4 and status 2 with an
                                        // empty payload on channel 0.
                                        requestMsgToDevice.messageType = 4;
                                        requestMsgToDevice.serviceType = requestMsg.serviceType;
                                        requestMsgToDevice.channel = 0;
                                        requestMsgToDevice.data = "";
                                        requestMsgToDevice.status = 2;
                                        devGroup.PostIncomingDataMsg(requestMsgToDevice);
                                        // Recording the grant lets
                                        // FindServiceFromActiveServiceList report it; a repeated
                                        // grant or a full list leaves the list unchanged and the
                                        // return value is not checked.
                                        SaveToActiveServiceList(requestGranted);
                                        if (InitialParametersClass.IsShowExtraEnabled)
                                            Logger.Notice(String.Format("ExtendedServiceBackend MsgHandler {0}: Notify module about the received request: {1} from ID {2} for service : {3}\r\n",
                                                m_appNumber, requestMsg.requestBitField, requestMsg.cipId, requestMsg.serviceType));
                                    }
                                    else
                                    {
                                        if (InitialParametersClass.IsShowExtraEnabled)
                                            Logger.Notice(String.Format("ExtendedServiceBackend MsgHandler {0}: No module with ID {1} is connected yet to the service : {2}\r\n",
                                                m_appNumber, requestMsg.cipId, requestMsg.serviceType.ToString()));
                                    }

                                }
                                else
                                {
                                    if (InitialParametersClass.IsShowExtraEnabled)
                                        Logger.Notice(String.Format("ExtendedServiceBackend MsgHandler {0}: No module with ID {1} is registered yet." + 
                                            "This is invalid service request.\r\n", 
                                                m_appNumber, requestMsg.cipId));
                                }
                            }
                            break;
                        case EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_DATA_MESSAGE:
                            // Data messages of a supported type go to the group, which assembles
                            // the payload extracted by GetDataArrayFromDataMsg; unsupported types
                            // and unregistered IDs are only logged with extra logging on.
                            EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT serviceMsg = ConvertPointerToCIPDataMsg();
                            if (ServiceSupported(serviceMsg.serviceType))
                            {
                                ExtendedServiceDevGroup devGroup = FindDeviceGroupByID(serviceMsg.cipId);
                                if (devGroup != null)
                                {
                                    devGroup.AssembleFullDataMsgAndPostIt(serviceMsg.serviceType, GetDataArrayFromDataMsg(serviceMsg));
                                }
                                else
                                {
                                    if (InitialParametersClass.IsShowExtraEnabled)
                                        Logger.Notice(String.Format("ExtendedServiceBackend MsgHandler {0}: No user is registered for the extended-service data from device: {1}\r\n", 
                                            m_appNumber, serviceMsg.cipId));
                                }
                            }
                            else
                            {
                                if (InitialParametersClass.IsShowExtraEnabled)
                                    Logger.Notice(String.Format("ExtendedServiceBackend MsgHandler {0}: extended-service data type is unsupported: {1}\r\n", 
                                        m_appNumber, serviceMsg.serviceType.ToString()));
                            }
                            break;
                        case EX_SERVICE_INTERFACE_MESSAGE_TYPES.SERVICE_STATUS_MESSAGE:
                            // Status messages are forwarded to the group with their own status
                            // value and the same message type 4 as request notices, on channel 0
                            // with an empty payload.
                            EX_SERVICE_INTERFACE_SERVICE_STATUS_MESSAGE_STRUCT statusMsg = ConvertPointerToCIPStatusMsg();
                            if (ServiceSupported(statusMsg.serviceType))
                            {
                                ExtendedServiceDevGroup devGroup = FindDeviceGroupByID(statusMsg.cipId);
                                if (devGroup != null)
                                {
                                    EX_SERVICE_DATA_MSG statusMsgToDevice = new EX_SERVICE_DATA_MSG();
                                    statusMsgToDevice.messageType = 4;
                                    statusMsgToDevice.serviceType = statusMsg.serviceType;
                                    statusMsgToDevice.status = statusMsg.status;
                                    statusMsgToDevice.data = "";
                                    statusMsgToDevice.channel = 0;
                                    devGroup.PostIncomingDataMsg(statusMsgToDevice);
                                }
                                // A status of 0 drops the matching active entry even when no group
                                // is registered for the ID, since this check sits outside the
                                // group lookup.
                                if (statusMsg.status == 0)
                                {
                                    RemoveFromActiveServiceList(statusMsg.cipId, statusMsg.serviceType);
                                }
                            }
                            break;
                        default:
                            // Unknown types are logged unconditionally, unlike the other paths,
                            // which log only with extra logging enabled.
                            Logger.Notice(String.Format("ExtendedServiceBackend MsgHandler {0}: Unknown message received: {1}\r\n", m_appNumber, msgType.ToString()));
                            break;
                    }
                    // Reading the next message at the end of each pass keeps the loop going until
                    // the queue reports anything other than a successful transfer.
                    result = m_pFromCIPMsgQ.ReceiveForNonReentrantCaller(m_IncomingMsg, out returnCode);
                }
                return;
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("ExtendedServiceBackend MsgHandler {0}: Got Exception processing msg: {1}\r\n", m_appNumber, e.ToString()));
                return;
            }
        }

        /// <summary>
        /// Here the request will be saved in the active list as one module on the device might request multiple
        /// times based on multiple services
        /// </summary>
        /// <param name="requestGranted"></param>
        /// <returns></returns>
        internal static bool SaveToActiveServiceList(EX_SERVICE_REQUEST requestGranted)
        {
            bool result = false;
            // Returns false once Shutdown has torn the list down.
            if (ActiveRequestListCCriticalSection == null
                || ActiveRequestsFromDevices == null)
            {
                return result;
            }
            try
            {
                ActiveRequestListCCriticalSection.Enter();
                // At 20 stored entries every new grant is refused with false, even for a pair not
                // yet in the list.
                if (ActiveRequestsFromDevices.Count >= 20) //too many requests actived at a single device time
                    return result;
                bool willAdd = true;
                // Entries are unique per IP ID and service type, e.g. a second grant for ID 3 and
                // service 0 while one is stored returns false and keeps the first entry.
                foreach (var request in ActiveRequestsFromDevices)
                {
                    if (request.ipId == requestGranted.ipId && request.serviceType == requestGranted.serviceType)
                    {
                        willAdd = false;
                        break;
                    }
                }
                if (willAdd)
                {
                    ActiveRequestsFromDevices.Add(requestGranted);
                    result = true;
                    if (InitialParametersClass.IsShowExtraEnabled)
                        Logger.Notice(String.Format("ExtendedServiceBackend {0}: Save request from ID {1} ToActiveServiceList.\r\n",
                            m_appNumber, requestGranted.ipId));
                }
                return result;
            }
            finally
            {
                ActiveRequestListCCriticalSection.Leave();
            }

        }
        /// <summary>
        /// When an end service request is received, Remove it from the active list
        /// </summary>
        /// <param name="ipID"></param>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        private static bool RemoveFromActiveServiceList(uint ipID, uint serviceType)
        {
            bool result = false;
            if (ActiveRequestListCCriticalSection == null
                || ActiveRequestsFromDevices == null)
            {
                return result;
            }
            try
            {
                ActiveRequestListCCriticalSection.Enter();
                // Only the first match is removed; the break right after Remove ends the
                // enumeration before the changed list is stepped again.
                foreach (var request in ActiveRequestsFromDevices)
                {
                    if (request.ipId == ipID && request.serviceType == serviceType)
                    {
                        ActiveRequestsFromDevices.Remove(request);
                        result = true;
                        if (InitialParametersClass.IsShowExtraEnabled)
                            Logger.Notice(String.Format("ExtendedServiceBackend {0}: Remove request from ID {1} from ActiveServiceList.\r\n",
                                m_appNumber, request.ipId));
                        break;
                    }
                }
                return result;
            }
            finally
            {
                ActiveRequestListCCriticalSection.Leave();
            }

        }

        /// <summary>
        /// Reports whether a grant for this IP ID and service type is stored, scanning the list
        /// under its lock; returns false after Shutdown has nulled the list.
        /// </summary>
        internal static bool FindServiceFromActiveServiceList(uint ipID, uint serviceType)
        {
            bool result = false;
            if (ActiveRequestListCCriticalSection == null
                || ActiveRequestsFromDevices == null)
            {
                return result;
            }
            try
            {
                ActiveRequestListCCriticalSection.Enter();
                foreach (var request in ActiveRequestsFromDevices)
                {
                    if (request.ipId == ipID && request.serviceType == serviceType)
                    {
                        result = true;
                        if (InitialParametersClass.IsShowExtraEnabled)
                            Logger.Notice(String.Format("ExtendedServiceBackend {0}: Find request from ID {1} in ActiveServiceList.\r\n",
                                m_appNumber, request.ipId));
                        break;
                    }
                }
                return result;
            }
            finally
            {
                ActiveRequestListCCriticalSection.Leave();
            }

        }

        /// <summary>
        /// This is to register callback to all the incoming messages and requests 
        /// for the device group's IP ID.
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="ipID"></param>
        internal static bool AddDeviceByID(ExtendedServiceDevice dev, uint ipID)
        {
            // The result starts true, so the call reports success without registering anything
            // when the device lock is null.
            bool result = true;
            if (devGroupSyncCCriticalSection == null)
            {
                return result;
            }
            try
            {
                devGroupSyncCCriticalSection.Enter();
                // The first registration of all builds the dictionary and its group, then calls
                // Start while still holding the device lock; later registrations only add a group
                // or add a device to an existing group.
                if (ExServiceDevices == null)
                {
                    ExServiceDevices = new Dictionary<uint, ExtendedServiceDevGroup>();
                    //one device group with the first device in group will be created and added here
                    ExtendedServiceDevGroup devGroup = new ExtendedServiceDevGroup(ipID);
                    ExServiceDevices.Add(ipID, devGroup);
                    devGroup.AddExServiceDevice(dev);
                    // Start runs with this IP ID, so the capability status is announced for the
                    // first registered ID only.
                    Start(ipID);
                }
                else if (!ExServiceDevices.ContainsKey(ipID))
                {
                    //add another device group and add first one device
                    ExtendedServiceDevGroup devGroup = new ExtendedServiceDevGroup(ipID);
                    ExServiceDevices.Add(ipID, devGroup);
                    devGroup.AddExServiceDevice(dev);
                }
                else
                {
                    //add device to current group
                    ExServiceDevices[ipID].AddExServiceDevice(dev);
                }
            }
            catch (Exception e)
            {
                // Any exception, such as one from the group's AddExServiceDevice, turns the result
                // false; the lock is still released in finally.
                result = false;
                Logger.Error(String.Format("ExtendedServiceBackend {0} AddDeviceByID {1}: Got Exception processing msg: {2}\r\n",
                    m_appNumber, ipID, e.ToString()));
            }
            finally
            {
                if (devGroupSyncCCriticalSection != null)                
                    devGroupSyncCCriticalSection.Leave();
            }
            return result;
        }

        /// <summary>
        /// This to provide access to the corresponding device group.
        /// </summary>
        /// <param name="ipID"></param>
        /// <returns></returns>
        internal static ExtendedServiceDevGroup FindDeviceGroupByID(uint ipID)
        {
            ExtendedServiceDevGroup devGroup = null;
            if (devGroupSyncCCriticalSection == null)
            {
                return devGroup;
            }
            try
            {
                devGroupSyncCCriticalSection.Enter();
                // When the dictionary is null the lookup is skipped and devGroup stays null; a
                // missing key also yields null through TryGetValue.
                if (ExServiceDevices != null && !ExServiceDevices.TryGetValue(ipID, out devGroup))
                {
                    return null;
                }
            }
            finally
            {
                devGroupSyncCCriticalSection.Leave();
            }
            return devGroup;
        }

        /// <summary>
        /// Gets triggered when there is new incoming msg from CIP.
        /// The incoming msgs will be handled and passed to the
        /// corresponding device group.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void FromCIPMsgQ_DataOnQueueChanged(object sender, EventArgs e)
        {
            try
            {
                // Notifications that arrive while the backend is down are logged and no message is
                // read from the queue.
                if (m_bServiceBackendUp)
                {
                    msgHandler();
                }
                else
                {
                    Logger.Notice(" FromCIPMsgQ_DataOnQueueChanged: Dropping messages as Ex Service Backend is not running.\r\n");
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged here so none escape back to the queue that raised the
                // event.
                Logger.Exception("FromCIPMsgQ_DataOnQueueChanged :", ex);
            }
            return;
        }
        /// <summary>
        /// Only service type 0 is recognised; every other value returns false.
        /// </summary>
        internal static bool ServiceSupported(uint serviceType)
        {
            bool supported = false;
            if (serviceType == 0)
                supported = true;
            return supported;
        }
        /// <summary>
        /// Valid only for service type 0 with bit 0 set in the request bit field, e.g. 0x3 is valid
        /// and 0x2 is not; any other service type is invalid.
        /// </summary>
        internal static bool RequestValid(EX_SERVICE_INTERFACE_SERVICE_REQUEST_MESSAGE_STRUCT request)
        {
            bool valid = false;
            if (request.serviceType == 0)
                valid = ((request.requestBitField & 1u) > 0 ? true : false);
            return valid;
        }
        /// <summary>
        /// For service 0, puts the low byte of the IP ID in the top byte and sets the bits with
        /// values 4 and 2, e.g. ID 0x1A gives 0x1A000006 and ID 0x1FF keeps only 0xFF, giving
        /// 0xFF000006; other service types give 0.
        /// </summary>
        internal static uint ServiceResponseField(uint ipId, uint serviceType)
        {
            uint response = 0;
            if (serviceType == 0)
                response = (ipId & 0xFF) << 24 | 4u
                    | 2u;
            return response;
        }

        /// <summary>
        /// Send data to the provided IPID.
        /// </summary>
        /// <param name="ipID"></param>
        /// <param name="msgType"></param>
        /// <param name="serviceType"></param>
        /// <param name="channel"></param>
        /// <param name="dataToSend"></param>
        /// <param name="encoding">string encoding of the data</param>
        /// <returns></returns>
        internal static bool SendData(uint ipID, uint msgType, uint serviceType, uint channel, byte[] dataToSend, CrestronStringEncoding encoding)
        {
            bool result = false;
            // Sends only message type 3 for a supported service once Start has created the
            // outbound queue and send lock; dataToSend must not be null, because its Length is
            // read next.
            if (m_pToCIPMsgQ == null
                || !ServiceSupported(serviceType)
                || msgType != 3
                || sendCCriticalSection == null)
                return result;
            try
            {
                sendCCriticalSection.Enter();
                // A payload of at most 1024 bytes goes as one packet flagged as both start and end
                // of field, mode value 3.
                if (dataToSend.Length <= 1024)
                {
                    result = BuildSend_34hPacketToCIP(ipID, serviceType, channel,
                        dataToSend, 0, dataToSend.Length, encoding,
                        (byte)(eOutboundTextModeBits.e_TextAppendStartOfField | eOutboundTextModeBits.e_TextAppendEndOfField));
                }
                else
                {
                    //just be sure that the step is fixed and not being readjusted to the data length
                    uint step = 1024;
                    /*
                     msgs to be sent is just the quotient plus the remainder
                     */
                    long msgCount = dataToSend.Length / step + (uint)(dataToSend.Length % step > 0 ? 1 : 0);
                    uint copyCount = 0;//the count of bytes to be copied at each time
                    /*
                     Just to keep the step as the same, the first message and the middle messages will
                     all be 1024 bytes. The last msg will have the reminder of the whole data.
                     */
                    long tempStepFinal = dataToSend.Length % step;
                    // When the length divides evenly the last chunk is a full 1024 bytes, e.g.
                    // 2048 bytes gives remainder 0 and two chunks of 1024, while 2500 bytes gives
                    // three chunks of 1024, 1024 and 452.
                    if (tempStepFinal == 0)
                        tempStepFinal = step;
                    copyCount = step;
                    byte FinalModeState;
                    result = true;
                    // The first chunk carries only the start flag, the last only the end flag and
                    // any middle chunk neither, e.g. 2500 bytes goes as start, none, end at
                    // offsets 0, 1024 and 2048.
                    for (int msgIdx = 0; msgIdx < msgCount; msgIdx++)
                    {
                        if (msgIdx == 0)
                        {
                            FinalModeState = (byte)eOutboundTextModeBits.e_TextAppendStartOfField;
                        }
                        else if (msgIdx == msgCount - 1)
                        {
                            copyCount = (uint)tempStepFinal;
                            FinalModeState = (byte)eOutboundTextModeBits.e_TextAppendEndOfField;
                        }
                        else
                        {
                            FinalModeState = (byte)eOutboundTextModeBits.e_TextAppendNone;
                        }

                        int offset = (int)(msgIdx * step);
                        // Results are ANDed, so one failed chunk makes the whole call return false
                        // while the remaining chunks are still sent.
                        result &= BuildSend_34hPacketToCIP(ipID, serviceType, channel,
                            dataToSend, offset, (int)copyCount, encoding, FinalModeState);
                    }
                }
            }
            finally
            {
                sendCCriticalSection.Leave();
            }
            return result;
        }
        /// <summary>
        /// Send the 32h packet to the proper device on the IP Id provided.
        /// </summary>
        /// <param name="ipID"></param>
        /// <param name="serviceType"></param>
        /// <param name="responseField"></param>
        /// <returns></returns>
        internal static unsafe bool SendResponse(uint ipID, uint serviceType, uint responseField)
        {
            bool result = false;
            // Answers a request with a type 2 message; like SendData it needs the outbound queue,
            // a supported service type and the send lock from Start.
            if (m_pToCIPMsgQ == null || !ServiceSupported(serviceType)
            || sendCCriticalSection == null)
                return result;
            try
            {
                sendCCriticalSection.Enter();
                EX_SERVICE_INTERFACE_SERVICE_RESPONSE_MESSAGE_STRUCT responseMsg = new EX_SERVICE_INTERFACE_SERVICE_RESPONSE_MESSAGE_STRUCT();
                responseMsg.cipId = ipID;
                responseMsg.messageType = 2;
                responseMsg.responseBitField = responseField;
                responseMsg.serviceType = serviceType;
                // The length field is the marshalled size of the whole struct, and exactly that
                // many bytes are copied from the struct's address into the array handed to the
                // queue.
                responseMsg.messageLength = (uint)Marshal.SizeOf(responseMsg);
                IntPtr msgPtr = new IntPtr(&responseMsg);
                byte[] tempBytes = new byte[responseMsg.messageLength];
                //Copy the header and data to the new array
                Marshal.Copy(msgPtr, tempBytes, 0, (int)responseMsg.messageLength);
                // The queue send gets 20 as its second argument; any result other than a
                // successful transfer is logged and returned as false, while exceptions propagate
                // after the lock is released.
                var sent = m_pToCIPMsgQ.Send(new CresMsgQMessage(tempBytes), 20);
                if (sent != CresMsgQReadWriteResult.cmqTransferSuccessful)
                {
                    Logger.Error(String.Format("ExtendedServiceBackend {0}: Unable to send response to CIP.\r\n", m_appNumber));
                    result = false;
                }
                else
                    result = true;
            }
            finally
            {
                sendCCriticalSection.Leave();
            }
            return result;
        }
        /// <summary>
        /// Send the status to IP Id device.
        /// </summary>
        /// <param name="ipID"></param>
        /// <returns></returns>
        internal static unsafe bool SendStatus(uint ipID, uint serviceType, EX_SERVICE_INTERFACE_STATUS_TYPES statusType)
        {
            bool result = false;
            // No service-type check here, so Start can send its status with any service type
            // value.
            if (m_pToCIPMsgQ == null
             || sendCCriticalSection == null)
                return result;
            try
            {
                sendCCriticalSection.Enter();
                EX_SERVICE_INTERFACE_SERVICE_STATUS_MESSAGE_STRUCT statusMsg = new EX_SERVICE_INTERFACE_SERVICE_STATUS_MESSAGE_STRUCT();
                statusMsg.cipId = ipID;
                // Status messages use type 4, the same value msgHandler sets on the notices it
                // forwards to groups.
                statusMsg.messageType = 4;
                statusMsg.serviceType = serviceType;
                statusMsg.status = (uint)statusType;
                statusMsg.messageLength = (uint)Marshal.SizeOf(statusMsg);
                IntPtr msgPtr = new IntPtr(&statusMsg);
                byte[] tempBytes = new byte[statusMsg.messageLength];
                //Copy the header and data to the new array
                Marshal.Copy(msgPtr, tempBytes, 0, (int)statusMsg.messageLength);
                // Send and failure handling match SendResponse, with the status type named in the
                // error log.
                var sent = m_pToCIPMsgQ.Send(new CresMsgQMessage(tempBytes), 20);
                if (sent != CresMsgQReadWriteResult.cmqTransferSuccessful)
                {
                    Logger.Error(String.Format("ExtendedServiceBackend {0}: Unable to send extended service status msg {1} to CIP.\r\n",
                                m_appNumber, statusType.ToString()));
                    result = false;
                }
                else
                    result = true;
            }
            finally
            {
                sendCCriticalSection.Leave();
            }
            return result;
        }

        /// <summary>
        /// Building of the data packets to cip
        /// Outbound 34h Service Data:
        ///        byte 0 is the IP ID of the device
        ///        bytes 1-2 hold the number of data bytes plus the text append mode parameter size
        ///        byte 3 is the 34h message type
        ///        bytes 4-5 hold the channel
        ///        byte 6 holds the string encoding flags and the text append mode flags
        ///        the data follows from byte 7 on, at most 1024 bytes per packet
        /// </summary>
        /// <param name="ipID"></param>
        /// <param name="serviceType"></param>
        /// <param name="channel"></param>
        /// <param name="dataToSend"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="encoding"></param>
        /// <param name="TextAppendModeFlags">
        /// 1 - start of field, 2 - end of field, 0 - continuation of the field
        /// </param>
        /// <returns></returns>
        private static unsafe bool BuildSend_34hPacketToCIP(uint ipID, uint serviceType, uint channel,
                                                            byte[] dataToSend, int offset, int count,
                                                            CrestronStringEncoding encoding, byte TextAppendModeFlags)
        {
            bool result = false;
            EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT dataMsg = new EX_SERVICE_INTERFACE_SERVICE_DATA_MESSAGE_STRUCT();
            // The data message wraps the 34h packet; its header fields are type 3, the service
            // type and the CIP ID, with the length filled in once the packet size is known.
            dataMsg.messageType = 3;
            dataMsg.serviceType = serviceType;
            dataMsg.cipId = ipID;
            if (InitialParametersClass.IsShowExtraDevEnabled)
            {
                Logger.Notice(String.Format("ExtendedServiceBackend {0}: Start BuildSend_34hPacketToCIP.\r\n", m_appNumber));
                Logger.Notice(String.Format("DATA: {0}", MiscUtils.StringToHex(dataToSend, 30u)));
            }
            // A count above 1024 is refused with a logged error and false, and nothing is sent.
            if (count <= 1024)
            {
                // The packet is 7 header bytes plus the payload, e.g. count 10 gives 17 bytes.
                byte[] dataToCIPArray = new byte[count + 7];
                // Only the low 8 bits of the IP ID fit in byte 0.
                dataToCIPArray[0] = (byte)ipID;
                //get length, data count in the array + data appending flags
                Int16 length = (short)(count + 4);
                dataToCIPArray[1] = Convert.ToByte((length >> 8) & 0xFF);
                dataToCIPArray[2] = Convert.ToByte(length & 0xFF);
                dataToCIPArray[3] = 0x34;
                // Only the low 16 bits of the channel are sent, high byte first.
                dataToCIPArray[4] = Convert.ToByte((channel >> 8) & 0xFF);
                dataToCIPArray[5] = Convert.ToByte(channel & 0xFF);
                //data encoding
                eStringEncodingFlags codingFlag = (encoding == CrestronStringEncoding.eEncodingUTF16)
                                                                        ? eStringEncodingFlags.eEncodingUTF16
                                                                        : eStringEncodingFlags.eEncodingASCII;
                // Encoding and mode bits share byte 6 without overlap: UTF-16 is 4 and every other
                // encoding maps to the ASCII value 0, so UTF-16 flagged as start and end of field
                // gives 7.
                dataToCIPArray[6] = (byte)((byte)codingFlag | TextAppendModeFlags);
                //encode the string
                Buffer.BlockCopy(dataToSend, offset, dataToCIPArray, 7, count);
                // The finished packet is copied into the struct's data buffer, and the message
                // length adds four uint header fields of 16 bytes, e.g. a 17-byte packet gives 33.
                Marshal.Copy(dataToCIPArray, 0, new IntPtr(dataMsg.data), dataToCIPArray.Length);
                dataMsg.messageLength = (uint)(sizeof(uint) * 4 + dataToCIPArray.Length);
                IntPtr msgPtr = new IntPtr(&dataMsg);
                byte[] tempBytes = new byte[dataMsg.messageLength];
                //Copy the header and data to the new array
                Marshal.Copy(msgPtr, tempBytes, 0, (int)dataMsg.messageLength);
                if (InitialParametersClass.IsShowExtraDevEnabled)
                    Logger.Notice(String.Format("dataToCIPArray: {0}", MiscUtils.StringToHex(tempBytes, 30u)));
                // Send result handling matches SendResponse.
                var sent = m_pToCIPMsgQ.Send(new CresMsgQMessage(tempBytes), 20);
                if (sent != CresMsgQReadWriteResult.cmqTransferSuccessful)
                {
                    Logger.Error(String.Format("ExtendedServiceBackend {0}: Unable to send ex service data to CIP.\r\n", m_appNumber));
                    result = false;
                }
                else
                    result = true;
            }
            else
            {
                Logger.Error(String.Format("ExtendedServiceBackend {0}: Invalid length {1} and unable to send ex service data to CIP.\r\n",
                             m_appNumber, count));
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Text append flags for byte 6 of a 34h packet; start and end are ORed into 3 for a packet
        /// that holds a whole field.
        /// </summary>
        private enum eOutboundTextModeBits
        {
            e_TextAppendNone = 0,
            e_TextAppendStartOfField = 1,
            e_TextAppendEndOfField = 2,
        }

        /// <summary>
        /// Numbered outbound text modes, 0 to 5; BuildSend_34hPacketToCIP takes its mode bits from
        /// eOutboundTextModeBits rather than from these values.
        /// </summary>
        private enum eOutboundTextModes
        {
            e_FirstString = 0,
            e_ContinueOnCurrentLine = 1,
            e_ContinueOnNextLine = 2,
            e_LastStringOnCurrentLine = 3,
            e_LastStringOnNextLine = 4,
            e_SingleString = 5,
        }

        /// <summary>
        /// Encoding flags for byte 6; the values 4 and 8 sit above the mode values 1 and 2, and
        /// BuildSend_34hPacketToCIP chooses only between ASCII and UTF-16.
        /// </summary>
        private enum eStringEncodingFlags
        {
            eEncodingASCII = 0,
            eEncodingUTF16 = 4,
            eEncodingUTF8 = 8,
        }
    }
}
