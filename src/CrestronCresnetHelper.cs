using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Crestron.Infrastructure;
using NativeInterop;

namespace Crestron.SimplSharp
{
    public static class CrestronCresnetHelper
    {
       #region Constants

		/// <summary>
		/// Function user can pass in to be called once a touch panel responds to a light by ppn discover command.
		/// </summary>
		/// <param name="discoveredDeviceElements">The discovered device element. Specifying null indicates time out and everything's been processed.</param>
		public delegate void LightAndPollDeviceFunctionDelegate(DiscoveredDeviceElement[] discoveredDeviceElements);

		/// <summary>
		/// This enum provides the possible return values from server API's.
		/// </summary>
		public enum eCresnetDiscoveryReturnValues
		{
            /// <summary>
            /// This API is not supported on this device.
            /// </summary>
            NotSupported = 0,

            /// <summary>
            /// Returned when the command issued completed successfully.
            /// </summary>
            Success,

            /// <summary>
            /// Time out while executing the command issued.
            /// </summary>
            TimeOut,

            /// <summary>
            /// An unexpected error ocurred while completing this command.
            /// </summary>
            UnknownError,

            /// <summary>
            /// One or more parameters passed in is either missing or invalid.
            /// </summary>
            InvalidParameter,

            /// <summary>
            /// Operation specified failed.
            /// </summary>
            Failure,

            /// <summary>
            /// A light and poll with user specified callback function is in progress.
            /// </summary>
            InProgress
		}
        #endregion

		#region Static Variables 
        private static List<DiscoveredDeviceElement> m_CresnetAutoDiscoveredElementList = new List<DiscoveredDeviceElement>();
        private static List<DiscoveredDeviceElement> m_CresnetPPNDiscoverElementList = new List<DiscoveredDeviceElement>();
        private static List<DiscoveredDeviceElement> m_CresnetReportCresnetElementList = new List<DiscoveredDeviceElement>();
        private static LightAndPollDeviceFunctionDelegate m_pUserSpecifiedCallback;
        private static ReadOnlyCollection<DiscoveredDeviceElement> m_ReadOnlyCollectionForDiscoveredElements = 
                 new ReadOnlyCollection<DiscoveredDeviceElement>(m_CresnetAutoDiscoveredElementList);
        private static CCriticalSection m_CresnetADOperationCriticalSection = new CCriticalSection();
        private static IntPtr m_hPPNDeviceRespondedEvent = System.IntPtr.Zero;
        private static Thread m_hHandleToThreadForResponse ;
        private static  bool m_bStopLightNPollNotCalled = true;
        #endregion

		#region Internal Class 
		/// <summary>
		/// This class holds the properties of the cresnet devices that are discovered.
		/// </summary>
		public class DiscoveredDeviceElement
		{
            private byte m_CresnetIdOfDevice;
            private byte m_CresnetBranchOfDevice;
            private StringBuilder m_ModelOfDevice;
            private uint m_TSID;
            private string m_SerialNumber;
            private StringBuilder m_DeviceVersionString;

			/// <summary>
			/// This property holds the Id of this cresnet device.
			/// </summary>
            public byte CresnetId
            {
                get
                {
                    return m_CresnetIdOfDevice;
                }
            }

            /// <summary>
            /// This property holds the cresnet branch of this device.
            /// </summary>
            public byte CresnetBranchId
            {
                get
                {
                    return m_CresnetBranchOfDevice;
                }
            }

			/// <summary>
			/// This property holds the model of this cresnet device.
			/// </summary>
            public String DeviceModel
            {
                get
                {
                    return m_ModelOfDevice.ToString();
                }
            }

			/// <summary>
			/// This property holds the touch panel settable id of this device.
			/// </summary>
            public uint TouchSettableId
            {
                get
                {
                    return m_TSID;
                }
            }

			/// <summary>
			/// This property holds the serial number of cresnet device.
			/// </summary>
            public String SerialNumber
            {
                get
                {
                    return m_SerialNumber;
                }

            }

			/// <summary>
			/// This property holds the version of this cresnet device.
			/// </summary>
            public String Version
            {
                get
                {
                    return m_DeviceVersionString.ToString();
                }
            }

			/// <summary>
			/// This constructor initializes all the properties of the element.
			/// </summary>
			/// <param name="cresnetId">CresnetId</param>
			/// <param name="ModelName">Cresnet Model Name</param>
			/// <param name="TSID">Touch settable Id</param>
			/// <param name="versionString">Version String</param>
            internal DiscoveredDeviceElement(byte cresnetId, string ModelName, uint TSID, string versionString)
            {
                this.m_CresnetIdOfDevice = cresnetId;
                this.m_ModelOfDevice = new StringBuilder(ModelName);
                this.m_TSID = TSID;
                this.m_DeviceVersionString = new StringBuilder(versionString);
            }

            /// <summary>
            /// This constructor initializes all the properties of the element.
            /// </summary>
            /// <param name="cresnetId">CresnetId</param>
            /// <param name="ModelName">Cresnet Model Name</param>
            /// <param name="TSID">Touch settable Id</param>
            /// <param name="versionString">Version String</param>
            /// <param name="serialString">serial number</param>
            internal DiscoveredDeviceElement(byte cresnetId, string ModelName, uint TSID, string versionString, string serialString)
            {
                this.m_CresnetIdOfDevice = cresnetId;
                this.m_ModelOfDevice = new StringBuilder(ModelName);
                this.m_TSID = TSID;
                this.m_DeviceVersionString = new StringBuilder(versionString);
                this.m_SerialNumber = serialString;
            }

            /// <summary>
            /// This constructor initializes all the properties of the element.
            /// </summary>
            /// <param name="cresnetId">CresnetId</param>
            /// <param name="cresnetBranchId">CresnetBranchId</param>
            /// <param name="ModelName">Cresnet Model Name</param>
            /// <param name="TSID">Touch settable Id</param>
            /// <param name="versionString">Version String</param>
            internal DiscoveredDeviceElement(byte cresnetId, byte cresnetBranchId, string ModelName, uint TSID, string versionString)
            {
                this.m_CresnetIdOfDevice = cresnetId;
                this.m_CresnetBranchOfDevice = cresnetBranchId;
                this.m_ModelOfDevice = new StringBuilder(ModelName);
                this.m_TSID = TSID;
                this.m_DeviceVersionString = new StringBuilder(versionString);
            }

