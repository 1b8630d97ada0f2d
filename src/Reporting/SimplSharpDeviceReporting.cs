/*
 * Publishes a device's state to JsonDb and, when a callback is given, delivers state pushed back
 * from JsonDb. SimplSharpDeviceReportingSupport holds state shared by the whole process: a
 * lock-guarded set of registered device UUIDs that rejects duplicates, and a cached program
 * location that selects the mode. The constructor registers the UUID and builds two envelopes for
 * the same location and UUID, one for the real payload and one with an empty object. The empty
 * envelope's JSON becomes the subscription key. SendUpdate writes the payload envelope, and
 * Dispose unregisters the UUID, writes the empty envelope and unsubscribes.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp.Reporting.Objects;
using EISC.UtilityClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.SimplSharp.Reporting
{
    internal static class SimplSharpDeviceReportingSupport
    {
        /// <summary>
        /// ProgramLocation is compared against this value to detect remote monitoring mode, and the
        /// value is assigned as the location whenever RoomId is empty.
        /// </summary>
        private const string _remoteMonitoringLocationString = "RemoteCCDProcessor";
        /// <summary>
        /// Set only by the reporting constructor in remote monitoring mode and otherwise left
        /// false. Every instance reads the one shared value to choose JSON paths and dispose
        /// behaviour.
        /// </summary>
        public static bool RunningOnVc4;

        /// <summary>
        /// A second registration of the same UUID throws ArgumentException. The finally block still
        /// releases the lock, so the exception reaches the reporting constructor before any of its
        /// fields are set.
        /// </summary>
        public static void AddDeviceUuid(string deviceUuid)
        {
            try
            {
                deviceTableCriticalSection.Enter();
                if (deviceUuidTable.ContainsKey(deviceUuid))
                {
                    throw new ArgumentException(string.Format("Reporting for device '{0}' is already present in this program.", deviceUuid), "deviceUuid");
                }
                deviceUuidTable.Add(deviceUuid, true);
            }
            finally
            {
                deviceTableCriticalSection.Leave();
            }
        }

        /// <summary>
        /// A null UUID is skipped, and removing a UUID that is not registered changes nothing. The
        /// lock is released only if the critical section has not been disposed.
        /// </summary>
        public static void RemoveDeviceUuid(string deviceUuid)
        {
            try
            {
                deviceTableCriticalSection.Enter();
                if (deviceUuid != null)
                {
                    deviceUuidTable.Remove(deviceUuid);
                }
            }
            finally
            {
                if (!deviceTableCriticalSection.Disposed)
                {
                    deviceTableCriticalSection.Leave();
                }
            }
        }

        /// <summary>
        /// True exactly when ProgramLocation resolved to the remote monitoring constant, which
        /// happens when RoomId is null or empty.
        /// </summary>
        public static bool RemoteMonitoringMode
        {
            get
            {
                return (ProgramLocation == _remoteMonitoringLocationString);
            }
        }



        static CCriticalSection deviceTableCriticalSection = new CCriticalSection();
        /// <summary>
        /// Ordinal comparison, so UUIDs that differ only by letter case count as different devices.
        /// The bool value only marks presence.
        /// </summary>
        static Dictionary<string, bool> deviceUuidTable = new Dictionary<string, bool>(StringComparer.Ordinal);

        private static string _programLocation;

        /// <summary>
        /// Computed on first read and cached after that. For example, an empty RoomId gives
        /// "RemoteCCDProcessor"; an appliance with ApplicationNumber 3 gives "Slot3"; any other
        /// platform uses RoomId itself.
        /// </summary>
        public static string ProgramLocation
        {
            get
            {
                if (_programLocation == null)
                {
                    if (String.IsNullOrEmpty(InitialParametersClass.RoomId))
                    {
                        _programLocation = _remoteMonitoringLocationString;
                    }
                    else if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Appliance)
                    {
                        _programLocation = String.Format("Slot{0}", InitialParametersClass.ApplicationNumber);
                    }
                    else
                    {
                        _programLocation = InitialParametersClass.RoomId;
                    }
                }
                return _programLocation;
            }
        }
    }

    /// <summary>
    /// T is the payload type stored under this device's UUID. Each instance owns one UUID for its
    /// lifetime, and the process-wide set allows only one live instance per UUID.
    /// </summary>
    public class SimplSharpDeviceReporting<T> : IDisposable
    {
        readonly DeviceTopLevel<EmptyDevice> _emptyDevice;
        readonly DeviceTopLevel<T> _reportingObject;
        readonly string _subscriptionString;

        /// <summary>
        /// Passed back unchanged as the first argument of every callback invocation.
        /// </summary>
        readonly object _usrObj;
        readonly DeviceReportingCallback<T> _userCallback;

        bool _disposed;

        void Log(string msg, params object[] objs)
        {
        }

        /// <summary>
        /// In remote monitoring mode programLocation stays null, so both envelopes use the
        /// ConnectedDevices.CcdDevices branch. Otherwise they use AncillaryDevices.DevicesPerGroup
        /// keyed by the location.
        /// </summary>
        public SimplSharpDeviceReporting(string deviceUuid, object userObject, DeviceReportingCallback<T> callbackForUpdates)
        {
            string programLocation = null;
            if (SimplSharpDeviceReportingSupport.RemoteMonitoringMode)
            {
                SimplSharpDeviceReportingSupport.RunningOnVc4 = (PlatformDeterminer.GetPlatformModel() == PlatformDeterminer.Platforms.Vc4);
            }
            else
            {
                programLocation = ProgramLocation;
            }
            SimplSharpDeviceReportingSupport.AddDeviceUuid(deviceUuid);
            DeviceUuid = deviceUuid;
            _usrObj = userObject;
            // Both envelopes are built from the same location and UUID, so their JSON paths match
            // and the empty one can identify the payload's slot.
            _reportingObject = new DeviceTopLevel<T>(new DeviceTopLevel<T>.ConstructorInfo(programLocation, deviceUuid));
            _emptyDevice = new DeviceTopLevel<EmptyDevice>(new DeviceTopLevel<EmptyDevice>.ConstructorInfo(programLocation, deviceUuid));

            if (String.IsNullOrEmpty(programLocation))
            {
                // EmptyDevice serializes as {} and a null Version is omitted. The key therefore
                // has the form
                // {"Device":{"ConnectedDevices":{"CcdDevices":{"DeviceList":{"<uuid>":{}}}}}}.
                _emptyDevice.Device.ConnectedDevices.CcdDevices.UpdateObject(new EmptyDevice());
                _emptyDevice.Device.ConnectedDevices.CcdDevices.Version = null;
            }
            else
            {
                _emptyDevice.Device.AncillaryDevices.UpdateObject(new EmptyDevice());
                _emptyDevice.Device.AncillaryDevices.Version = null;
            }

            if (callbackForUpdates != null)
            {
                _userCallback = callbackForUpdates;
                // Only remote monitoring off VC4 subscribes to the bare envelope and first reads
                // back any stored value. When that read succeeds, the callback receives the last
                // saved state before the subscription is made.
                if (SimplSharpDeviceReportingSupport.RemoteMonitoringMode && !SimplSharpDeviceReportingSupport.RunningOnVc4)
                {
                    // remote monitoring mode, ccd device
                    try
                    {
                        _subscriptionString = JsonConvert.SerializeObject(_emptyDevice);
                        JsonDb.eJsonDbResult fbValue;
                        var json = JsonDb.Get(_subscriptionString, out fbValue);
                        Log("Attempting to read back previous driver information: '{0}'", fbValue);

                        if (fbValue == JsonDb.eJsonDbResult.Success)
                        {
                            Log("Read back: \r\n{0}", json);
                            CrestronStoreCallbackHandler(json);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed read-back is only logged as a notice. Construction continues
                        // and the subscription is still attempted.
                        ErrorLog.Notice("Error reading back values for device '{0}' - {1}", deviceUuid, e.ToString());
                    }
                }
                else
                {
                    // non-remote monitoring mode, or running on vc4
                    var modifiedId = new JObject { { "Pending", JToken.FromObject(_emptyDevice) } };
                    // Wrapping the envelope under "Pending" makes the key match the "Pending"
                    // paths that the callback handler searches.
                    _subscriptionString = JsonConvert.SerializeObject(modifiedId);
                }

                // The key stays null only when serialization threw in the read-back branch. In
                // that case no subscription is made.
                if (_subscriptionString != null)
                {
                    JsonDb.Subscribe(_subscriptionString, CrestronStoreCallbackHandler);
                    Log("Object TO SubscribeTo: \r\n{0}", _subscriptionString);
                }
                else
                {
                    Log("Null subscription.");
                }

            }

            // Called on every construction, whether or not a callback was supplied.
            JsonDb.IgnoreOwnSets(true);
        }

        /// <summary>
        /// Parses the pushed JSON along the path that matches the current mode. The path must
        /// mirror the envelope shapes in DeviceTopLevel. A missing segment yields a null token, and
        /// indexing into it or converting it throws, so the data is logged and the callback is
        /// skipped.
        /// </summary>
        void CrestronStoreCallbackHandler(string json)
        {
            T deviceObject;
            try
            {
                var search = JObject.Parse(json);
                JToken token;
                if (SimplSharpDeviceReportingSupport.RemoteMonitoringMode)
                {
                    if (SimplSharpDeviceReportingSupport.RunningOnVc4)
                    {
                        token = search["Pending"]["Device"]["ConnectedDevices"]["CcdDevices"]["DeviceList"][DeviceUuid];
                    }
                    else
                    {
                        token = search["Device"]["ConnectedDevices"]["CcdDevices"]["DeviceList"][DeviceUuid];
                    }
                }
                else
                {
                    token = search["Pending"]["Device"]["AncillaryDevices"]["DevicesPerGroup"][ProgramLocation][DeviceUuid];
                }

                deviceObject = token.ToObject<T>();
                Log("-------Parsed: {0}", token);
            }
            catch (Exception)
            {
                ErrorLog.Error("Unable to read subscription data from JsonDb: {0}", json);
                return;
            }

            // A failure inside the user callback is logged and not rethrown, so it cannot
            // propagate back into the store's delivery call.
            try
            {
                _userCallback.Invoke(_usrObj, deviceObject);
            }
            catch (Exception e)
            {
                ErrorLog.Error("Exception in user callback of '{0}' : {1}", this, e.ToString());
            }
        }

        /// <summary>
        /// A null AncillaryDevices means the envelope was built without a location, that is, in
        /// remote monitoring mode. For location "Slot3", the data written has the form
        /// {"Device":{"AncillaryDevices":{"DevicesPerGroup":{"Slot3":{"&lt;uuid&gt;":{...}}},"Version":"2.0.0"}}}.
        /// </summary>
        public void SendUpdate(T deviceUpdateObject)
        {
            if (_reportingObject.Device.AncillaryDevices == null)
            {
                _reportingObject.Device.ConnectedDevices.CcdDevices.UpdateObject(deviceUpdateObject);
            }
            else
            {
                _reportingObject.Device.AncillaryDevices.UpdateObject(deviceUpdateObject);
            }
            var json = JsonConvert.SerializeObject(_reportingObject);
            JsonDb.Set(json);
            Log("Object TO SEND: \r\n{0}", json);
        }

        public string DeviceUuid { get; private set; }

        public override string ToString()
        {
            return String.Format("SimplSharpDeviceReporting for '{0}'", DeviceUuid);
        }

        /// <summary>
        /// In remote monitoring on VC4 this passes false, so the clearing write is skipped and only
        /// unregistering and unsubscribing happen.
        /// </summary>
        public void Dispose()
        {
            if (SimplSharpDeviceReportingSupport.RemoteMonitoringMode)
            {
                Dispose(!SimplSharpDeviceReportingSupport.RunningOnVc4);
            }
            else
            {
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose, or the finalizer after an explicit Dispose, do
            // nothing.
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            try
            {
                SimplSharpDeviceReportingSupport.RemoveDeviceUuid(DeviceUuid);
                // After removal, ToString and any later callback path lookup use an empty UUID.
                DeviceUuid = String.Empty;
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception("Error on dispose: ", e);
                }
            }

            try
            {
                // Writing the empty envelope stores {} in this device's slot, without a Version,
                // in place of the last payload.
                if (disposing)
                {
                    // send update to delete the object.
                    var json = JsonConvert.SerializeObject(_emptyDevice);
                    JsonDb.Set(json);
                    Log("Dispose Object TO Send: \r\n{0}", json);
                }

                // Runs whether or not disposing is true. Any exception from this step is written
                // to the log only when IsShowExtraEnabled is set.
                JsonDb.Unsubscribe(_subscriptionString);
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception("Error on dispose unsub: ", e);
                }
            }
        }

        /// <summary>
        /// The finalizer passes false, so it still unregisters the UUID and unsubscribes but never
        /// writes the empty envelope.
        /// </summary>
        ~SimplSharpDeviceReporting()
        {
            Dispose(false);
        }




        private class EmptyDevice
        {
            // ReSharper disable EmptyConstructor
            // this is here so that the serializer will correctly fill it out into json as '{}'
            public EmptyDevice()
            {
            }
        }



        /// <summary>
        /// Shared by all closed generic types; reads the single cached value from
        /// SimplSharpDeviceReportingSupport.
        /// </summary>
        public static string ProgramLocation
        {
            get
            {
                return SimplSharpDeviceReportingSupport.ProgramLocation;
            }
        }
    }
}
