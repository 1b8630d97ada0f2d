/*
 * Gathers the runtime's startup parameters into static state. The static constructor detects the
 * platform and reads the security mode, product name, firmware version, registry settings and
 * Ethernet counts, then builds SystemSettings; any exception it raises is discarded.
 * ReadInInitialParameters runs later, once per process, with the application number. It loads the
 * show-extra flags, the remote syslog state and per-application data such as friendly name, room,
 * program directory and coordinates. Most getters just expose fields these two passes fill, and
 * ProgramDirectory, ResolveHostName and the external interface count each take effect only once.
 */
using System;
using System.Runtime.InteropServices;
using Crestron.Console;
using Crestron.Infrastructure;
using Crestron.Infrastructure.Linux;
using System.Net;
using Crestron.Ipv6;
using System.Text;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Represent a class that holds the initial parameters that the CVM Framework throw at the C#
    /// program.  This class runs before PreInitialize and will hold the Logic Engine parameters.
    /// </summary>
    public static class InitialParametersClass
    {
        /// <summary>
        /// Platform codes: NA is 0 and PLATFORM_WIN_CE is 1, and the rest count up from there, so
        /// PLATFORM_MERCURY_DGE is 2 and PLATFORM_LINUX_CS_ON_PC is 7. m_eWhichPlatform holds one
        /// of these values and drives HwConfigFilePath and the IsPlatform helpers.
        /// </summary>
        internal enum Platforms
        {
            /// <summary>
            /// not applicable
            /// </summary>
            NA =0,

            /// <summary>
            /// Windows CE platform
            /// </summary>
            PLATFORM_WIN_CE=1,

            /// <summary>
            /// Mercury DGE (64-bit Android)
            /// </summary>
            PLATFORM_MERCURY_DGE,

            /// <summary>
            /// Linux CS (Linux Mono)
            /// Open source extended services are supported on this platform
            /// </summary>
            PLATFORM_LINUX_CS,

            /// <summary>
            /// Linux CSTP (Linux Mono)
            /// Open source extended services are supported on this platform
            /// </summary>
            PLATFORM_LINUX_CSTP,

            /// <summary>
            /// Android
            /// </summary>
            PLATFORM_ANDROID,

            /// <summary>
            /// Linux, Net (x86)
            /// Open source extended services are supported on this platform
            /// </summary>
            PLATFORM_LINUX,

            /// <summary>
            /// Linux CS (Linux Mono and running on a PC)
            /// Do not use this enum in SIMPL. It will be removed in a future release
            /// </summary>
            PLATFORM_LINUX_CS_ON_PC
        };


        internal const int CODE_PAGE_TO_USE = 28591;

        /// <summary>
        /// Fallback coordinates written to CrestronEnvironment when the registry lacks them or, on
        /// PC, holds text that does not parse.
        /// </summary>
        private const double DefaultLongitude = -73.933333;
        private const double DefaultLatitude = 41;

        /// <summary>
        /// Created at the end of the static constructor from the isolation, keep-alive, IPv6,
        /// product-type and residential values it gathers; stays null if an earlier step throws,
        /// because that exception is discarded.
        /// </summary>
        public static SystemSettingsStorage SystemSettings;

        /// <summary>
        /// Type.GetType returns null when the type cannot be resolved, so this is non-null only
        /// under a runtime that defines Mono.Runtime.
        /// </summary>
        private static System.Type monoRunTime = System.Type.GetType("Mono.Runtime");

        /// <summary>
        /// Stays NA until GetPlatformModel runs; ReadInPlatformModel reuses any non-NA value
        /// instead of asking PlatformDeterminer again.
        /// </summary>
        private static Platforms m_eWhichPlatform = Platforms.NA;

        /// <summary>
        /// Set the first time the native IPv6 query throws, after which IsIPv6Enabled answers false
        /// without calling it again.
        /// </summary>
        private static bool _ipv6StateSupportMissing = false;

        /// <summary>
        /// Turned on by the static constructor only on Mono when the firmware version is at least
        /// 1.500.0013.
        /// </summary>
        internal static bool bDoAuditLogPrinting = false;

        /// <summary>
        /// The second adapter's ETHERNET_ADAPTERS enum value
        /// </summary>
        internal static EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS m_eEnumForSecondAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;

        /// <summary>
        /// Filled by ReadInInitialParameters from GlobalSystemType; false until that runs.
        /// </summary>
        internal static bool m_bIsSystemProdigy;

        /// <summary>
        /// m_sControllerPromptName
        /// </summary>
        internal static string m_sControllerPromptName;

        /// <summary>
        /// Backing value for ApplicationNumber, used only when the AppUtils get or set call throws.
        /// </summary>
        private static uint m_uiAppNumber = 0;

        internal static bool InShipWith = false;

        internal static System.Version m_FirmwareVersionAsVersion;

        /// <summary>
        /// Parses to major 1, minor 503, build 0.
        /// </summary>
        internal static System.Version min150300AsReqdVersion = new System.Version("1.503.0000");

        internal static uint m_iNumRemovableDrives;

        /// <summary>
        /// Starts as the native interface total and, when a router is present, is replaced by the
        /// external plus internal device counts.
        /// </summary>
        internal static int m_iNumberOfEthernetInterfaces;

        /// <summary>
        /// Set from the native external device count in the static constructor; the public setter
        /// can change it only while it is still zero.
        /// </summary>
        internal static uint m_iNumExternalEthernetInterfaces;

        /// <summary>
        /// Guards ProgramDirectory so its setter succeeds once; a second assignment throws.
        /// </summary>
        private static bool m_bProgramDirectorySet = false;

        private static StringBuilder m_sProgramDirectory;

        /// <summary>
        /// Makes ReadInInitialParameters a one-time call; later calls return at once.
        /// </summary>
        private static bool m_bCalledOnce = false;

        /// <summary>
        /// Read from the RouterPresent registry value; gates the external interface setter and the
        /// interface count sum.
        /// </summary>
        private static bool bIsRouterPresent = false;

        /// <summary>
        /// Set when bit 0x1 of the watchdog security mode is on.
        /// </summary>
        internal static bool m_bInGovtSecureMode = false;

        /// <summary>
        /// Set when bit 0x2 or bit 0x4 of the watchdog security mode is on.
        /// </summary>
        internal static bool m_bInForcedAuthMode = false;

        /// <summary>
        /// Created by InitializeCommandProcessor and passed by reflection to the console's
        /// InitializeConsole.
        /// </summary>
        internal static CrestronConsoleSupportClass consoleSupportObject;

        /// <summary>
        /// Friendly name
        /// </summary>        
        internal static string m_sFriendlyName;

        /// <summary>
        /// Check if system is a non-production system. Will return false on a system that is in production environment.
        /// </summary>
        public static bool IsShowExtraEnabled { get; internal set; }

        /// <summary>
        /// Check if system is a non-production system in development mode.
        /// </summary>
        public static bool IsShowExtraDevEnabled { get; internal set; }

        /// <summary>
        /// Queue sizes read from the registry in the static constructor, 400 when the value is
        /// absent and 0 when the System key itself is missing.
        /// </summary>
        internal static int m_iExServiceCipToAppMsgQSize;

        internal static int m_iExServiceAppToCipMsgQSize;

        /// <summary>
        /// Optional hook run by ShutdownPython when it is assigned.
        /// </summary>
        internal static Action PythonExit;

        /// <summary>
        /// True when the current process's ToString text contains remoteccd; only then does
        /// PathAdjustment rewrite paths.
        /// </summary>
        private static bool _remoteCcdProcess;

        /// <summary>
        /// Text of ProgramDirectory cached on the first PathAdjustment call after a directory
        /// exists; it is not refreshed afterwards.
        /// </summary>
        private static string _programDirectoryAsString;

        /// <summary>
        /// Backing field for ResolveHostName; once non-null it keeps its first value.
        /// </summary>
        private static ResolveHostNameFunctionDelegate m_ResolveHostName;

        /// <summary>
        /// Native query used by UpdateRemoteSysLogStatus on Linux CS; any nonzero result means
        /// remote syslog is enabled.
        /// </summary>
        [DllImport("LinuxUtil", EntryPoint = "getRSysLogEnabled")]
        private static extern ushort getRSysLogEnabled();

        /// <summary>
        /// Read from the Authentication registry value, false when absent; stays false when the
        /// System key is missing.
        /// </summary>
        public static bool IsAuthenticationEnabled { get; internal set; }

        private static bool checkIpV6State()
        {
            return Ipv6NativeInterface.IsEnabled;
        }
        /// <summary>
        /// Whether IPv6 is enabled
        /// </summary>
        public static bool IsIPv6Enabled
        {
            get
            {
                // Any exception from the native check is treated as IPv6 disabled and remembered
                // in _ipv6StateSupportMissing.
                try
                {
                    if (_ipv6StateSupportMissing)
                    {
                        return false;
                    }

                    return checkIpV6State();
                }
                catch
                {
                    _ipv6StateSupportMissing = true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns IPAddress.IPv6Any or IPAddress.Any, depending on IPv6 network support
        /// </summary>
        public static IPAddress AnyAddress
        {
            get
            {
                // Gives listeners the wildcard address of the active family: IPv6Any when IPv6 is
                // on, otherwise the IPv4 Any address.
                return IsIPv6Enabled ? IPAddress.IPv6Any : IPAddress.Any;
            }
        }

        /// <summary>
        /// Absolute path to hwConfig.ini
        /// </summary>
        internal static string HwConfigFilePath
        {
            get
            {
                string configFileAbsolutePath;

                // With '/' as separator, Mercury DGE and Android give /bin/hwConfig.ini and the
                // Linux platforms /dev/shm/hwConfig.ini; NA, Windows CE and any other value use
                // the fixed backslash path.
                switch (m_eWhichPlatform)
                {
                    case Platforms.PLATFORM_MERCURY_DGE:
                    case Platforms.PLATFORM_ANDROID:
                        configFileAbsolutePath = string.Format("{0}bin{0}hwConfig.ini", System.IO.Path.DirectorySeparatorChar);
                        break;
                    case Platforms.PLATFORM_LINUX_CS:
                    case Platforms.PLATFORM_LINUX_CSTP:
                    case Platforms.PLATFORM_LINUX:
                    case Platforms.PLATFORM_LINUX_CS_ON_PC:
                        configFileAbsolutePath = string.Format("{0}dev{0}shm{0}hwConfig.ini", System.IO.Path.DirectorySeparatorChar);
                        break;
                    case Platforms.NA:
                    case Platforms.PLATFORM_WIN_CE:
                    default:
                        configFileAbsolutePath = ("\\Sys\\hwConfig.ini");
                        break;
                }

                return configFileAbsolutePath;
            }
        }

        internal static bool IsPlatformPc()
        {
            return m_eWhichPlatform == Platforms.PLATFORM_LINUX_CS_ON_PC;
        }

        internal static bool IsPlatformWindowsCe()
        {
            return m_eWhichPlatform == Platforms.PLATFORM_WIN_CE;
        }

        internal static bool IsPlatformLinuxCS()
        {
            return m_eWhichPlatform == Platforms.PLATFORM_LINUX_CS;
        }

        internal static bool IsPlatformMercuryDGE()
        {
            return m_eWhichPlatform == Platforms.PLATFORM_MERCURY_DGE;
        }

        internal static bool IsRunningOnMonoOrDotNet()
        {
            // True only when Mono.Runtime resolved; the runtime is tested in no other way.
            return monoRunTime != null;
        }

        internal static int SocketPollTimeout
        {
            get { return MonoSupport.SocketWritePollTimeout; }
        }

        /// <summary>
        /// Set from MulticastTimeToLive in the registry, 2 when the value is absent and 0 when the
        /// System key is missing.
        /// </summary>
        public static int m_iMulticastTimeToLive { get; private set; }

        public static bool IsSystemProdigy
        {
            get
            {
                return m_bIsSystemProdigy;
            }
        }

        /// <summary>
        /// Controller prompt name
        /// </summary>
        public static string ControllerPromptName
        {
            get
            {
                return m_sControllerPromptName;
            }
        }

        private static uint GetAppNumber()
        {
            return AppUtils.GetAppNumber();
        }

        private static void SetAppNumber(uint appNumber)
        {
            AppUtils.SetAppNumber(appNumber);
        }

        /// <summary>
        /// Application number.
        /// </summary>        
        public static uint ApplicationNumber
        {
            get
            {
                // Prefers the value held by AppUtils; if that call throws, the locally kept
                // m_uiAppNumber is returned instead.
                try
                {
                    return GetAppNumber();
                }
                catch
                {
                    return m_uiAppNumber;
                }
            }

            // Private: only SetInitialParametersForAutoUpdateInterface and ReadInInitialParameters
            // assign it, and the value falls back to m_uiAppNumber when AppUtils throws.
            private set
            {
                try
                {
                    SetAppNumber(value);
                }
                catch
                {
                    m_uiAppNumber = value;
                }
            }
        }

        public static string ProgramIDTag
        {
            get
            {
                // Lazily loads the friendly name on first read; as long as the name stays null or
                // empty, every access repeats the registry read.
                if (String.IsNullOrEmpty(m_sFriendlyName))
                {
                    ReadApplicationInformationFromRegistry(ApplicationNumber);
                }
                return m_sFriendlyName;
            }
        }

        /// <summary>
        /// Returns the name of the room that the instance of the module is currently running in.
        /// </summary>
        public static string RoomId {get; private set;}

        /// <summary>
        /// Returns the name of the room that the instance of the module is currently running in.
        /// </summary>
        public static string RoomName {get; private set;}

        /// <summary>
        /// Returns the current firmware version.
        /// </summary>
        public static string FirmwareVersion {get; private set;}

        /// <summary>
        /// Returns the Number of Removeable Drives
        /// </summary>
        public static uint NumberOfRemovableDrives
        {
            get
            {
                return m_iNumRemovableDrives;
            }
        }

        /// <summary>
        /// Returns the number of Ethernet interfaces in all cases. 
        /// </summary>        
        public static int NumberOfEthernetInterfaces
        {
            get
            {
                return m_iNumberOfEthernetInterfaces;
            }
        }

        /// <summary>
        /// Gets and sets the number of external Ethernet interfaces.
        /// </summary>        
        public static uint NumberOfExternalEthernetInterfaces
        {
            get
            {
                return m_iNumExternalEthernetInterfaces;
            }

            set
            {
                // Allowed only when a router is present; otherwise NotSupportedException.
                if (!bIsRouterPresent)
                {
                    throw new NotSupportedException();
                }

                // Write-once: succeeds only while the count is zero, else
                // UnauthorizedAccessException. Because the static constructor stores the native
                // external count, a later set succeeds only if that count was zero.
                if (m_iNumExternalEthernetInterfaces == 0)
                {
                    m_iNumExternalEthernetInterfaces = value;
                    return;
                }

                throw new UnauthorizedAccessException();
            }
        }

        public static StringBuilder ProgramDirectory
        {
            get
            {
                return m_sProgramDirectory;
            }
            set
            {
                // One-time set: a second assignment throws InvalidOperationException, even with
                // the same value.
                if (m_bProgramDirectorySet)
                {
                    throw new InvalidOperationException("Not Supported");
                }
                else
                {
                    m_bProgramDirectorySet = true;

                    m_sProgramDirectory = value;
                    // Off Windows CE the process working directory follows the program directory;
                    // a MissingMethodException from that call is ignored, leaving only the stored
                    // value.
                    if (!IsPlatformWindowsCe())
                    {
                        try
                        {
                            SetCurrentDirectory(value.ToString());
                        }
                        catch (MissingMethodException){ }
                    }
                }
            }
        }

        internal static void SetCurrentDirectory(string dir)
        {
            FileUtils.SetCurrentDirectory(dir);
        }

        /// <summary>
        /// Returns TRUE if a router is present, FALSE otherwise.
        /// </summary>
        public static bool IsRouterPresent
        {
            get
            {
                return bIsRouterPresent;
            }
        }

        /// <summary>
        /// Returns the max message queue size from CIP Stack to app as configured in router
        /// </summary>
        public static int ExServiceCipToAppMsgQSize
        {
            get
            {
                return m_iExServiceCipToAppMsgQSize;
            }
        }


        /// <summary>
        /// Returns the max message queue size from app to CIP Stack as configured in router
        /// </summary>
        public static int ExServiceAppToCipMsgQSize
        {
            get
            {
                return m_iExServiceAppToCipMsgQSize;
            }
        }

        /// <summary>
        /// Marks the environment as SIMPL and wraps the two delegates in a console support object.
        /// It then hands that object to CrestronConsole's non-public static InitializeConsole by
        /// reflection, throwing before any invoke if the method is not found.
        /// </summary>
        private static void InitializeCommandProcessor(CrestronPrintDelegate printDelegateParam, CrestronSimplSharpConsoleAccessDelegate consoleAccessDelegateParam)
        {
            CrestronEnvironment._SimplEnvironment = eRuntimeEnvironment.SIMPL;
            consoleSupportObject = new CrestronConsoleSupportClass(printDelegateParam, consoleAccessDelegateParam);

            var methodInfo = typeof(CrestronConsole).GetMethod("InitializeConsole", System.Reflection.BindingFlags.NonPublic |
                                                                                    System.Reflection.BindingFlags.Static);
            if (methodInfo == null)
            {
                throw new Exception("Unable to initialize console");
            }

            methodInfo.Invoke(null, new object[] { consoleSupportObject });
        }

        /// <summary>
        /// Runs the PythonExit hook if one is assigned; does nothing otherwise.
        /// </summary>
        internal static void ShutdownPython()
        {
            if (PythonExit != null)
            {
                PythonExit();
            }
        }

        /// <summary>
        /// Sets the app number and friendly name directly; when friendlyName is non-empty, a later
        /// ProgramIDTag read returns it without touching the registry.
        /// </summary>
        internal static void SetInitialParametersForAutoUpdateInterface(uint appNumber, string friendlyName)
        {
            ApplicationNumber = appNumber;
            m_sFriendlyName = friendlyName;
        }

        /// <summary>
        /// On Mono the model comes from ReadInPlatformModel; without Mono.Runtime the platform is
        /// taken to be Windows CE.
        /// </summary>
        internal static void GetPlatformModel()
        {
            if (IsRunningOnMonoOrDotNet())
            {
                m_eWhichPlatform = ReadInPlatformModel();
            }
            else
            {
                m_eWhichPlatform = Platforms.PLATFORM_WIN_CE;
            }
        }

        /// <summary>
        /// Returns the cached platform once it is non-NA, so PlatformDeterminer is asked only while
        /// the value is still NA.
        /// </summary>
        private static Platforms ReadInPlatformModel()
        {
            if (m_eWhichPlatform == Platforms.NA)
            {
                return PlatformDeterminer.GetPlatformModel();
            }
            else
            {
                return m_eWhichPlatform;
            }
        }

        /// <summary>
        /// Body of the static constructor, where order matters. ProductName.Init precedes logging,
        /// and the platform is fixed before any platform check. Firmware must be known before the
        /// version-gated flags are set. Registry reads fall back to defaults for absent values, but
        /// a missing key leaves the fields at zero or false.
        /// </summary>
        private static void Constructor()
        {			
            uint mode = 0;

            //The below call has to be called before any logging
            //GetPlatformModel() below triggers it, but needs to be called in case the below if statement isn't hit
            if (IsRunningOnMonoOrDotNet())
            {
                ProductName.Init();
            }

            GetPlatformModel();

            FirmwareVersion = String.Empty;

			// Reads the security mode bitmask: bit 0x1 selects govt secure mode and bit 0x2 or 0x4
			// forced authentication. For example, mode 5 sets both flags and mode 2 sets only
			// forced auth.
			WatchdogNativeInterface.AppWatchdogGetSecurityMode(ref mode);
            if ((mode & 0x00000001) == 0x00000001)
            {
                m_bInGovtSecureMode = true;
            }

            if (((mode & 0x00000002) == 0x00000002) || ((mode & 0x00000004) == 0x00000004))
            {
                m_bInForcedAuthMode = true;
            }

            CrestronEnvironment.ProgramStatusEventHandler += new ProgramStatusEventHandler(CrestronEnvironment_ProgramStatusEventHandler);

            ErrorLog.InitializeErrorLogClass();

            int iProductType = 0;
            bool bIsResidential = false;
            bool bIsolateNetworks = false;
            bool bKeepAliveEnabled = false;
            bool pIpv6StateChangeSupported = false;

            if (IsRunningOnMonoOrDotNet())
            {
                // 100-character buffers are passed to the native product calls; a return of 0
                // means the prompt name was filled.
                StringBuilder sReturnValue = new StringBuilder(100);
                if (ProductName.GetProductName(sReturnValue) == 0)
                {
                    m_sControllerPromptName = sReturnValue.ToString();
                }

                StringBuilder sFWReturnValue = new StringBuilder(100);
                // Linux CS and PC accept the version on a 0 return and rethrow parse errors after
                // logging, which ends the static constructor early; other platforms take the
                // version on -1. Only the first space-separated token is kept, so "1.500.0013 abc"
                // becomes "1.500.0013".
                if (IsPlatformLinuxCS() || IsPlatformPc())
                {
                    try
                    {
                        if (ProductName.GetFirmwareVersion(sFWReturnValue) == 0)
                        {
                            FirmwareVersion = (sFWReturnValue.ToString().Split(new[] { ' ' }))[0];
                        }
                    }
                    catch
                    {
                        Logger.Error(string.Format("Error Parsing Version: {0}", sFWReturnValue));
                        throw;
                    }
                }
                else
                {
                    if (ProductName.GetFirmwareVersion(sFWReturnValue) == -1)
                    {
                        FirmwareVersion = (sFWReturnValue.ToString().Split(new[] { ' ' }))[0];
                    }
                }

                iProductType = ProductName.GetProductType();
            }

            
            // Opened read-only; absent values fall back to the defaults passed to GetValue, and
            // IsResidential defaults to whether the platform is Mercury DGE.
            using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Crestron\\System\\", false))
            {
                if (registryKey != null)
                {
					
                    // Without Mono, the prompt name and firmware version come from the registry
                    // instead of the native calls.
                    if (!IsRunningOnMonoOrDotNet())
                    {
                        m_sControllerPromptName = (string)registryKey.GetValue("ProductName", String.Empty);
                        FirmwareVersion = (string)registryKey.GetValue("Version", String.Empty);
                    }

                    m_iNumRemovableDrives = Convert.ToUInt32(registryKey.GetValue("NumRMDrives", 0));
                    bIsRouterPresent = Convert.ToBoolean(registryKey.GetValue("RouterPresent", false));
                    m_iMulticastTimeToLive = Convert.ToInt32(registryKey.GetValue("MulticastTimeToLive", 2));
                    m_iExServiceCipToAppMsgQSize = Convert.ToInt32(registryKey.GetValue("ExServiceCipToAppMsgQSize", 400));
                    m_iExServiceAppToCipMsgQSize = Convert.ToInt32(registryKey.GetValue("ExServiceAppToCipMsgQSize", 400));
                    bIsResidential = Convert.ToBoolean(registryKey.GetValue("IsResidential", IsPlatformMercuryDGE()));

                    IsAuthenticationEnabled = Convert.ToBoolean(registryKey.GetValue("Authentication", false));
                }
                else
                {
                    IsShowExtraEnabled = false;
                }

            }
			
            // System.Version needs two to four numeric parts; "1.500.0013" gives minor 500 and
            // build 13. A malformed string throws and ends the static constructor here.
            if (!String.IsNullOrEmpty(FirmwareVersion))
            {
                m_FirmwareVersionAsVersion = new System.Version(FirmwareVersion);
            }

            // Version gates on Mono: 1.009.0000 or later marks IPv6 state change as supported, and
            // 1.500.0013 or later enables audit log printing. Parts compare numerically, so 1.10.0
            // counts as above 1.009.0000.
            if (IsRunningOnMonoOrDotNet())
            {
                if (m_FirmwareVersionAsVersion >= new System.Version("1.009.0000"))
                {
                    pIpv6StateChangeSupported = true;
                }

                if (m_FirmwareVersionAsVersion >= new System.Version("1.500.0013"))
                {
                    bDoAuditLogPrinting = true;
                }
            }
			
            // An absent IsolateNetworks value means false, and so does a missing Router key.
            using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Crestron\\System\\Router", false))
            {
                if (registryKey != null)
                {
                    bIsolateNetworks = Convert.ToBoolean(registryKey.GetValue("IsolateNetworks", false));
                }
            }

            // An absent KeepAliveEnabled value means true, but if the key itself is missing
            // keep-alive stays false from its initial value.
            using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Crestron\\Start\\CIPCommandProcessor", false))
            {
                if (registryKey != null)
                {
                    bKeepAliveEnabled = Convert.ToBoolean(registryKey.GetValue("KeepAliveEnabled", true));
                }
            }

			m_iNumberOfEthernetInterfaces = EthernetCommandUtilityNativeInterface.GetNumberOfEthernetInterfaces();

            // With a router, the device counts replace the native total; for example, 1 external
            // and 2 internal devices give 3.
            if (IsRouterPresent)
            {
                m_iNumberOfEthernetInterfaces = (int)(EthernetCommandUtilityNativeInterface.GetNumExternEthernetDevs() +
                                                      EthernetCommandUtilityNativeInterface.GetNumInternEthernetDevs());
            }


            m_iNumExternalEthernetInterfaces = (uint)EthernetCommandUtilityNativeInterface.GetNumExternEthernetDevs();

            // Resolved only when more than one internal device exists; otherwise it stays
            // ETHERNET_INVALID.
            m_eEnumForSecondAdapter = GetAdapterEnumSecondInternalAdapterFromRegistry();

            // Process.ToString includes the process name, so this detects a remoteccd host
            // process.
            _remoteCcdProcess = System.Diagnostics.Process.GetCurrentProcess().ToString().Contains("remoteccd");

            // Installed here and cleared again at the start of ReadInInitialParameters, so path
            // rewriting applies only between these two points.
            Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.OutsideOfProgramPathAdjustment = PathAdjustment;

            SystemSettings = new SystemSettingsStorage(bIsolateNetworks, bKeepAliveEnabled, pIpv6StateChangeSupported, iProductType, bIsResidential);
        }

        /// <summary>
        /// Resolves paths against ProgramDirectory in a remoteccd process. A path longer than the
        /// directory that starts with it, ignoring case, is left alone; any other path is prefixed.
        /// With '/' as separator and directory /user/app01, data/x.txt becomes
        /// /user/app01/data/x.txt, while /user/app01/data/x.txt is returned unchanged.
        /// </summary>
        private static void PathAdjustment(ref string directoryLocation)
        {
            if (_remoteCcdProcess)
            {
                // Nothing is rewritten until a program directory exists.
                if (ProgramDirectory == null) return;
                if (_programDirectoryAsString == null)
                {
                    _programDirectoryAsString = ProgramDirectory.ToString();
                    _programDirectoryAsStringLength = _programDirectoryAsString.Length;
                }
                if (directoryLocation.Length > _programDirectoryAsStringLength && directoryLocation.StartsWith(_programDirectoryAsString, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // Builds the result from the live ProgramDirectory, then replaces every alternate
                // separator with the primary one.
                directoryLocation = string.Format("{0}{1}{2}", ProgramDirectory.ToString(),
                                                               CrestronIO.Path.DirectorySeparatorChar,
                                                               directoryLocation);

                directoryLocation = directoryLocation.Replace(CrestronIO.Path.AltDirectorySeparatorChar, CrestronIO.Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// Wraps Constructor and discards any exception, so a failure leaves every field not yet
        /// assigned at its default and the type still usable.
        /// </summary>
        static InitialParametersClass()
        {
            try
            {
                Constructor();
            }

            catch
            {                
            }
        }

        /// <summary>
        /// Second stage of setup, run with the application number once the program starts; later
        /// calls return at once. UInt32.MaxValue as the number skips extended services, the
        /// show-extra bit checks and the per-application registry read. When the System key exists,
        /// it also turns both show-extra flags off.
        /// </summary>
        internal static void ReadInInitialParameters(uint appNumber)
        {
            if (m_bCalledOnce)
            {
                return;
            }

            // Removes the path hook that the static constructor installed.
            Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.OutsideOfProgramPathAdjustment = null;

            if (IsRunningOnMonoOrDotNet())
            {
                ProductName.Init();
            }

            // The flag is set before the work below, so a throw later in this method still blocks
            // a retry.
            m_bCalledOnce = true;

            ApplicationNumber = appNumber;

            ErrorLog.UpdateApplication();

            RemoteSysLogging.InitializeRemoteSysLoggingClass();

            if (ApplicationNumber != UInt32.MaxValue)
            {
				ExtendedServiceBackend.Initialize();
            }
			
            using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Crestron\\System\\", false))
            {
                if (registryKey != null)
                {
                    if (ApplicationNumber != UInt32.MaxValue)
                    {
                        UInt32 uiCheckForShip = 0;

                        uiCheckForShip = Convert.ToUInt32(registryKey.GetValue("ShowExtra", 0));

                        UInt32 uiCheckApp;

                        // ShowExtra holds one bit per application, starting at bit 5: app 0 checks
                        // 32, app 1 checks 64 and app 3 checks 256. The flag turns on only when
                        // that exact bit is set.
                        if (appNumber == 0)
                        {
                            uiCheckApp = 32u;
                        }
                        else
                        {
                            uiCheckApp = 32u << (int) appNumber;
                        }

                        // Dev mode additionally needs bit 0x20000; with app 1, ShowExtra 0x20040
                        // enables both flags, while 0x40 enables only IsShowExtraEnabled.
                        if ((uiCheckForShip & uiCheckApp) == uiCheckApp)
                        {
                            IsShowExtraEnabled = true;

                            // Check now if we're in ShowExtra Dev mode
                            if ((uiCheckForShip & 0x20000u) == 0x20000u)
                            {
                                IsShowExtraDevEnabled = true;
                            }
                            else
                            {
                                IsShowExtraDevEnabled = false;
                            }
                        }
                        else
                        {
                            IsShowExtraEnabled = false;
                            IsShowExtraDevEnabled = false;
                        }
                    }
                    else
                    {
                        IsShowExtraEnabled = false;
                        IsShowExtraDevEnabled = false;
                    }

                    // Lets re-print the "Platform type"
                    if (IsShowExtraDevEnabled)
                    {
                        Logger.Info(String.Format(" Platform type is {0} \r\n", m_eWhichPlatform));
                    }
                }
            }

            // Refreshes the remote syslog state even when the app number is MaxValue.
            UpdateRemoteSysLogStatus();

            if (ApplicationNumber != UInt32.MaxValue)
            {
                ReadApplicationInformationFromRegistry(appNumber);
            }

            m_bIsSystemProdigy = Convert.ToBoolean(GlobalSystemType.GetSystemType());
        }

        /// <summary>
        /// Sets the status of remote syslogging
        /// </summary>
        internal static void UpdateRemoteSysLogStatus()
        {
            // Linux CS asks the native library and skips the registry. Other platforms read
            // LogRemoteSystemEnable; a missing key only logs a notice and leaves the flag as it
            // was. Exceptions are swallowed, and an opened key is always closed.
            if (IsPlatformLinuxCS())
            {
                RemoteSysLogging.m_bRsysLogEnabled = (getRSysLogEnabled() != 0);
                return;
            }

            Microsoft.Win32.RegistryKey regKeySys = null;

            try
            {
                regKeySys = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Drivers\\Builtin\\CRESLOG", false);
                if (regKeySys != null)
                {
                    RemoteSysLogging.m_bRsysLogEnabled = Convert.ToBoolean(regKeySys.GetValue("LogRemoteSystemEnable", false));
                }
                else
                {
                    ErrorLog.Notice("Can't open registry for Drivers\\Builtin\\CRESLOG\r\n");
                }
            }
            catch
            {
            }
            finally
            {
                if (regKeySys != null)
                {
                    regKeySys.Close();
                }
            }
        }

        /// <summary>
        /// Sets the status of whether remote syslogging is connected
        /// </summary>
        internal static void UpdateRemoteSyslogConnectStatus(bool connected)
        {
            RemoteSysLogging.m_bRsysLogConnected = connected;
        } 
        
        private static void CrestronEnvironment_ProgramStatusEventHandler(eProgramStatusEventType programEventType)
        {
        }

        /// <summary>
        /// Finds the second internal adapter when more than one internal device exists. AdapterMap
        /// subkeys are scanned in the order GetSubKeyNames returns them, and the first whose Enum
        /// value ranks above ETHERNET_BUILTIN_LAN wins. A missing map, unreadable subkeys or no
        /// match leave ETHERNET_INVALID.
        /// </summary>
        private static EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS GetAdapterEnumSecondInternalAdapterFromRegistry()
        {
            EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS ETHERNET_ADAPTER2 = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;

            Microsoft.Win32.RegistryKey regKeyAdapterMap = null;
            Microsoft.Win32.RegistryKey subRegKeyAdapterMap = null;

            uint uiNumInternEthernetDevs = EthernetCommandUtilityNativeInterface.GetNumInternEthernetDevs();
            if (uiNumInternEthernetDevs > 1)
            {
                try
                {
                    regKeyAdapterMap = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Crestron\System\AdapterMap", false);

                    if (regKeyAdapterMap == null)
                    {
                        Logger.Error(@" Unable to open Crestron\System\AdapterMap key ... Defaulting to a single Internal interface of type Internal LAN " + "\r\n");
                    }
                    else
                    {
                        string[] sAdapterNames; 
                        sAdapterNames = regKeyAdapterMap.GetSubKeyNames();

                        foreach (string str in sAdapterNames)
                        {
                            // Reset on each pass so the finally block never closes a key from an
                            // earlier iteration.
                            subRegKeyAdapterMap = null;

                            try
                            {
                                subRegKeyAdapterMap = regKeyAdapterMap.OpenSubKey(str);
                                if (subRegKeyAdapterMap != null)
                                {
                                    EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS EnumeratedAdapter;

                                    // A missing Enum value yields ETHERNET_INVALID; a value that
                                    // cannot be cast throws, and the catch below skips that
                                    // subkey.
                                    EnumeratedAdapter = (EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS)subRegKeyAdapterMap.GetValue("Enum", EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID);

                                    // Closed and nulled before any break, so the finally block
                                    // does not close it twice.
                                    subRegKeyAdapterMap.Close();
                                    subRegKeyAdapterMap = null;

                                    if (EnumeratedAdapter > EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_BUILTIN_LAN)
                                    {
                                        ETHERNET_ADAPTER2 = EnumeratedAdapter;
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                if (subRegKeyAdapterMap != null)
                                {
                                    subRegKeyAdapterMap.Close();
                                }
                            }
                        }

                        // Nulled after closing so the outer finally only closes keys left open by
                        // an exception.
                        regKeyAdapterMap.Close();
                        regKeyAdapterMap = null;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (subRegKeyAdapterMap != null)
                    {
                        subRegKeyAdapterMap.Close();
                    }
                    if (regKeyAdapterMap != null)
                    {
                        regKeyAdapterMap.Close();
                    }
                }
            }

            return ETHERNET_ADAPTER2;
        }
        
        /// <summary>
        /// Loads the per-application key, e.g. appNumber 1 opens App01 and 12 opens App12, and
        /// fills the friendly name, program directory, room id and name, and coordinates. A missing
        /// key, or any exception outside the coordinate step, sets the friendly name to TestName
        /// plus the app number.
        /// </summary>
        private static void ReadApplicationInformationFromRegistry(uint appNumber)
        {
            Microsoft.Win32.RegistryKey regKey = null;

            try
            {
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(String.Format(@"Crestron\Start\LogicEngine\App{0:00}", appNumber), false);
                if (regKey != null)
                {
                    string friendlyName = Convert.ToString(regKey.GetValue("FriendName"));

                    if (friendlyName != null)
                    {
                        m_sFriendlyName = friendlyName;
                    }
                    else
                    {
                        ErrorLog.Notice(@"Unable to read friendly name of application.");
                    }

                    // On PC, an empty name falls back to TestName plus the number, e.g. TestName3.
                    if (IsPlatformPc() && String.IsNullOrEmpty(m_sFriendlyName))
                    {
                        m_sFriendlyName = "TestName" + ApplicationNumber.ToString();
                        Logger.Info(String.Format(@"SSP friendly name set to {0} " + "\r\n", m_sFriendlyName));
                    }

                    // StartedFrom sets ProgramDirectory only when none is set yet, which avoids
                    // the setter's second-assignment exception.
                    object programDirectory = regKey.GetValue("StartedFrom");
                    if (programDirectory != null && ProgramDirectory == null)
                    {
                        ProgramDirectory = new StringBuilder(Convert.ToString(programDirectory));
                    }

                    const string programInstanceId = "programinstanceid";
                    string roomId = (regKey.GetValue(programInstanceId, null) as string);

                    // Without programinstanceid, the room id is TestSlot plus the number on PC, or
                    // the app number as text elsewhere.
                    if (roomId == null)
                    {
                        if (IsPlatformPc())
                        {
                            RoomId = "TestSlot"+appNumber;
                        }
                        else
                        {
                            RoomId = ApplicationNumber.ToString();
                        }
                    }
                    else
                    {
                        RoomId = roomId;
                    }

                    const string name = "name";
                    string roomName = (regKey.GetValue(name, string.Empty) as string);

                    // Off PC an empty room name takes the friendly name; on PC an empty string is
                    // stored as is, and a non-string value leaves RoomName unchanged.
                    if (string.IsNullOrEmpty(roomName) && !IsPlatformPc())
                    {
                        RoomName = m_sFriendlyName;
                    }
                    else if (roomName != null)
                    {
                        RoomName = roomName;
                    }

                    try
                    {
                        // Off PC the coordinates come from the timer engine key, with the defaults
                        // when the values are absent. On PC both values must be present in the app
                        // key and must parse, or both defaults are used together.
                        if (!IsPlatformPc())
                        {
                            CrestronEnvironment._longitudeNumber = Convert.ToDouble(Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Crestron\\Start\\CrestronTimerEventEngine\\", "Longitude", DefaultLongitude));
                            CrestronEnvironment._latitudeNumber = Convert.ToDouble(Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Crestron\\Start\\CrestronTimerEventEngine\\", "Latitude", DefaultLatitude));
                        }
                        else
                        {
                            const string longitude = "longitude";
                            const string latitude = "latitude";

                            string longitudeEntry = regKey.GetValue(longitude) as string;
                            string latitudeEntry = regKey.GetValue(latitude) as string;

                            double longitudeNumeric = DefaultLongitude;
                            double latitudeNumeric = DefaultLatitude;

                            if (!(string.IsNullOrEmpty(longitudeEntry) || string.IsNullOrEmpty(latitudeEntry)))
                            {
                                try
                                {
                                    longitudeNumeric = Convert.ToDouble(longitudeEntry);
                                    latitudeNumeric = Convert.ToDouble(latitudeEntry);
                                }
                                catch (Exception)
                                {
                                    longitudeNumeric = DefaultLongitude;
                                    latitudeNumeric = DefaultLatitude;
                                    Logger.Error(string.Format("Invalid Lat/Long values read. '{0}' - '{1}' '{2}'.", RoomName, longitudeEntry, latitudeEntry));
                                }
                            }
                            CrestronEnvironment._longitudeNumber = longitudeNumeric;
                            CrestronEnvironment._latitudeNumber = latitudeNumeric;

                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Exception("ReadApplicationInformationFromRegistry:", e);
                    }

                    regKey.Close();
                }
                else
                {
                    Logger.Error(@" ReadApplicationInformationFromRegistry:Unable to get the friendly name - 1" + "\r\n");
                    m_sFriendlyName = "TestName" + ApplicationNumber.ToString();
                    Logger.Info(String.Format(@" Friendly name set to {0} " + "\r\n", m_sFriendlyName));
                }
            }
            catch
            {
                Logger.Error(" ReadApplicationInformationFromRegistry:Unable to get the friendly name \r\n");
                m_sFriendlyName = "TestName" + ApplicationNumber.ToString();
                Logger.Info(String.Format(@" Friendly name set to {0} " + "\r\n", m_sFriendlyName));

                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        /// <summary>
        /// Set this property in the Main method to provide an external implementation of host name resolution.
        /// 
        /// This implementation is to be used by HTTP and Websocket functions, as well as the CIP functions that resolve host names,
        /// among other functions that may resolve host names in the future.
        /// </summary>
        public static ResolveHostNameFunctionDelegate ResolveHostName
        {
            get
            {
                return m_ResolveHostName;
            }
            set
            {
                // Only the first non-null assignment takes effect; later sets are ignored without
                // error, and assigning null leaves the slot open.
                if (m_ResolveHostName == null)
                {
                    m_ResolveHostName = value;
                }
            }
        }

        /// <summary>
        /// Returns whether the input represents a hostname or just an IP address. 
        /// Will return true if the input is not parseable by System.Net.IPAddress.Parse or if it represents a hostname
        /// </summary>
        /// <param name="ipAddressOrName">string to test</param>
        /// <returns>True if input has nonnumeric characters or is not parseable by System.Net.IPAddress.Parse (ex: hostnames), false otherwise </returns>
        internal static bool IsHostname(string ipAddressOrName)
        {
            try
            {
                IPAddress result = IPAddress.Parse(ipAddressOrName);
                if (result.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || result.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    return false;
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Length of _programDirectoryAsString, cached alongside it for the prefix check in
        /// PathAdjustment.
        /// </summary>
        private static int _programDirectoryAsStringLength;

        /// <summary>
        /// Thin forwarders to ProductNameUtility; the static constructor runs Init before the other
        /// calls and interprets their integer results itself.
        /// </summary>
        internal static class ProductName
        {
            public static void Init()
            {
                ProductNameUtility.InitProductNameUtil();
            }
            public static int GetProductName(StringBuilder retVal)
            {
                return ProductNameUtility.GetProductName(retVal);
            }

            public static int GetFirmwareVersion(StringBuilder retVal)
            {
                return ProductNameUtility.GetFirmwareVersion(retVal);
            }

            public static int GetProductType()
            {
                return ProductNameUtility.GetProductType();
            }
        }

        /// <summary>
        /// Provides a delegate that can be set for external host name resolution controlled by the user
        /// 
        /// A method of this type should be set for the Crestron.SimplSharp.InitialParametersClass.ResolveHostName
        /// property in the Main method in order to provide an external implementation of host name resolution.
        /// 
        /// This method is used in the HTTP and Websocket APIs as well as the CIP API and will also be available for future APIs
        /// </summary>
        /// <param name="hostNameToResolve">The string to attempt to resolve as a host name</param>
        /// <param name="resolvedHostName">An out string that will represent the results of the host name query</param>
        /// 
        /// <returns>Returns false on unsuccessful resolution, otherwise true</returns>
        public delegate bool ResolveHostNameFunctionDelegate(string hostNameToResolve, ref StringBuilder resolvedHostName);
    }
}
