/*
 * Holds network and product flags that are passed in once at construction and read by other code;
 * only the residential state can change afterwards.
 */
using Crestron.Infrastructure;

namespace Crestron.SimplSharp
{
    public class SystemSettingsStorage
    {
        public readonly bool IsolationNetworkModeActive;
        public readonly bool KeepAliveEnabled;
        readonly int CrestronProductType;
        readonly bool _isResidential;
        bool _isRunningResidentialProgram;

        internal readonly bool DoCheckForIPAddressBlocking;

        /// <summary>
        /// True if the object was built as residential or once ResidentialApplicationStarted has
        /// run. Nothing in this class sets it back to false.
        /// </summary>
        public bool IsResidential { get { return _isResidential || _isRunningResidentialProgram; } }
        
        internal void ResidentialApplicationStarted() { _isRunningResidentialProgram = true; }
        public SystemSettingsStorage(bool paramIsolationNetworkModeActive, bool paramKeepAliveEnabled,
                                        bool paramDoCheckForIPAddressBlocking, int paramCrestronProductType, bool paramIsResidential)
        {
            IsolationNetworkModeActive = paramIsolationNetworkModeActive;
            KeepAliveEnabled = paramKeepAliveEnabled;
            CrestronProductType = paramCrestronProductType;
            _isResidential = paramIsResidential;
            DoCheckForIPAddressBlocking = paramDoCheckForIPAddressBlocking;
        }
    }
}
