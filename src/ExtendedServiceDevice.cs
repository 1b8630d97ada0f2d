/*
 * Represents one user-side endpoint of an extended service. The constructor registers it with
 * ExtendedServiceBackend under an ID, Connect binds it once to a service type, and SendString
 * sends text out through the backend. ReceiveEvent delivers the Online and String events that the
 * device group's pump thread passes in through UserNotify. IsOnline is written here and by the
 * group, SendString does nothing while it is false, and after Dispose both Connect and SendString
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.Infrastructure;
using System.Runtime.CompilerServices;

namespace Crestron.SimplSharp
{
    public class ExtendedServiceDevice
    {
        public uint ID { get; private set; }
        public eCrestronExtendedService Service { get; private set; }
        /// <summary>
        /// Written by Connect and Dispose, and by the device group when it notifies devices or
        /// takes them offline.
        /// </summary>
        public bool IsOnline { get; internal set; }
        private ExtendedServiceReceiveEventHandler receiveEventHandler;

        bool disposed;

        /// <summary>
        /// Both accessors are marked Synchronized, so concurrent adds and removes on one device are
        /// serialized.
        /// </summary>
        public event ExtendedServiceReceiveEventHandler ReceiveEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.receiveEventHandler = (ExtendedServiceReceiveEventHandler)Delegate.Combine(this.receiveEventHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.receiveEventHandler = (ExtendedServiceReceiveEventHandler)Delegate.Remove(this.receiveEventHandler, value);
            }
        }

        /// <summary>
        /// Binds the device to a service, only once per device. If another device in the same group
        /// already uses that service, its online state is copied. Otherwise the backend is told
        /// that a user connected and is asked whether the service is still active. When online, an
        /// Online event is raised on the caller's thread before Service is set.
        /// </summary>
        public void Connect(eCrestronExtendedService serviceAsked)
        {
            if (this.disposed)
            {
                throw new InvalidOperationException ("Connect(): Device is disposed!");
            }
            if (!ExtendedServiceBackend.ServiceSupported((uint)serviceAsked))
            {
                throw new ArgumentOutOfRangeException("Connect(): Invalid service type asked!");
            }
            try
            {
                ExtendedServiceDevGroup devGroup = ExtendedServiceBackend.FindDeviceGroupByID(this.ID);
                if (devGroup != null)
                {
                    if (this.Service == eCrestronExtendedService.NoServiceRegistered)
                    {
                        ExtendedServiceDevice firstAtServService = devGroup.Find1stDeviceByServiceType(serviceAsked);
                        if (firstAtServService != null)
                        {
                            this.IsOnline = firstAtServService.IsOnline;
                        }
                        if (!this.IsOnline)
                        {
                            ExtendedServiceBackend.SendStatus(this.ID, (uint)serviceAsked, EX_SERVICE_INTERFACE_STATUS_TYPES.USER_CONNECTED_IN_DEV_GROUP);
                            if (ExtendedServiceBackend.FindServiceFromActiveServiceList(this.ID, (uint)serviceAsked))
                            {
                                this.IsOnline = true;
                                if (InitialParametersClass.IsShowExtraEnabled)
                                {
                                    Logger.Notice(string.Format("ExtendedServiceDevice {0} Connected to still active service: {1}\r\n",
                                        this.ID, serviceAsked));
                                }
                            }
                        }
                        if (this.receiveEventHandler != null && this.IsOnline)
                        {
                            ExtendedServiceEventArgs args = new ExtendedServiceEventArgs(
                                eExtendedServiceEventType.Online,
                                serviceAsked,
                                0,
                                null,
                                false,
                                0,
                                CrestronStringEncoding.eEncodingUnknown);
                            this.receiveEventHandler(this, args);
                        }
                        this.Service = serviceAsked;
                    }
                    else
                    {
                        throw new InvalidOperationException(string.Format ("Connect(): Asked service {0} is already registered or connected. No need to connect again!", this.Service));
                    }
                }
                else
                {
                    throw new InvalidOperationException ("Connect(): Device not registered with the system yet!");
                }
            }
            catch (InvalidOperationException)
            {
                // The errors thrown above are InvalidOperationException, so they pass straight to
                // the caller; any other exception is swallowed and logged only when extra logging
                // is on.
                throw;
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error(string.Format("ExtendedServiceDevice {0} Got exception connecting: {1}\r\n", this.ID, e.ToString()));
                }
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so a removal on another thread between the null
        /// check and the call cannot leave a null delegate.
        /// </summary>
        internal void UserNotify(ExtendedServiceEventArgs arg)
        {
            ExtendedServiceReceiveEventHandler handler = this.receiveEventHandler;
            if (handler != null)
            {
                handler(this, arg);
            }
        }

        /// <summary>
        /// UTF-16 gives little-endian bytes via Encoding.Unicode; every other value, including
        /// UTF-8 and eEncodingUnknown, goes through the configured code page.
        /// </summary>
        private byte[] getBytes(string str, CrestronStringEncoding encoding)
        {
            byte[] bStr;
            if (encoding == CrestronStringEncoding.eEncodingUTF16)
            {
                bStr = Encoding.Unicode.GetBytes(str);
            }
            else
            {
                bStr = Encoding.GetEncoding(InitialParametersClass.CODE_PAGE_TO_USE).GetBytes (str);
            }
            return bStr;
        }

        /// <summary>
        /// The checks run in order. A disposed device throws, an offline one only logs and returns,
        /// and an unbound or unsupported service throws. Then the channel and length limits throw
        /// ArgumentOutOfRangeException. Send failures and backend exceptions are logged, never
        /// thrown.
        /// </summary>
        public void SendString(uint channel, string value, CrestronStringEncoding encoding)
        {
            if (this.disposed)
            {
                throw new InvalidOperationException ("SendString(): Device is disposed!");
            }

            if (!this.IsOnline)
            {
                Logger.Notice(string.Format("ExtendedServiceDevice {0} is not connected with extended service.\r\n", this.ID));
                return;
            }

            if (!ExtendedServiceBackend.ServiceSupported((uint)this.Service))
            {
                string error;
                if (this.Service == eCrestronExtendedService.NoServiceRegistered)
                {
                    error = string.Format("SendString(): No service is connected yet!\r\n");
                }
                else
                {
                    error = string.Format("SendString(): Service {0} is not supported!\r\n",
                        this.Service.ToString());
                }
                throw new InvalidOperationException(error);
            }
            if (channel > 65535)
            {
                throw new ArgumentOutOfRangeException(string.Format("ExtendedServiceDevice {0}: Channel number in SendString() is not valid.\r\n", this.ID));
            }
            // UTF-16 takes two bytes per char, so the limit is 32767 chars and a 40000-char string
            // (80000 bytes) is rejected; other encodings are limited by character count.
            if (encoding == CrestronStringEncoding.eEncodingUTF16 && (value.Length*2) > 65535)
            {
                throw new ArgumentOutOfRangeException(string.Format("ExtendedServiceDevice {0}: Value length in SendString() is not valid: {1}\r\n", this.ID, value.Length));
            }
            if (encoding != CrestronStringEncoding.eEncodingUTF16 && value.Length > 65535)
            {
                throw new ArgumentOutOfRangeException(string.Format("ExtendedServiceDevice {0}: Value length in SendString() is not valid.\r\n", this.ID));
            }

            try 
            {
                // Message type 3 matches the type the group uses for incoming strings.
                if (!ExtendedServiceBackend.SendData(this.ID, 
                    3, 
                    (uint) this.Service, 
                    channel, 
                    getBytes (value, encoding), 
                    encoding))
                {
                    Logger.Error(string.Format("ExtendedServiceDevice {0}: SendString() error.\r\n", this.ID));
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error(string.Format("ExtendedServiceDevice {0} SendString() Exception: {1}\r\n", this.ID, e.ToString()));
                }
            }
        }
        public void SendBool(uint channel, bool value)
        {
            throw new System.NotSupportedException();
        }
        public void SendUShort(uint channel, ushort value)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Registers with the backend before storing the ID. If registration throws, the exception
        /// is logged when enabled and rethrown, so no device is returned.
        /// </summary>
        public ExtendedServiceDevice(uint paramID)
        {
            this.IsOnline = false;
            this.Service = eCrestronExtendedService.NoServiceRegistered;
            this.disposed = false;
            try
            {
                ExtendedServiceBackend.AddDeviceByID(this, paramID);
                this.ID = paramID; // Save ID
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error(string.Format("ExtendedServiceDevice {0} Error creating the device: {1}\r\n", paramID, e.ToString()));
                }
                throw;
            }
        }

        /// <summary>
        /// Marks the device offline on every call, but only the first call detaches it from its
        /// group. Removing a group's last device makes the group report that it has no users.
        /// </summary>
        public void Dispose()
        {
            this.IsOnline = false;

            if (this.disposed)
            {
                return;
            }

            this.disposed = true;

            try 
            {
                ExtendedServiceDevGroup devGroup = ExtendedServiceBackend.FindDeviceGroupByID(this.ID);
                if (devGroup != null)
                {
                    if (devGroup.RemoveExServiceDevice (this))
                    {
                        GC.SuppressFinalize (this);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("ExtendedServiceDevice {0} Dispose got exception: {1}\r\n", this.ID, e.ToString()));
            }
        }
    }
}
