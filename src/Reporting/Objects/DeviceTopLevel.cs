/*
 * Defines the nested envelope that is serialized to JSON for the store. DeviceTopLevel holds one
 * DeviceObj, and DeviceObj fills exactly one branch depending on whether a program name was given.
 * Without a name the branch is ConnectedDevices.CcdDevices.DeviceList[uuid]; with a name it is
 * AncillaryDevices.DevicesPerGroup[program][uuid]. The other branch stays null and is left out of
 * the JSON. Each branch copies the UUID and program name from ConstructorInfo, so UpdateObject,
 * GetValue and Clear always address that one slot.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Crestron.SimplSharp.Reporting.Objects
{
    class DeviceTopLevel<T>
    {
        public readonly DeviceObj Device;

        public DeviceTopLevel(ConstructorInfo constructInfo)
        {
            Device = new DeviceObj(constructInfo);
        }

        public class DeviceObj
        {
            /// <summary>
            /// Ignoring nulls drops the unused branch from the output, so the JSON contains only
            /// the one path that was built.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            // ReSharper disable once MemberHidesStaticFromOuterClass
            public readonly AncillaryDevicesObject AncillaryDevices;
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public readonly ConnectedDevicesObject ConnectedDevices;

            public DeviceObj(ConstructorInfo constructInfo)
            {
                // A null or empty program name selects the connected-devices branch. Any other
                // name selects the per-program branch.
                if (String.IsNullOrEmpty(constructInfo.ProgramName))
                {
                    ConnectedDevices = new ConnectedDevicesObject(constructInfo);
                }
                else
                {
                    AncillaryDevices = new AncillaryDevicesObject(constructInfo);
                }
            }

            public class ConnectedDevicesObject
            {
                public readonly CcdDevicesObject CcdDevices;

                public ConnectedDevicesObject(ConstructorInfo constructInfo)
                {
                    CcdDevices = new CcdDevicesObject(constructInfo);
                }

                public class CcdDevicesObject
                {
                    /// <summary>
                    /// Defaults to "2.0.0". Setting it to null removes it from the JSON, as the
                    /// empty envelope does.
                    /// </summary>
                    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                    // ReSharper disable once InconsistentNaming
                    public String Version = "2.0.0";
                    /// <summary>
                    /// Private, so it is not part of the serialized JSON; Json.NET writes only
                    /// public members by default. It only tells the methods which key to use.
                    /// </summary>
                    readonly string _deviceUuid;

                    /// <summary>
                    /// Public, so it is serialized. UpdateObject recreates it if it has been
                    /// replaced with null.
                    /// </summary>
                    public Dictionary<string, T> DeviceList;

                    public CcdDevicesObject(ConstructorInfo constructInfo)
                    {
                        DeviceList = new Dictionary<string, T>();
                        _deviceUuid = constructInfo.DeviceUuid;
                    }

                    /// <summary>
                    /// Overwrites any earlier value under this instance's UUID, so the list holds
                    /// at most this one key.
                    /// </summary>
                    public void UpdateObject(T newValue)
                    {
                        if (DeviceList == null)
                        {
                            DeviceList = new Dictionary<string, T>();
                        }
                        DeviceList[_deviceUuid] = newValue;
                    }

                    /// <summary>
                    /// Returns default(T) when the list is null or the UUID has no entry.
                    /// </summary>
                    public T GetValue()
                    {
                        if (DeviceList == null)
                        {
                            return default(T);
                        }
                        T value;
                        if (DeviceList.TryGetValue(_deviceUuid, out value))
                        {
                            return value;
                        }
                        return default(T);
                    }

                    public void Clear()
                    {
                        if (DeviceList == null)
                        {
                            DeviceList = new Dictionary<string, T>();
                        }
                        DeviceList[_deviceUuid] = default(T);
                    }
                }
            }

            public class AncillaryDevicesObject
            {
                public readonly Dictionary<string, Dictionary<string, T>> DevicesPerGroup;
                [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
                public String Version = "2.0.0";

                readonly string _deviceUuid;
                readonly string _programName;

                /// <summary>
                /// A null program name throws InvalidOperationException. DeviceObj only reaches
                /// this constructor with a non-empty name.
                /// </summary>
                public AncillaryDevicesObject(ConstructorInfo constructInfo)
                {
                    DevicesPerGroup = new Dictionary<string, Dictionary<string, T>>();
                    if (constructInfo.ProgramName == null)
                    {
                        throw new InvalidOperationException("Missing program name");
                    }
                    _programName = constructInfo.ProgramName;
                    _deviceUuid = constructInfo.DeviceUuid;
                }

                /// <summary>
                /// Creates the inner dictionary on first use. For program "Slot3" and UUID "abc",
                /// the value ends up at DevicesPerGroup["Slot3"]["abc"].
                /// </summary>
                public void UpdateObject(T newValue)
                {
                    Dictionary<string, T> perProgram = null;
                    if (!DevicesPerGroup.TryGetValue(_programName, out perProgram))
                    {
                        perProgram = new Dictionary<string, T>();
                        DevicesPerGroup.Add(_programName, perProgram);
                    }
                    perProgram[_deviceUuid] = newValue;
                }
                
                /// <summary>
                /// Returns default(T) if either the program level or the UUID level is missing.
                /// </summary>
                public T GetValue()
                {
                    Dictionary<string, T> perProgram = null;
                    if (DevicesPerGroup.TryGetValue(_programName, out perProgram))
                    {
                        T value;
                        if (perProgram.TryGetValue(_deviceUuid, out value))
                        {
                            return value;
                        }
                    }
                    return default(T);
                }

                /// <summary>
                /// Works like UpdateObject but stores default(T), so the slot stays present with an
                /// empty value.
                /// </summary>
                public void Clear()
                {
                    Dictionary<string, T> perProgram = null;
                    if (!DevicesPerGroup.TryGetValue(_programName, out perProgram))
                    {
                        perProgram = new Dictionary<string, T>();
                        DevicesPerGroup.Add(_programName, perProgram);
                    }
                    perProgram[_deviceUuid] = default(T);
                }
            }
        }

        /// <summary>
        /// The constructor takes the location first and the UUID second, and the location becomes
        /// ProgramName.
        /// </summary>
        internal class ConstructorInfo
        {
            public readonly string DeviceUuid;
            public readonly string ProgramName;

            public ConstructorInfo(string programLocation, string deviceUuid)
            {
                ProgramName = programLocation;
                DeviceUuid = deviceUuid;
            }


        }
    }
}