            /// <summary>
            /// This constructor initializes all the properties of the element.
            /// </summary>
            /// <param name="cresnetId">CresnetId</param>
            /// <param name="cresnetBranchId">CresnetBranchId</param>
            /// <param name="ModelName">Cresnet Model Name</param>
            /// <param name="TSID">Touch settable Id</param>
            /// <param name="versionString">Version String</param>
            /// <param name="serialString">serial number</param>
            internal DiscoveredDeviceElement(byte cresnetId, byte cresnetBranchId, string ModelName, uint TSID, string versionString, string serialString)
            {
                this.m_CresnetIdOfDevice = cresnetId;
                this.m_CresnetBranchOfDevice = cresnetBranchId;
                this.m_ModelOfDevice = new StringBuilder(ModelName);
                this.m_TSID = TSID;
                this.m_DeviceVersionString = new StringBuilder(versionString);
                this.m_SerialNumber = serialString;
            }

			/// <summary>
			/// This constructor initializes all the properties to defaults.
			/// </summary>
            internal DiscoveredDeviceElement()
            {
                this.m_CresnetIdOfDevice = 0;
                this.m_ModelOfDevice = new StringBuilder();
                this.m_TSID = 0;
                this.m_DeviceVersionString = new StringBuilder();
            }

			/// <summary>
			/// Overrides the object's ToString method - returns a textual representation of an object.
			/// </summary>
			/// <returns></returns>
			public override String ToString()
			{
                if (CresnetBranchId != 0)
                {
                    return string.Format("Id {0:X} CresnetBranchId {1} DeviceModel {2} TouchSettableId {3:X} Version {4}",
                                       CresnetId, CresnetBranchId, DeviceModel, TouchSettableId, Version);
                }

				return string.Format("Id {0:X} DeviceModel {1} TouchSettableId {2:X} Version {3}", 
                    CresnetId, DeviceModel, TouchSettableId, Version);
			}
		}

		//! Compares discovered device elements
		internal class DiscoveredDeviceElementComparer : IEqualityComparer<DiscoveredDeviceElement>
		{
			//! implementing IEqualityComparer interface to check for  objects are equal
			/// <summary>
			/// Checks to see if two DiscoveredDeviceElement objects are equal based on their id.
			/// </summary>
			/// <param name="d1"></param>
			/// <param name="d2"></param>
			/// <returns></returns>
			public bool Equals(DiscoveredDeviceElement d1, DiscoveredDeviceElement d2)
			{
				if (d1 == null && d2 == null)
					return true;
				else if (d1 == null || d2 == null)
					return false;
                else if (d1.TouchSettableId == 0 && d2.TouchSettableId == 0)
                    return d1.CresnetId == d2.CresnetId;
				else
					return (d1.TouchSettableId == d2.TouchSettableId);
			}

            //! implementing IEqualityComparer interface to check for  objects are equal
            /// <summary>
            /// Returns the hashcode for this element
            /// </summary>
            /// <param name="d"></param>
            /// <returns></returns>
            public int GetHashCode(DiscoveredDeviceElement d)
			{            
				return d.TouchSettableId.GetHashCode();
			}            
		}
        #endregion

		/// <summary>
		/// Property to access the list of discovered device elements
		/// </summary>
		public static ReadOnlyCollection<DiscoveredDeviceElement> DiscoveredElementsList
		{
            get
            {
                return m_ReadOnlyCollectionForDiscoveredElements;
            }
		}

		/// <summary>
		/// This API executes the report cresnet and PPNDiscover commands to report all the devices configured in control system.
		/// The results can be accessed by the DiscoveredElementsList property of the CresAutoDiscover helper class.
		/// </summary>
		/// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
		/// <exception cref="System.NotSupportedException"></exception>

        public static eCresnetDiscoveryReturnValues Query()
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            
            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                //Clear the list we have.
                m_CresnetAutoDiscoveredElementList.Clear();

