using System;
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharp;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp
{
    public static class EthernetAutodiscovery
    {
        /// <summary>
        /// Autodiscovery error codes
        /// </summary>
        public enum eAutoDiscoveryErrors
        {
            AutoDiscoveryNotSupported = 0,
            AutoDiscoveryOperationSuccess = 1,
            AutoDiscoveryOperationTimeOut = 2,
            AutoDiscoveryUnknownError = 3,
            AutoDiscoveryInvalidParameter = 4,
        };

        /// <summary>
        /// Class that defines the discovered elements
        /// </summary>
        public class AutoDiscoveredDeviceElement
        {
            private StringBuilder m_IPAddressOfDevice;
            private StringBuilder m_HostNameOfDevice;
            private StringBuilder m_DeviceIDString;
            private EthernetAdapterType m_eEthernetAdapterType;
            private ushort m_IPIdOfDevice;

            /// <summary>
            /// Gets the device IP Address
            /// </summary>
            public string IPAddress { get { return m_IPAddressOfDevice.ToString(); } }

            /// <summary>
            /// Gets the device IP ID address
            /// </summary>
            public ushort IPId { get { return m_IPIdOfDevice; } }

            /// <summary>
            /// Gets the device host name
            /// </summary>
            public string HostName { get { return m_HostNameOfDevice.ToString(); } }

            /// <summary>
            /// Gets the device type id string
            /// </summary>
            public string DeviceIdString { get { return m_DeviceIDString.ToString(); } }

            public EthernetAdapterType AdapterType { get { return m_eEthernetAdapterType; } }

            /// <summary>
            /// Initializes the default values
            /// </summary>
            internal AutoDiscoveredDeviceElement()
            {
                m_IPIdOfDevice = 0;
                m_eEthernetAdapterType = EthernetAdapterType.EthernetLANAdapter;
            }

            /// <summary>
            /// Initializes AutoDiscoveredDeviceElement with the specified values
            /// </summary>
            /// <param name="IPAddress">IP Address of the device</param>
            /// <param name="IPId">IPID in hex format</param>
            /// <param name="HostName">Device host name</param>
            /// <param name="DeviceIdString">Device type ID</param>
            internal AutoDiscoveredDeviceElement(string IPAddress, ushort IPId, string HostName, string DeviceIdString)
            {
                m_IPAddressOfDevice = new StringBuilder(IPAddress);
                m_IPIdOfDevice = IPId;
                m_HostNameOfDevice = new StringBuilder(HostName);
                m_DeviceIDString = new StringBuilder(DeviceIdString);
                m_eEthernetAdapterType = EthernetAdapterType.EthernetLANAdapter;
            }
            
            internal AutoDiscoveredDeviceElement(string IPAddress, ushort IPId, string HostName, string DeviceIdString, EthernetAdapterType eEthernetAdapterType)
            {
                m_IPAddressOfDevice = new StringBuilder(IPAddress);
                m_IPIdOfDevice = IPId;
                m_HostNameOfDevice = new StringBuilder(HostName);
                m_DeviceIDString = new StringBuilder(DeviceIdString);
                m_eEthernetAdapterType = eEthernetAdapterType;
            } 
        }

        /// <summary>
        /// List of the discovered elements
        /// </summary>
        public static List<AutoDiscoveredDeviceElement> DiscoveredElementsList
        {
            get
            {
                m_ADOperationCriticalSection.Enter();
                try
                {
                    return new List<AutoDiscoveredDeviceElement>(m_AutoDiscoveredElementList);
                }
                finally
                {
                    m_ADOperationCriticalSection.Leave();
                }
            }
        }

        private static List<AutoDiscoveredDeviceElement> m_AutoDiscoveredElementList = new List<AutoDiscoveredDeviceElement>();

        private static CCriticalSection m_ADOperationCriticalSection = new CCriticalSection();

        private static IntPtr m_hSyncADEventDone = NativeInterop.CoreDLL.CreateEvent(IntPtr.Zero, true, false, "_CIP_INFORMING_AD_EVENT_DONE");

        /// <summary>
        /// Executes an AD (Autodiscovery) query and populates the autodiscovered element list
        /// </summary>
        /// <returns>AD Query error codes</returns>
        /// <remarks> 
        /// Blocking call that waits for the control system to answer the query.
        /// </remarks> 
        public static eAutoDiscoveryErrors Query()
        {
            return Query(EthernetAdapterType.EthernetUnknownAdapter);
        }

        public static eAutoDiscoveryErrors Query(EthernetAdapterType adapterToQuery)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");
            }
            
            string returnResult = string.Empty;
            eAutoDiscoveryErrors eReturnError = eAutoDiscoveryErrors.AutoDiscoveryUnknownError;
            string IPAddressFromQuery = string.Empty;
            string IPIdFromQuery = string.Empty;
            string adapterString = string.Empty;
            string HostNameOfDevice = string.Empty;
            string DeviceIdString = string.Empty;
            EthernetAdapterType eEthernetAdapteType = EthernetAdapterType.EthernetUnknownAdapter;
            
            try
            {
                m_ADOperationCriticalSection.Enter();

                m_AutoDiscoveredElementList.Clear();
                if (InitialParametersClass.NumberOfExternalEthernetInterfaces > 0 && 
                    InitialParametersClass.m_FirmwareVersionAsVersion >= new Version("1.502.0018"))
                {
                    string tempOut = "AUTODISCOVERY ADAPTER";
                    string devNull = string.Empty;
                    switch(adapterToQuery)
                    {
                        case EthernetAdapterType.EthernetCSAdapter:
                            tempOut += " CS";
                            break;
                        case EthernetAdapterType.EthernetLANAdapter:
                            tempOut += " LAN";
                            break;
                        case EthernetAdapterType.EthernetUnknownAdapter:
                            tempOut += " BOTH";
                            break;
                        default:
                            Logger.Error(string.Format("Query - Unsupported adapter type passed in. Error response is {0} \r\n", adapterToQuery));
                            return eAutoDiscoveryErrors.AutoDiscoveryInvalidParameter;
                    }

                    CrestronConsole.SendControlSystemCommand(tempOut, ref devNull);
                }

                if (CrestronConsole.SendControlSystemCommand("AUTODISCOVERY QUERY TABLEFORMAT", ref returnResult))
                {
                    if (returnResult.StartsWith("Bad or") || returnResult.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("Query - unable to issue an autodiscovery query. Error response is {0} \r\n", returnResult));
                        return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
                    }
                    int index = returnResult.IndexOfAny(new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                    returnResult = returnResult.Remove(0, index);

                    while (returnResult.Length > 0)
                    {
                        IPIdFromQuery = string.Empty;
                        adapterString = string.Empty;
                        HostNameOfDevice = string.Empty;
                        DeviceIdString = string.Empty;
                        eEthernetAdapteType = EthernetAdapterType.EthernetUnknownAdapter;

                        // get the IP address
                        index = returnResult.IndexOfAny(new char[] { '|' });

                        if (index == -1)
                        {
                            eReturnError = eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
                            break;
                        }
                        IPAddressFromQuery = returnResult.Substring(0, index);

                        returnResult = returnResult.Remove(0, index + 1);

                        // get the IP ID
                        index = returnResult.IndexOfAny(new char[] { '|', '\n' });

                        if (index == -1)
                        {
                            eReturnError = eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
                            break;
                        }
                        IPIdFromQuery = returnResult.Substring(0, index);
                        IPIdFromQuery = IPIdFromQuery.Trim();

                        returnResult = returnResult.Remove(0, index + 1);

                        // get the adapter type
                        index = returnResult.IndexOfAny(new char[] { '|', '\n' });

                        if (index == -1)
                        {
                            eReturnError = eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
                            break;
                        }
                        adapterString = returnResult.Substring(0, index);
                        adapterString = adapterString.Trim();

                        returnResult = returnResult.Remove(0, index + 1);

                        switch (adapterString)
                        {
                            case "LAN":
                                eEthernetAdapteType = EthernetAdapterType.EthernetLANAdapter;
                                break;
                            case "CS":
                                eEthernetAdapteType = EthernetAdapterType.EthernetCSAdapter;
                                break;
                            case "LAN2":
                                eEthernetAdapteType = EthernetAdapterType.EthernetLAN2Adapter;
                                break;                            
                        }

                        // get the host name                        
                        index = returnResult.IndexOfAny(new char[]{ '|', '\n'});

                        if (index == -1)
                        {
                            eReturnError = eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
                            break;
                        }
                        HostNameOfDevice = returnResult.Substring(0, index);

                        returnResult = returnResult.Remove(0, index + 1);

                        // get the device string
                        index = returnResult.IndexOfAny(new char[] { '\n' });

                        if (index == -1)
                        {
                            eReturnError = eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
                            break;
                        }
                        DeviceIdString = returnResult.Substring(0, index);
                        DeviceIdString = DeviceIdString.Trim();
                        DeviceIdString = DeviceIdString.TrimEnd(new char[] { '\r' });

                        returnResult = returnResult.Remove(0, index + 1);

                        AutoDiscoveredDeviceElement tempElement = new AutoDiscoveredDeviceElement(IPAddressFromQuery.Trim(), 
                                                                                                  Convert.ToUInt16(IPIdFromQuery, 16), 
                                                                                                  HostNameOfDevice.Trim(), 
                                                                                                  DeviceIdString, 
                                                                                                  eEthernetAdapteType);
                        m_AutoDiscoveredElementList.Add(tempElement);
                    }
                    eReturnError = eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
                }
            }
            catch (Exception e)
            {
                if (e is ArgumentOutOfRangeException)
                {
                    eReturnError = eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
                }
                else
                {
                    eReturnError = eAutoDiscoveryErrors.AutoDiscoveryUnknownError;
                    m_AutoDiscoveredElementList.Clear();

                    if (InitialParametersClass.IsShowExtraEnabled == true)
                    {
                        Logger.Info(string.Format("{0}:{1}:{2}:{3}:{4}", IPAddressFromQuery, IPIdFromQuery, HostNameOfDevice, DeviceIdString, eEthernetAdapteType.ToString()));
                        Logger.Info(string.Format(" String at this point is {0} of length {1} ", returnResult, returnResult.Length));
                        Logger.Exception("QueryEx", e);
                    }
                }
            }
            finally
            {
                m_ADOperationCriticalSection.Leave();
            }

            return eReturnError;
        }

        /// <summary>
        /// Gets the device element of the specified IP address
        /// </summary>
        /// <param name="IPAddressForSpecificElement">IP Address of the device</param>
        /// <returns>AutoDiscoveredDeviceElement that is discovered by the Query function</returns>
        public static AutoDiscoveredDeviceElement GetDeviceElementForSpecifiedAddress(string IPAddressForSpecificElement)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");
            }
            
            try
            {
                m_ADOperationCriticalSection.Enter();

                if (m_AutoDiscoveredElementList.Count < 1)
                {
                    Logger.Error(string.Format(" GetDeviceElementForSpecifiedAddress - Discovered list is empty. "));
                    return null;
                }

                foreach (AutoDiscoveredDeviceElement tempDevice in m_AutoDiscoveredElementList)
                {
                    if (IPAddressForSpecificElement.Equals(tempDevice.IPAddress))
                    {
                        return tempDevice;
                    }
                }

                // Log an error saying the device could not be found
                Logger.Warn(string.Format(" Device with specified IP Address {0} not found in the discovered list. ", IPAddressForSpecificElement));
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled == true)
                {
                    Logger.Exception(" GetDeviceElementForSpecifiedAddress", e);
                }
            }
            finally
            {
                m_ADOperationCriticalSection.Leave();
            }

            return null;
        }

        /// <summary>
        /// Gets the device element of the specified host name
        /// </summary>
        /// <param name="hostNameForSpecificElement">Hostname of the device</param>
        /// <returns>AutoDiscoveredDeviceElement that is discovered by the Query function</returns>
        public static AutoDiscoveredDeviceElement GetDeviceElementForSpecifiedHostName(string hostNameForSpecificElement)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");
            }
            
            try
            {
                m_ADOperationCriticalSection.Enter();

                if (m_AutoDiscoveredElementList.Count < 1)
                {
                    Logger.Error(string.Format(" GetDeviceElementForSpecifiedHostName - Discovered list is empty. "));
                    return null;
                }

                foreach (AutoDiscoveredDeviceElement tempDevice in m_AutoDiscoveredElementList)
                {
                    if (hostNameForSpecificElement.Equals(tempDevice.HostName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return tempDevice;
                    }
                }

                // Log an error saying the device could not be found
                Logger.Warn(string.Format(" Device with specified hostname {0} not found in the discovered list. ", hostNameForSpecificElement));
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled == true)
                {
                    Logger.Exception(" GetDeviceElementForSpecifiedHostName", e);
                }
            }
            finally
            {
                m_ADOperationCriticalSection.Leave();
            }

            return null;
        }

        /// <summary>
        /// Sets the IP Id of the specified device element
        /// </summary>
        /// <param name="discoveredElement">AutoDiscoveredDeviceElement retrieved using the GetDeviceElementForSpecifiedAddress or GetDeviceElementForSpecifiedHost method</param>
        /// <param name="newIdInHexToSetSpecifiedDeviceTo">Ip Id in hex format</param>
        /// <param name="timeOutInMilliSeconds">TimeOut value in milliseconds, if set to 0, it waits till the operation is completed</param>
        /// <returns>AD Query error codes</returns>
        /// <remarks>
        /// Not implemented at this time.
        /// </remarks>
        public static eAutoDiscoveryErrors SetIPTableEntryOnSpecifiedDevice(AutoDiscoveredDeviceElement discoveredElement,
                                                                            ushort newIdInHexToSetSpecifiedDeviceTo,
                                                                            int timeOutInMilliSeconds)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");
            }
            
            return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
        }

        /// <summary>
        /// Lights the specified device element
        /// </summary>
        /// <param name="discoveredElement">AutoDiscoveredDeviceElement retrieved using the GetDeviceElementForSpecifiedAddress or GetDeviceElementForSpecifiedHost method</param>
        /// <param name="timeOutInMilliSeconds">TimeOut value in milliseconds, if set to 0, it does not wait for the operation to complete</param>
        /// <returns>AD Query error codes</returns>
        public static eAutoDiscoveryErrors LightSpecifiedDevice(AutoDiscoveredDeviceElement discoveredElement,
                                            int timeOutInMilliSeconds)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server || 
                     InitialParametersClass.ApplicationNumber != 0)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");
            }
            
            string returnResult = "";

            try
            {
                m_ADOperationCriticalSection.Enter();

                if (discoveredElement == null)
                {
                    Logger.Error(" LightSpecifiedDevice: Discovered element is null.");
                    return eAutoDiscoveryErrors.AutoDiscoveryInvalidParameter;
                }

                if (!IsValidAddressString(discoveredElement.IPAddress))
                {
                    Logger.Error(" LightSpecifiedDevice: Discovered element has an invalid IP address.");
                    return eAutoDiscoveryErrors.AutoDiscoveryInvalidParameter;
                }

                NativeInterop.CoreDLL.EventModify(m_hSyncADEventDone, 2); // SYNC_EVENT_RESET

                // clear the device light
                if (CrestronConsole.SendControlSystemCommand(string.Format("AUTODISCOVERY LIGHTSPECIFICDEVICE"), ref returnResult))
                {
                    if (returnResult.StartsWith("ERROR:") || returnResult.StartsWith("Bad or"))
                    {
                        Logger.Error(string.Format(" LightSpecifiedDevice - Error in response {0} \r\n", returnResult));
                        return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
                    }

                    // set the device light to light the specified device
                    if (CrestronConsole.SendControlSystemCommand(string.Format("AUTODISCOVERY LIGHTBYIP {0} ", discoveredElement.IPAddress), ref returnResult))
                    {
                        if (returnResult.StartsWith("ERROR:") || returnResult.StartsWith("Bad or"))
                        {
                            Logger.Error(string.Format(" LightSpecifiedDevice - Error in response {0} \r\n", returnResult));
                            return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
                        }

                        if (timeOutInMilliSeconds != 0)
                        {
                            int dwResult = NativeInterop.CoreDLL.WaitForSingleObject(m_hSyncADEventDone, timeOutInMilliSeconds);
                            if (dwResult != 0)
                            {
                                Logger.Error(string.Format(" LightSpecifiedDevice:Event not set within specified time of {0} ms \r\n", timeOutInMilliSeconds));
                                return eAutoDiscoveryErrors.AutoDiscoveryOperationTimeOut;
                            }
                        }

                        return eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
                    }
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled == true)
                {
                    Logger.Exception("LightSpecifiedDevice:", e);
                }
            }
            finally
            {
                m_ADOperationCriticalSection.Leave();
            }

            return eAutoDiscoveryErrors.AutoDiscoveryUnknownError;
        }

        /// <summary>
        /// Checks that an address holds only characters that may appear in an IP address
        /// </summary>
        private static bool IsValidAddressString(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            foreach (char ch in address)
            {
                bool isAllowed = (ch >= '0' && ch <= '9') ||
                                 (ch >= 'a' && ch <= 'f') ||
                                 (ch >= 'A' && ch <= 'F') ||
                                 ch == '.' || ch == ':';
                if (!isAllowed)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the ip id assigned to the specified device element
        /// </summary>
        /// <param name="discoveredElement">AutoDiscoveredDeviceElement retrieved using the GetDeviceElementForSpecifiedAddress or GetDeviceElementForSpecifiedHost method</param>
        /// <returns>AD Query error codes</returns>
        public static eAutoDiscoveryErrors ClearIPTableEntryOnSpecifiedDevice(AutoDiscoveredDeviceElement discoveredElement)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");
            }
            
            return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
        }

         /// <summary>
        /// Sets the IP Id of the specified device type on all appliaction ethernet ports
        /// </summary>
        /// <param name="deviceType">Device type to which the ip ID has to be applied</param>
        /// <param name="newIdInHexToSetSpecifiedDeviceTo">Ip Id in hex format</param>
        /// <param name="timeOutInMilliSeconds">TimeOut value in milliseconds, if set to 0, it waits till the operation is completed</param>
        /// <returns>AD Query error codes</returns>
        /// <remarks> 
        /// Not implemented at this time.
        /// </remarks> 
        public static eAutoDiscoveryErrors SetIPTableEntryOnSpecifiedDeviceType(string deviceType,
                                                                                ushort newIdInHexToSetSpecifiedDeviceTo,
                                                                                int timeOutInMilliSeconds,
                                                                                bool noForceAllDevices)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");                
            }

            return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
        }


        /// <summary>
        /// Sets the IP Id of the specified appllication ethernet ports to the specified device type
        /// </summary>
        /// <param name="deviceType">Device type to which the ip ID has to be applied</param>
        /// <param name="newIdInHexToSetSpecifiedDeviceTo">Ip Id in hex format</param>
        /// <param name="timeOutInMilliSeconds">TimeOut value in milliseconds, if set to 0, it waits till the operation is completed</param>
        /// <returns>AD Query error codes</returns>
        public static eAutoDiscoveryErrors SetIPTableEntryOnSpecifiedDeviceType(string deviceType,
                                                                                ushort newIdInHexToSetSpecifiedDeviceTo,
                                                                                int timeOutInMilliSeconds)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");                
            }

            return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
        }

        /// <summary>
        /// Clears the specified device type IP Id entry from the IP Table
        /// </summary>
        /// <param name="deviceType">Device type to which the ip ID has to be applied</param>
        /// <returns>AD Query error codes</returns>
        public static eAutoDiscoveryErrors ClearIPTableEntryOnSpecifiedDeviceType(string deviceType)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");                
            }

            return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
        }

        /// <summary>
        /// Forces the specified device type IP Id entry from the IP Table
        /// </summary>
        /// <param name="deviceType">Device type to which the ip ID has to be applied</param>
        /// <param name="newIdInHexToSetSpecifiedDeviceTo">Ip Id in hex format</param>
        /// <returns>AD Query error codes</returns>
        public static eAutoDiscoveryErrors ForceIPTableEntryOnSpecifiedDeviceType(string deviceType,
                                                                                  ushort newIdInHexToSetSpecifiedDeviceTo)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");                
            }

            return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
        }

        /// <summary>
        /// Stops blinking of device lights and resume polling
        /// </summary>
        /// <returns>AD Query error codes</returns>
        public static eAutoDiscoveryErrors StopLightAndPoll()
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server || InitialParametersClass.ApplicationNumber != 0)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");                
            }

            string returnResult = "";

            if (CrestronConsole.SendControlSystemCommand(string.Format("AUTODISCOVERY STOPLIGHT "), ref returnResult))
            {
                if (returnResult.StartsWith("ERROR:") || returnResult.StartsWith("Bad or"))
                {
                    Logger.Error(string.Format(" StopLightAndPoll - Error in response {0} \r\n", returnResult));
                    return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
                }
                return eAutoDiscoveryErrors.AutoDiscoveryOperationSuccess;
            }

            return eAutoDiscoveryErrors.AutoDiscoveryUnknownError;
        }

        /// <summary>
        /// Sets the hostname on the specified device element
        /// </summary>
        /// <param name="discoveredElement">AutoDiscoveredDeviceElement retrieved using the GetDeviceElementForSpecifiedAddress or GetDeviceElementForSpecifiedHost method</param>
        /// <param name="newHostNameForSpecifiedDevice">Host name to set the device to</param>
        /// <returns>AD Query error codes</returns>
        /// <remarks>
        /// Not implemented at this time.
        /// </remarks>
        public static eAutoDiscoveryErrors SetHostNameOnSpecifiedDevice(AutoDiscoveredDeviceElement discoveredElement,
                                                                        string newHostNameForSpecifiedDevice)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("Ethernet autodiscovery is not supported on this platform.");              
            }
            return eAutoDiscoveryErrors.AutoDiscoveryNotSupported;
        }
    }
}