                //Now go and execute reportcresnet command!
                retVal = ReportDevices();
                if (retVal == eCresnetDiscoveryReturnValues.Success)
                {
                    retVal = DiscoverAllDevices(false);
                    if (retVal == eCresnetDiscoveryReturnValues.Success)
                    {
                        //We have a valid list now!
                        m_CresnetAutoDiscoveredElementList.AddRange(m_CresnetPPNDiscoverElementList);

                        //Now we need to check for any devices in the report cresnet list that are not in this list.
                        //Typically this will be devices that are not discovered!  There can also be old TS1102/1102pe/1121 models not reporting under ppndiscover.
                        bool bFound;
                        foreach (DiscoveredDeviceElement Element in m_CresnetReportCresnetElementList)
                        {
                            bFound = false;

                            foreach (DiscoveredDeviceElement DiscElement in m_CresnetPPNDiscoverElementList)
                            {
                                if (Element.TouchSettableId != 0)
                                {
                                    if (Element.TouchSettableId != DiscElement.TouchSettableId) continue;
                                    bFound = true;
                                    break;
                                }
                                else if (Element.SerialNumber != String.Empty && Element.SerialNumber == DiscElement.SerialNumber)
                                {
                                    bFound = true;
                                    break;                                    
                                }
                            }

                            if (!bFound)
                            {
                                m_CresnetAutoDiscoveredElementList.Add(Element);
                            }
                        }
                    }
                    else
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            Logger.Error(string.Format(" Query: DiscoverAllDevices returned {0} ", retVal));
                        }
                    }                    
                }
                else
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        Logger.Error(string.Format(" Query: ReportDevice returned {0} ", retVal));
                    }
                }
            }
            catch (Exception ex)
            {
                m_CresnetAutoDiscoveredElementList.Clear();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    Logger.Exception("Query", ex);
                }
                retVal = eCresnetDiscoveryReturnValues.UnknownError;
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }

        /// <summary>
        /// This function parses a line from reportcresnet command.
        /// </summary>
        /// <param name="ResponseFromCommand"></param>
        /// <param name="cresnetId"></param>
        /// <param name="deviceName"></param>
        /// <param name="tsid"></param>
        /// <param name="version"></param>
        /// <param name="serial"></param>
        /// <returns></returns>
        private static eCresnetDiscoveryReturnValues ParseString(ref string ResponseFromCommand, ref byte cresnetId, ref string deviceName, ref uint tsid, ref string version, ref String serial)
        {
            string strLine = "";

            string tempCresnet = "";
            string tempDeviceName = "";
            string tempVersion = "";

            int nIndex;
            if (ResponseFromCommand.Contains("\n") == false)
            {
                //Cannot even parse this!
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    Logger.Error(string.Format(" ParseString fails for string {0} not ending in expected characters. \r\n", ResponseFromCommand));
                }
                return eCresnetDiscoveryReturnValues.Failure;
            }

            nIndex = ResponseFromCommand.IndexOf("\n");
            strLine = ResponseFromCommand.Substring(0, nIndex);
            //Remove the data from this string.
            ResponseFromCommand = ResponseFromCommand.Remove(0, nIndex + 1);

            Regex regex = new Regex(@"(?<cid>[0-9a-fA-F]+):*\s*(?<description>.+)\s\[\s*v\s*(?<version>[0-9\.][^,\s#\]]+).*(((#(?<tsid>[0-9A-Fa-f]{8})))|(%((?<serial>[0-9A-Z]{9,15}))){1})]?", RegexOptions.IgnoreCase);
            Match match = regex.Match(strLine);
            if (match.Success == false)
            {
                return eCresnetDiscoveryReturnValues.Failure;
            }

            if (match.Groups == null || match.Groups.Count < 5)
            {
                return eCresnetDiscoveryReturnValues.Failure;
            }

            GroupCollection groups = match.Groups;
            //Get the first group that is cresnet!  Or as the official cresnet name says IPID!
            if (groups["cid"].Success == false)
            {
                return eCresnetDiscoveryReturnValues.Failure;
            }

            string temp = groups["cid"].Value;
            temp = temp.Trim();
            tempCresnet = temp;

            if (groups["description"].Success == false)
            {
                return eCresnetDiscoveryReturnValues.Failure;
            }

            temp = groups["description"].Value;
            temp = temp.Trim();
            tempDeviceName = temp;

            if (groups["version"].Success == false)
            {
                return eCresnetDiscoveryReturnValues.Failure;
            }

            temp = groups["version"].Value;
            temp = temp.Trim();
            tempVersion = temp;

            temp = string.Empty;
            //Now check for serial number and tsid.
            if (groups["tsid"].Success == true)
            {
                temp = groups["tsid"].Value;
                temp = temp.Trim();
            }
            else
            {
                temp = "0";
            }

            string tempSerialNumber = string.Empty;
            //Now check for serial number and tsid.
            if (groups["serial"].Success == true)
            {
                tempSerialNumber = groups["serial"].Value;
                tempSerialNumber = tempSerialNumber.Trim();
            }
            else
            {
                tempSerialNumber = "";
            }       


            cresnetId = Convert.ToByte(tempCresnet, 16);
            deviceName = tempDeviceName;
            tsid = Convert.ToUInt32(temp, 16);
            version = tempVersion;
            serial = tempSerialNumber;

            return eCresnetDiscoveryReturnValues.Success;
        }

        /// <summary>
        /// This API reports all the cresnet devices within the control system. 
        /// </summary>
        private static eCresnetDiscoveryReturnValues ReportDevices()
        {
            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            byte cresnetId = 0;
            string deviceName = string.Empty;
            string version = string.Empty;
            uint tsid = 0;
            String serial = string.Empty;

            try
            {
                m_CresnetADOperationCriticalSection.Enter();
               
                //Clear the list.
                m_CresnetReportCresnetElementList.Clear();

                //Issue a report cresnet command!
                if (CrestronConsole.SendControlSystemCommand("REPORTCRESNET", ref responseFromCommand))
                {
                    if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("ReportDevices - unable to issue an report cresnet. Error response is {0} \r\n", responseFromCommand));

                        return eCresnetDiscoveryReturnValues.NotSupported;
                    }

                    //Start of a single line response will be a character code for new line ('\r').
                    //Lieutenant responds with the character code for new line followed by 0x20. Right trim those.
                    if (responseFromCommand[0] == '\r') // nothing discovered!
                    {
                        retVal = eCresnetDiscoveryReturnValues.Success;
                    }
                    else
                    {
                        //Special handling for the 5/16 line terminators.
                        responseFromCommand = responseFromCommand.TrimEnd(' ');
                        //Loop and grab the results
                        while (responseFromCommand.Length > 2)
                        {
                            cresnetId = 0;
                            deviceName = string.Empty;
                            tsid = 0;
                            version = string.Empty;
                            serial = string.Empty;
                            retVal = ParseString(ref responseFromCommand, ref cresnetId, ref deviceName,
                                                          ref tsid, ref version, ref serial);
                            if (retVal != eCresnetDiscoveryReturnValues.Success)
                            {
                                break;
                            }

                            DiscoveredDeviceElement tempDevice = new DiscoveredDeviceElement(cresnetId, deviceName, tsid, version, serial);

                            m_CresnetReportCresnetElementList.Add(tempDevice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;
                
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Info(string.Format("{0:X}:{1}:{2}:{3}{4}", cresnetId, deviceName, version, tsid, serial));
                    Logger.Info(string.Format(" String at this point is {0} of length {1} ", responseFromCommand, responseFromCommand.Length));
                    Logger.Exception("ReportDevices", ex);
                }
            }
            finally
            {
                if (retVal != eCresnetDiscoveryReturnValues.Success)
                {
                    m_CresnetReportCresnetElementList.Clear();
                }

                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }

		/// <summary>
		/// This API issues a "PPNDiscover" command to the completely fill the "device discovery list" (DiscoveredElementsList).
		/// </summary>
		/// <remarks>This API could take a several seconds to complete execution.</remarks>
		/// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
		/// <exception cref="System.NotSupportedException"></exception>
        public static eCresnetDiscoveryReturnValues DiscoverAllDevices()
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            return DiscoverAllDevices(true);
        }

        /// <summary>
        /// This API does the ppn discover and returns list in appropriate lists
        /// </summary>
        /// <returns></returns>
        private static eCresnetDiscoveryReturnValues DiscoverAllDevices(bool bCalledExternally)
        {
            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            byte cresnetId = 0;
            string deviceName = string.Empty;
            string version = string.Empty;
            string tsid = string.Empty;
            String serial = string.Empty;

            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                //Clear the list.
                m_CresnetPPNDiscoverElementList.Clear();

                //Issue a PPNDiscover command!
                if (CrestronConsole.SendControlSystemCommand("PPNDISCOVER", ref responseFromCommand))
                {
                    if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("DiscoverAllDevices - unable to issue an report cresnet. Error response is {0} \r\n", responseFromCommand));

                        retVal = eCresnetDiscoveryReturnValues.NotSupported;
                    }
                    else if (string.IsNullOrEmpty(responseFromCommand) == true) 
                    {
                        Logger.Error("DiscoverAllDevices - No response.");
                        retVal = eCresnetDiscoveryReturnValues.Failure;
                    }
                    else
                    {
                        //Loop and grab the results
                        while (responseFromCommand.Length > 0)
                        {
                            cresnetId = 0;
                            deviceName = string.Empty;
                            tsid = string.Empty;
                            serial = string.Empty;
                            version = string.Empty;

                            Char firstChar = responseFromCommand[0];

                            if (Char.IsControl(firstChar) == false)
                            {
                                Logger.Error("DiscoverAllDevices - Unexpected character. String is {0}", responseFromCommand);
                                retVal = eCresnetDiscoveryReturnValues.Failure;

                                break;
                            }

                            Int32 nIndex;
                            //We are not sure if we will see a 0x2 at the beginning (controls).  In this case we see \rID.  Handle that.
                            if (firstChar == 0x1)
                            {
                                nIndex = responseFromCommand.IndexOf('\r');
                                if (nIndex == -1)
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Error(string.Format("DiscoverAllDevices: In here (10) with string as {0} ", responseFromCommand));
                                    }
                                    retVal = eCresnetDiscoveryReturnValues.Failure;
                                    break;
                                }
                                responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);
                                responseFromCommand = responseFromCommand.Trim();
                            }
                            else if (firstChar == 0x4)
                            {
                                retVal = eCresnetDiscoveryReturnValues.Success;
                                break;
                            }
                            else
                            {
                                responseFromCommand = responseFromCommand.Remove(0, 1);

                                nIndex = responseFromCommand.IndexOf(' ');
                                if (nIndex == -1)
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Error(string.Format("DiscoverAllDevices: In here (11) with string as {0} ", responseFromCommand));
                                    }
                                    retVal = eCresnetDiscoveryReturnValues.Failure;
                                    break;
                                }
                                tsid = responseFromCommand.Substring(0, nIndex);
                                tsid = tsid.Trim();
                                responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                                nIndex = responseFromCommand.IndexOf(' ');
                                if (nIndex == -1)
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Error(string.Format("DiscoverAllDevices: In here (12) with string as {0} ", responseFromCommand));
                                    }
                                    retVal = eCresnetDiscoveryReturnValues.Failure;
                                    break;
                                }
                                responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                                nIndex = responseFromCommand.IndexOf(' ');
                                if (nIndex == -1)
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Error(string.Format("DiscoverAllDevices: In here (13) with string as {0} ", responseFromCommand));
                                    }
                                    retVal = eCresnetDiscoveryReturnValues.Failure;
                                    break;
                                }
                                cresnetId = Convert.ToByte(responseFromCommand.Substring(0, nIndex), 16);
                                responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                                nIndex = responseFromCommand.IndexOf(' ');
                                if (nIndex == -1)
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Error(string.Format("DiscoverAllDevices: In here (14) with string as {0} ", responseFromCommand));
                                    }
                                    retVal = eCresnetDiscoveryReturnValues.Failure;
                                    break;
                                }
                                responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                                nIndex = responseFromCommand.IndexOf('[');
                                if (nIndex == -1)
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Error(string.Format("DiscoverAllDevices: In here (15) with string as {0} ", responseFromCommand));
                                    }
                                    retVal = eCresnetDiscoveryReturnValues.Failure;
                                    break;
                                }
                                deviceName = responseFromCommand.Substring(0, nIndex);
                                deviceName = deviceName.Trim();
                                responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);


                                nIndex = responseFromCommand.IndexOfAny(new char[] { ',', ' ', ']' });
                                if (nIndex == -1)
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Error(string.Format("DiscoverAllDevices: In here (16) with string as {0} ", responseFromCommand));
                                    }
                                    retVal = eCresnetDiscoveryReturnValues.Failure;
                                    break;
                                }
                                version = responseFromCommand.Substring(0, nIndex);
                                version = version.Trim(new Char[] { ' ', 'v' });
                                responseFromCommand = responseFromCommand.Remove(0, responseFromCommand[nIndex] == ']' ? nIndex : nIndex + 1);

                                nIndex = responseFromCommand.IndexOfAny(new char[] { ' ', ']' });
                                if (nIndex == -1)
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        Logger.Error(string.Format("DiscoverAllDevices: In here (17) with string as {0} ", responseFromCommand));
                                    }
                                    retVal = eCresnetDiscoveryReturnValues.Failure;
                                    break;
                                }
                                int closingBracketIndex = responseFromCommand.IndexOf(']');
                                if (responseFromCommand.Substring(0, closingBracketIndex).Contains("%"))
                                    serial = responseFromCommand.Substring(2, closingBracketIndex - 2);

                                //We have finished processing the PPN discover line
                                DiscoveredDeviceElement newDevice = new DiscoveredDeviceElement(cresnetId, deviceName, Convert.ToUInt32(tsid, 16), version, serial);

                                m_CresnetPPNDiscoverElementList.Add(newDevice);

                                nIndex = responseFromCommand.IndexOf('\n');
                                if (nIndex == -1)
                                {
                                    retVal = eCresnetDiscoveryReturnValues.Success;
                                    break;
                                }

                                responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;

                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Info(string.Format("{0:X}:{1}:{2}:{3}", cresnetId, deviceName, version, tsid));
                    Logger.Info(string.Format(" String at this point is {0} of length {1} ", responseFromCommand, responseFromCommand.Length));
                    Logger.Exception("DiscoverAlLDevices", ex);
                }
            }
            finally
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Info(string.Format("bCalledExternally - {0}: retVal - {1}:", bCalledExternally, retVal));
                }

                if (bCalledExternally == true)
                {
                    m_CresnetAutoDiscoveredElementList.Clear();
                }

                if (retVal != eCresnetDiscoveryReturnValues.Success)
                {                    
                    m_CresnetPPNDiscoverElementList.Clear();
                }
                else
                {
                    if (bCalledExternally == true)
                    {
                        //Copy this list with the older one.  That's our global list general list now!
                        m_CresnetAutoDiscoveredElementList.AddRange(m_CresnetPPNDiscoverElementList);
                    }
                }

                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }

        /// <summary>
        /// This API sets the new cresnet Id by touch settable Id of the specified DiscoveredDeviceElement.
        /// </summary>
        /// <param name="elementToSet">element for which to set the new cresnet Id.</param>
        /// <param name="newIdInHexToSetSpecifiedDeviceTo">New Cresnet Id in HEX to be set by device with specified touch settable Id.</param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static eCresnetDiscoveryReturnValues SetCresnetIdByTouchSettableID(DiscoveredDeviceElement elementToSet, byte newIdInHexToSetSpecifiedDeviceTo)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;

            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                if (elementToSet == null)
                {
                    Logger.Error(" SetCresnetIdByTouchSettableID: element is null.");
                    return eCresnetDiscoveryReturnValues.InvalidParameter;
                }

                retVal = SetCresnetIdByTouchSettableID(elementToSet.TouchSettableId, newIdInHexToSetSpecifiedDeviceTo);
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("SetCresnetIdByTouchSettableID", ex);
                }
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }

        /// <summary>
        /// This API sets the new cresnet Id by touch settable Id of the specified control system.
        /// </summary>
        /// <param name="touchSettableIdForSpecificDevice">touch settable Id for which to set the new cresnet Id.</param>
        /// <param name="newIdInHexToSetSpecifiedDeviceTo">New Cresnet Id in HEX to be set by device with specified touch settable Id.</param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public static eCresnetDiscoveryReturnValues SetCresnetIdByTouchSettableID(uint touchSettableIdForSpecificDevice, byte newIdInHexToSetSpecifiedDeviceTo)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                if ( (newIdInHexToSetSpecifiedDeviceTo < 0x3) && 
                     (newIdInHexToSetSpecifiedDeviceTo != 0x1) || 
                     (newIdInHexToSetSpecifiedDeviceTo > 0xFE) )
                {
                    Logger.Error(string.Format(" SetCresnetIdByTouchSettableID: Invalid Cresnet Id {0:X} specified.", newIdInHexToSetSpecifiedDeviceTo));
                    return eCresnetDiscoveryReturnValues.InvalidParameter;
                }

                //Issue a command!
                if (CrestronConsole.SendControlSystemCommand(string.Format("SETCRESNETIDBYPPN {0:X} {1:X}", newIdInHexToSetSpecifiedDeviceTo, touchSettableIdForSpecificDevice),
                                                             ref responseFromCommand))
                {
                    if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("SetCresnetIdByTouchSettableID - unable to issue an report cresnet. Error response is {0} \r\n", responseFromCommand));

                        return eCresnetDiscoveryReturnValues.NotSupported;
                    }

                    //there is no response to this command.
                    retVal = eCresnetDiscoveryReturnValues.Success;
                }
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("SetCresnetIdByTouchSettableID", ex);
                }
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }

        /// <summary>
        /// This API sets the new cresnet Id by current cresnet Id of the specified device.
        /// </summary>
        /// <param name="elementToSet">element for which to set the new device cresnet Id.</param>
        /// <param name="newIdInHexToSetSpecifiedDeviceTo">New Cresnet Id in HEX to be set by device with specified touch settable Id.</param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static eCresnetDiscoveryReturnValues SetCresnetIdByCurrentCresnetId(DiscoveredDeviceElement elementToSet, byte newIdInHexToSetSpecifiedDeviceTo)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;

            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                if (elementToSet == null)
                {
                    Logger.Error(" SetCresnetIdByCurrentCresnetId: element is null.");
                    return eCresnetDiscoveryReturnValues.InvalidParameter;
                }

                retVal = SetCresnetIdByCurrentCresnetId(elementToSet.CresnetId, newIdInHexToSetSpecifiedDeviceTo);
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;

                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("SetCresnetIdByCurrentCresnetId", ex);
                }
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;

        }

        /// <summary>
        /// This API sets the new cresnet Id by current cresnet Id of the specified device.
        /// </summary>
        /// <param name="currentCresnetIdInHexOfSpecificDevice">current cresnet Id in hexadecimal for which to set the new cresnet Id.</param>
        /// <param name="newIdInHexToSetSpecifiedDeviceTo">New Cresnet Id in HEX to be set by device with specified touch settable Id.</param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public static eCresnetDiscoveryReturnValues SetCresnetIdByCurrentCresnetId(uint currentCresnetIdInHexOfSpecificDevice, byte newIdInHexToSetSpecifiedDeviceTo)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                if ((newIdInHexToSetSpecifiedDeviceTo < 0x3) &&
                     (newIdInHexToSetSpecifiedDeviceTo != 0x1) ||
                     (newIdInHexToSetSpecifiedDeviceTo > 0xFE))
                {
                    Logger.Error(string.Format(" SetCresnetIdByCurrentCresnetId: Invalid Cresnet Id {0:X} specified.", newIdInHexToSetSpecifiedDeviceTo));
                    return eCresnetDiscoveryReturnValues.InvalidParameter;
                }

                //Issue a command.
                //0x FD is set cresnetid device

                if (CrestronConsole.SendControlSystemCommand(string.Format("sendcnetpkt {0:X2}FD{1:X2}", currentCresnetIdInHexOfSpecificDevice, newIdInHexToSetSpecifiedDeviceTo),
                                                             ref responseFromCommand))
                {
                    if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("SetCresnetIdByCurrentCresnetId - unable to issue an report cresnet. Error response is {0} \r\n", responseFromCommand));

                        return eCresnetDiscoveryReturnValues.NotSupported;
                    }

                    retVal = eCresnetDiscoveryReturnValues.Success;
                }
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;

                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("SetCresnetIdByCurrentCresnetId", ex);
                }
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;

        }

        
        /// <summary>
        /// This API reports the cresnet Id of the specified element.
        /// </summary>
        /// <param name="elementToQuery">The element to query cresnet of.</param>
        /// <param name="cresnetId">On successful completion of this command contains the cresnet id of 
        /// the device specified by the elementToQuery parameter.</param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static eCresnetDiscoveryReturnValues ReportCresnetIdByTouchSettableID(DiscoveredDeviceElement elementToQuery, out byte cresnetId)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            cresnetId = 0;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;

            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                if (elementToQuery == null)
                {
                    Logger.Error(" ReportCresnetIdByTouchSettableID: element is null.");
                    return eCresnetDiscoveryReturnValues.InvalidParameter;
                }

                retVal = ReportCresnetIdByTouchSettableID(elementToQuery.TouchSettableId, out cresnetId);
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("ReportCresnetIdByTouchSettableID", ex);
                }
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }
        
        /// <summary>
        /// This API reports the cresnet Id of the specified control system.
        /// </summary>
        /// <param name="touchSettableIdForSpecificDevice">The specific control system to query cresnet of.</param>
        /// <param name="cresnetId">On successful completion of this command contains the cresnet id of the specified device.</param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public static eCresnetDiscoveryReturnValues ReportCresnetIdByTouchSettableID(uint touchSettableIdForSpecificDevice, out byte cresnetId)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            cresnetId = 0;
            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                //Issue a command!
                if (CrestronConsole.SendControlSystemCommand(string.Format("RPRTCRESNETIDBYPPN {0:X}", touchSettableIdForSpecificDevice), ref responseFromCommand))
                {
                    if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("ReportDevices - unable to issue an report cresnet. Error response is {0} \r\n", responseFromCommand));

                        return eCresnetDiscoveryReturnValues.NotSupported;
                    }

                    if (string.IsNullOrEmpty(responseFromCommand) == true) // nothing discovered?
                    {
                        return eCresnetDiscoveryReturnValues.Failure;
                    }
                    else if (responseFromCommand[0] == '\r')
                    {
                        return eCresnetDiscoveryReturnValues.Failure;
                    }
                    else
                    {
                        Char firstChar = responseFromCommand[0];

                        if (Char.IsControl(firstChar) == false)
                        {
                            if (InitialParametersClass.IsShowExtraDevEnabled)
                            {
                                Logger.Error("ReportCresnetIdByTouchSettableID - Unexpected response received. Response is {0}", responseFromCommand);
                            }
                            return eCresnetDiscoveryReturnValues.Failure;
                        }

                        if (firstChar != 0x2)
                        {
                            Logger.Error("ReportCresnetIdByTouchSettableID - Invalid control character received. Response is {0}", responseFromCommand);
                            return eCresnetDiscoveryReturnValues.Failure;
                        }

                        Int32 nIndex = responseFromCommand.IndexOfAny(new char[] { 'Y', 'N' });
                        if (nIndex == -1)
                        {
                            Logger.Error("ReportCresnetIdByTouchSettableID - Invalid response received. Response is {0}", responseFromCommand);
                            return eCresnetDiscoveryReturnValues.Failure;
                        }

                        responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);
                        responseFromCommand = responseFromCommand.TrimStart(new char[] { });

                        nIndex = responseFromCommand.IndexOf(' ');
                        if (nIndex == -1)
                        {
                            Logger.Error("ReportCresnetIdByTouchSettableID - Invalid response received.. Response is {0}", responseFromCommand);
                            return eCresnetDiscoveryReturnValues.Failure;
                        }

                        cresnetId = Convert.ToByte(responseFromCommand.Substring(0, nIndex), 16);

                        retVal = eCresnetDiscoveryReturnValues.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("ReportCresnetIdByTouchSettableID", ex);
                }
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }

        /// <summary>
        /// This API reports the touch settable ID (PPN) installed on the device with the specified cresnet Id.
        /// </summary>
        /// <param name="elementToQuery">The element to query touch settable ID of.</param>
        /// <param name="touchSettableID">On successful completion of this command contains the touch settable id of the specified cresnet device.</param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static eCresnetDiscoveryReturnValues ReportTouchSettableIDByCresnetId(DiscoveredDeviceElement elementToQuery, out uint touchSettableID)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            touchSettableID = 0;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;

            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                if (elementToQuery == null)
                {
                    Logger.Error(" ReportTouchSettableIDByCresnetId: element is null.");
                    return eCresnetDiscoveryReturnValues.InvalidParameter;
                }

                retVal = ReportTouchSettableIDByCresnetId(elementToQuery.CresnetId, out touchSettableID);
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("ReportTouchSettableIDByCresnetId", ex);
                }
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }

        /// <summary>
        /// This API reports the touch settable ID of the device with the specified cresnet Id.
        /// </summary>
        /// <param name="cresnetId">The specific cresnet Id to query touch settable ID of.</param>
        /// <param name="touchSettableID">On successful completion of this command contains the touch settable ID of the specified device.</param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public static eCresnetDiscoveryReturnValues ReportTouchSettableIDByCresnetId(byte cresnetId, out uint touchSettableID)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            touchSettableID = 0;
            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                if ((cresnetId < 0x3) || (cresnetId > 0xFE))
                {
                    Logger.Error(string.Format(" ReportTouchSettableIDByCresnetId: Invalid Cresnet Id {0:X} specified.", cresnetId));
                    return eCresnetDiscoveryReturnValues.InvalidParameter;
                }

                //Issue a command!
                if (CrestronConsole.SendControlSystemCommand(string.Format("RPRTPPNBYCRESNETID {0:X}", cresnetId), ref responseFromCommand))
                {
                    if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("ReportTouchSettableIDByCresnetId - unable to issue an report cresnet. Error response is {0} \r\n", responseFromCommand));

                        return eCresnetDiscoveryReturnValues.NotSupported;
                    }

                    if (string.IsNullOrEmpty(responseFromCommand) == true) // nothing discovered?
                    {
                        return eCresnetDiscoveryReturnValues.Failure;
                    }
                    else if (responseFromCommand[0] == '\r')
                    {
                        return eCresnetDiscoveryReturnValues.Failure;
                    }
                    else
                    {
                        Char firstChar = responseFromCommand[0];

                        if (Char.IsControl(firstChar) == false)
                        {
                            if (InitialParametersClass.IsShowExtraDevEnabled)
                            {
                                Logger.Error("ReportTouchSettableIDByCresnetId - Unexpected response received. Response is {0}", responseFromCommand);
                            }
                            return eCresnetDiscoveryReturnValues.Failure;
                        }

                        if (firstChar != 0x2)
                        {
                            Logger.Error("ReportTouchSettableIDByCresnetId - Invalid Control Character received. Response is {0}", responseFromCommand);
                            return eCresnetDiscoveryReturnValues.Failure;
                        }

                        responseFromCommand = responseFromCommand.Remove(0, 1);

                        Int32 nIndex = responseFromCommand.IndexOf(' ');
                        if (nIndex == -1)
                        {
                            Logger.Error("ReportTouchSettableIDByCresnetId - Invalid response received.. Response is {0}", responseFromCommand);
                            return eCresnetDiscoveryReturnValues.Failure;
                        }

                        string tsid = responseFromCommand.Substring(0, nIndex);
                        tsid = tsid.Trim();
                        touchSettableID = Convert.ToUInt32(tsid, 16);

                        retVal = eCresnetDiscoveryReturnValues.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("ReportTouchSettableIDByCresnetId", ex);
                }
            }
            finally
            {
                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }

        /// <summary>
        /// This API parses the response for users light by ppn.
        /// </summary>
        /// <returns></returns>
        private static List<DiscoveredDeviceElement> GrabResponseForUserLightByPPN()
        {
            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            byte cresnetId = 0;
            string deviceName = string.Empty;
            string version = string.Empty;
            string tsid = string.Empty;

            List<DiscoveredDeviceElement> elementsList = new List<DiscoveredDeviceElement>();

            try
            {
                //Issue command without grabbing a critical section.
                if (CrestronConsole.SendControlSystemCommand("REPORTUSERPPNTABLE", ref responseFromCommand))
                {
                    if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("GrabResponseForUserLightByPPN - unable to issue an report cresnet. Error response is {0} \r\n", responseFromCommand));

                        return null;
                    }

                    if (string.IsNullOrEmpty(responseFromCommand) == true) // nothing discovered?
                    {
                        Logger.Error("GrabResponseForUserLightByPPN - No response.");
                        return null;
                    }

                    //Loop and grab the results
                    while (responseFromCommand.Length > 0)
                    {
                        cresnetId = 0;
                        deviceName = string.Empty;
                        tsid = string.Empty;
                        version = string.Empty;

                        Char firstChar = responseFromCommand[0];

                        if (Char.IsControl(firstChar) == false)
                        {
                            Logger.Error("GrabResponseForUserLightByPPN - Unexpected character. String is {0}", responseFromCommand);
                            retVal = eCresnetDiscoveryReturnValues.Failure;

                            break;
                        }

                        if (firstChar == 0x4)
                        {
                            retVal = eCresnetDiscoveryReturnValues.Success;
                            break;
                        }
                        else
                        {
                            Int32 nIndex;
                            responseFromCommand = responseFromCommand.Remove(0, 1);

                            nIndex = responseFromCommand.IndexOf(' ');
                            if (nIndex == -1)
                            {
                                retVal = eCresnetDiscoveryReturnValues.Failure;
                                break;
                            }
                            tsid = responseFromCommand.Substring(0, nIndex);
                            tsid = tsid.Trim();
                            responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                            nIndex = responseFromCommand.IndexOf(' ');
                            if (nIndex == -1)
                            {
                                retVal = eCresnetDiscoveryReturnValues.Failure;
                                break;
                            }
                            responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                            nIndex = responseFromCommand.IndexOf(' ');
                            if (nIndex == -1)
                            {
                                retVal = eCresnetDiscoveryReturnValues.Failure;
                                break;
                            }
                            cresnetId = Convert.ToByte(responseFromCommand.Substring(0, nIndex), 16);
                            responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                            nIndex = responseFromCommand.IndexOf(' ');
                            if (nIndex == -1)
                            {
                                retVal = eCresnetDiscoveryReturnValues.Failure;
                                break;
                            }
                            responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                            nIndex = responseFromCommand.IndexOf('[');
                            if (nIndex == -1)
                            {
                                retVal = eCresnetDiscoveryReturnValues.Failure;
                                break;
                            }
                            deviceName = responseFromCommand.Substring(0, nIndex);
                            deviceName = deviceName.Trim();
                            responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                            nIndex = responseFromCommand.IndexOf(',');
                            if (nIndex == -1)
                            {
                                retVal = eCresnetDiscoveryReturnValues.Failure;
                                break;
                            }
                            version = responseFromCommand.Substring(0, nIndex);
                            version = version.Trim();
                            responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);

                            //We have finished processing the PPN discover line
                            DiscoveredDeviceElement newDevice = new DiscoveredDeviceElement(cresnetId, deviceName, Convert.ToUInt32(tsid, 16), version);
                            elementsList.Add(newDevice);

                            nIndex = responseFromCommand.IndexOf('\n');
                            if (nIndex == -1)
                            {
                                retVal = eCresnetDiscoveryReturnValues.Success;
                                break;
                            }

                            responseFromCommand = responseFromCommand.Remove(0, nIndex + 1);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;

                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Info(string.Format("{0:X}:{1}:{2}:{3}", cresnetId, deviceName, version, tsid));
                    Logger.Info(string.Format(" String at this point is {0} of length {1} ", responseFromCommand, responseFromCommand.Length));
                    Logger.Exception("DiscoverAlLDevices", ex);
                }
            }
            finally
            {
                if (retVal != eCresnetDiscoveryReturnValues.Success)
                {
                    elementsList.Clear();
                    elementsList = null;
                }
            }

            return elementsList;
        }
        
        /// <summary>
        /// This function is called in a thread pool thread once the list we get has been built.
        /// </summary>
        private static void UserSpecifiedPPNThreadPoolCallback(Object callbackObject)
        {
            List<DiscoveredDeviceElement> lstDiscoveredElements = callbackObject as List<DiscoveredDeviceElement>;

            try
            {
                if (m_pUserSpecifiedCallback != null)
                {
                    if (lstDiscoveredElements == null || lstDiscoveredElements.Count == 0)
                    {
                        m_pUserSpecifiedCallback(null);
                    }
                    else
                    {
                        m_pUserSpecifiedCallback(lstDiscoveredElements.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    Logger.Exception("UserSpecifiedPPNThreadPoolCallback:", ex);
                }
            }
        }
        /// <summary>
        /// This API gets the lists with the responses for the light by ppn.
        /// </summary>
        private static void CallBackFunctionForUserInitiatedLightByPPNResponses()
        {
            while (m_bStopLightNPollNotCalled == true)
            {
                try
                {
                    //Wait for the event.
                    CoreDLL.WaitForSingleObject(m_hPPNDeviceRespondedEvent, Timeout.Infinite);
                    //Get the list now.
                    List<DiscoveredDeviceElement> elementsList = GrabResponseForUserLightByPPN();
                    //Give it to the thread pool
                    if (elementsList == null)
                    {
                        CrestronThreadPool.QueueUserWorkItem(new WaitCallback(UserSpecifiedPPNThreadPoolCallback));
                    }
                    else
                    {
                        CrestronThreadPool.QueueUserWorkItem(new WaitCallback(UserSpecifiedPPNThreadPoolCallback), elementsList);
                    }
                }
                catch (Exception ex)
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        Logger.Exception("CallBackFunctionForUserInitiatedLightByPPNResponses:", ex);
                    }
                }
            }
        }
        /// <summary>
        /// This API forms the control system specific light by ppn command string. 
        /// </summary>
        /// <param name="callbackFunction"></param>
        /// <param name="touchSettableID"></param>
        /// <param name="bUseTSID"></param>
        /// <returns></returns>
        private static eCresnetDiscoveryReturnValues InternalUserInitiatedLightAndPoll(LightAndPollDeviceFunctionDelegate callbackFunction, uint touchSettableID, bool bUseTSID)
        {
            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                if (m_hHandleToThreadForResponse == null)
                {
                    //Start off with a null delegate!
                    m_pUserSpecifiedCallback = null;

                    //Create a system event
                    m_bStopLightNPollNotCalled = true;
                    m_hPPNDeviceRespondedEvent = CoreDLL.CreateEvent(IntPtr.Zero, false, false, "__USER_BASED_LIGHTBYPPN__");
                    if (m_hPPNDeviceRespondedEvent == IntPtr.Zero)
                    {
                        return eCresnetDiscoveryReturnValues.Failure;
                    }
                    //Fire up a thread to handle the events.
                    m_hHandleToThreadForResponse = new Thread(CallBackFunctionForUserInitiatedLightByPPNResponses);
                    m_hHandleToThreadForResponse.Name = "UserLightByPPNThreadHandler";
                    m_hHandleToThreadForResponse.Start();

                    if (bUseTSID == true)
                    {
                        //Finally issue the light by ppn.
                        if (CrestronConsole.SendControlSystemCommand(string.Format("LIGHTBYPPN {0:X} USERPROG", touchSettableID), ref responseFromCommand))
                        {
                            if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                            {
                                Logger.Error(string.Format("LightDeviceBySpecifiedTouchSettableId - unable to issue command. Error response is {0} \r\n", responseFromCommand));

                                return retVal = eCresnetDiscoveryReturnValues.NotSupported;
                            }

                            //Start of a single line response will be a character code for new line ('\r').
                            //Lieutenant responds with the character code for new line followed by 0x20. Right trim those.
                            if (responseFromCommand[0] == '\r') // nothing discovered!
                            {
                                retVal = eCresnetDiscoveryReturnValues.Success;
                            }
                        }
                    }
                    else
                    {
                        //Finally issue the light by ppn.
                        if (CrestronConsole.SendControlSystemCommand("LIGHTBYPPN ALL USERPROG", ref responseFromCommand))
                        {
                            if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                            {
                                Logger.Error(string.Format("LightDeviceBySpecifiedTouchSettableId - unable to issue command. Error response is {0} \r\n", responseFromCommand));

                                return retVal = eCresnetDiscoveryReturnValues.NotSupported;
                            }

                            //Start of a single line response will be a character code for new line ('\r').
                            //Lieutenant responds with the character code for new line followed by 0x20. Right trim those.
                            if (responseFromCommand[0] == '\r') // nothing discovered!
                            {
                                retVal = eCresnetDiscoveryReturnValues.Success;
                            }
                        }
                    }
                }
                else
                {
                    retVal = eCresnetDiscoveryReturnValues.InProgress;
                }

                //Add the user delegate (if passed in)
                m_pUserSpecifiedCallback += callbackFunction;
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;

                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("LightDeviceBySpecifiedTouchSettableId", ex);
                }
            }
            finally
            {
                if (retVal == eCresnetDiscoveryReturnValues.NotSupported)
                {
                    Close();
                }

                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }
        /// <summary>
        /// This function logs a specific element on all touch panel devices with touch settable id configured in control system along with a delegate so that application can 
        /// call whenever a device is discovered along with timeout.
        /// </summary>
        /// <param name="callbackFunction"></param>
        /// <returns></returns>
        public static eCresnetDiscoveryReturnValues LightAllDevices(LightAndPollDeviceFunctionDelegate callbackFunction)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            return InternalUserInitiatedLightAndPoll(callbackFunction, 0, false);
        }

        /// <summary>
        /// This API logs a specific element on a touch settable device and provides a mechanism for the application to be called as soon as the device is discovered along with timeout.
        /// </summary>
        /// <param name="touchSettableID">TouchSettableId of the device to log. If this touchSettableId is not installed in the system the call will time out.</param>
        /// <param name="callbackFunction">Function that will be called when a device is found or a timeout occurs.<listheader>- In the case of success the first parameter will be a valid value.
        /// - In the case of timeout the first parameter will be a null value and the second parameter will be []. - One the discover command has completed a "Click to Continue" button will be shown.
        /// - When the user presses/clicks on the continue button, the device will be taken out of log mode.</listheader>
        /// </param>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type..</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static eCresnetDiscoveryReturnValues LightDeviceBySpecifiedTouchSettableId(uint touchSettableID, LightAndPollDeviceFunctionDelegate callbackFunction)
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");

            return InternalUserInitiatedLightAndPoll(callbackFunction, touchSettableID, true);
        }

        /// <summary>
        /// This function stops any outstanding user initiated light and poll requests and closes off the system resources used during the last call.
        /// </summary>
        /// <returns>Returns from the eCresnetDiscoveryReturnValues enum type.</returns>
        public static eCresnetDiscoveryReturnValues StopLightAndPoll()
        {
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
                throw new System.NotSupportedException("Cresnet is not supported on this platform.");
            
            string responseFromCommand = String.Empty;
            eCresnetDiscoveryReturnValues retVal = eCresnetDiscoveryReturnValues.UnknownError;
            try
            {
                m_CresnetADOperationCriticalSection.Enter();

                //If the thread was never started, give up right here!
                if (m_hHandleToThreadForResponse == null)
                {
                    return retVal;
                }

                //StopLightByPPN
                if (CrestronConsole.SendControlSystemCommand("stoplightbyppn", ref responseFromCommand))
                {
                    if (responseFromCommand.StartsWith("Bad or") || responseFromCommand.StartsWith("ERROR:"))
                    {
                        Logger.Error(string.Format("StopLightAndPoll - unable to issue command. Error response is {0} \r\n", responseFromCommand));

                        return eCresnetDiscoveryReturnValues.NotSupported;
                    }

                    //Start of a single line response will be a character code for new line ('\r').
                    //Lieutenant responds with the character code for new line followed by 0x20. Right trim those.
                    if (responseFromCommand[0] == '\r') // nothing discovered!
                    {
                        retVal = eCresnetDiscoveryReturnValues.Success;
                    }                    
                }
            }
            catch (Exception ex)
            {
                retVal = eCresnetDiscoveryReturnValues.UnknownError;

                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Exception("StopLightAndPoll", ex);
                }
            }
            finally
            {
                Close();

                m_CresnetADOperationCriticalSection.Leave();
            }

            return retVal;
        }
       
        /// <summary>
        /// This function closes off the all system resources for the cresnet helper class.
        /// </summary>
        internal static void Close()
        {
            if (m_hHandleToThreadForResponse != null)
            {
                m_bStopLightNPollNotCalled = false;
                if (m_hPPNDeviceRespondedEvent != IntPtr.Zero)
                {
                    CoreDLL.EventModify(m_hPPNDeviceRespondedEvent, 3);
                    m_hHandleToThreadForResponse.Join();
                    m_hHandleToThreadForResponse = null;
                    CoreDLL.CloseHandle(m_hPPNDeviceRespondedEvent);
                    m_hPPNDeviceRespondedEvent = IntPtr.Zero;
                }
            }    
        }

    }
}
