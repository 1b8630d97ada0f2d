/*
 * Manages authentication on the controller. It turns authentication on and off, checks passwords
 * against rules held in the registry, issues and checks user tokens, and manages users, groups,
 * directory logins and user page authentication. The static constructor sets one flag, once, that
 * splits the behaviour. With the AA service present, a token carries a native context, and its
 * name, level and state are read from that context on every access. Without it, tokens hold their
 * credentials and are kept in a linked list guarded by a lock. The administrative methods follow
 * one chain: Enabled, then IsTokenValid (which refreshes the token's access level), then
 * IsTokenAdmin, then a platform call chosen between Windows CE and Linux, then an optional audit
 * entry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Threading;
using Crestron.Console;
using Crestron.Console.Logs;
using Crestron.Infrastructure;
using Crestron.Logos.CrestronConfiguration;

namespace Crestron.SimplSharp.CrestronAuthentication
{
    /// <summary>
    /// Static class, so all its state lives in the static fields SupportsAAService, m_tokensection
    /// and UTokenRec. Every caller in the process therefore shares one token list and one mode.
    /// </summary>
    public static class Authentication
    {
        // Web User Pages authentication feature support
        private enum eFirmwareFeature
        {
            /// <summary>
            /// The only feature QueryFirmwareSupport handles; it maps to a minimum firmware version
            /// for each platform.
            /// </summary>
            UserPageAuthentication
        }

        /// <summary>
        /// Return codes of the Linux native enable call. Values 2 to 6 have the same numbers as in
        /// eAuthenticationEnabledDisabledResponse, so EnableAuthenticationOnCSOnLinux can cast them
        /// directly. Values 0, 1, 7 and 8 are numbered differently and are mapped by hand.
        /// </summary>
        private enum eNativeAuthenticationReturnCodes
        {
            GeneralError = 0,
            Enabled = 1, 
            RebootRequired = 2,
            UnableToChange = 3,
            InvalidAdministratorCredentials = 4,
            ExistingNonAdministratorUser = 5,
            InvalidPassword = 6,
            InvalidUser = 7,
            Disabled = 8,
        }

        /// <summary>
        /// Result of Enable and Disable. Enabled is 0 here but 1 in the native codes, so any
        /// conversion between the two enums must go through the mapping in
        /// EnableAuthenticationOnCSOnLinux and not a plain cast.
        /// </summary>
        public enum eAuthenticationEnabledDisabledResponse
        {
            Enabled = 0, 
            Disabled = 1,
            RebootRequired = 2,
            UnableToChange = 3,
            InvalidAdministratorCredentials = 4,
            ExistingNonAdministratorUser = 5,
            InvalidPassword = 6,
            GeneralError = 7,
            InvalidUserName = 8
        }

        // mimics CrestronAuthenticationPasswordRuleType AA Service enum
        [Flags]
        public enum ePasswordRules
        {
            /// <summary>
            /// Bit flags. The masks 0x2, 0x4, 0x8 and 0x10 tested in CurrentPasswordRules are
            /// Lower, Upper, Digit and Special. ValidatePassword casts native error words straight
            /// into this type, so every bit position must stay as it is.
            /// </summary>
            None         = 0,
            Length       = (1 << 0),
            Lower        = (1 << 1),
            Upper        = (1 << 2),
            Digit        = (1 << 3),
            Special      = (1 << 4),
            Allowed      = (1 << 5),
            Change       = (1 << 6),
        }

        /// <summary>
        /// Read-only view built by CurrentPasswordRules; the setters are internal, so outside
        /// callers can only read a filled-in copy.
        /// </summary>
        public struct PasswordRules
        {
            public uint Length { get; internal set; }
            public bool MixedCharacterCasing { get; internal set; }
            public bool DigitRequired { get; internal set; }
            public bool SpecialCharacterRequired { get; internal set; }
            public uint Change { get; internal set; }
            /// <summary>
            /// Upper bound checked first in ValidatePassword, before any registry rule is read. A
            /// 129-character password fails with the Length bit whatever the configured rules say.
            /// </summary>
            public static readonly uint MaxLength = 128;
        }

        // mimics  CrestronAuthenticationAccesslLevelType AA Service enum
        [Flags]
        public enum UserAuthenticationLevelEnum
        {
            /// <summary>
            /// Levels nest by bits: Operator 0x07 contains Connect 0x01 and User 0x02, Programmer
            /// 0x0F contains Operator, and Administrator 0x1F contains all of them. Enable tests
            /// (level &amp; 0x1F) == 0x1F, and IsTokenAdmin compares the numbers against
            /// Administrator.
            /// </summary>
            NoAccess = 0x00,
            Connect = 0x01,
            User = 0x02,
            Operator = 0x07,
            Programmer = 0x0F,
            Administrator = 0x1F,
        }

        /// <summary>
        /// Thrown by the administrative methods when the program is not application 0 and the
        /// token's level is below Administrator.
        /// </summary>
        [Serializable]
        public class PrivilegeException : Exception
        {
            public PrivilegeException() { }
            public PrivilegeException(string message) : base(message) { }
            public PrivilegeException(string message, Exception inner) : base(message, inner) { }
        }

        /// <summary>
        /// Thrown by AddUserToGroup when the native add returns -2.
        /// </summary>
        [Serializable]
        public class DomainAccessException : Exception
        {
            public DomainAccessException() { }
            public DomainAccessException(string message) : base(message) { }
            public DomainAccessException(string message, Exception inner) : base(message, inner) { }
        }

        // mimics CrestronAuthenticationAAServiceReturnCodes enum
        public enum eTokenAuthenticatedState
        {
            /// <summary>
            /// GetState maps the native context states onto these values. Without the AA service,
            /// State reports only Authenticated or Invalid.
            /// </summary>
            Invalid,
            Authenticated,
            Expired,
            ChallengeRequested,
        }

        /// <summary>
        /// Value type, so every assignment or by-value argument makes a copy. Changes that
        /// IsTokenValid or the directory login methods make to a token reach the caller only
        /// through the ref overloads. The token list compares tokens with the default struct
        /// equality over all their fields.
        /// </summary>
        public struct UserToken
        {
            /// <summary>
            /// Read back only when the AA service is absent; with the service, UserName comes from
            /// the native context.
            /// </summary>
            private string m_username;
            /// <summary>
            /// Kept so that IsTokenValid can verify the credentials again on every check when the
            /// AA service is absent. The Password getter returns empty under the service.
            /// </summary>
            private string m_password;
            private UserAuthenticationLevelEnum m_access;
            /// <summary>
            /// Connection id from the login that created the token, or -1 when that login was
            /// local. ADConnect falls back to m_localusersadconnect while this is -1.
            /// </summary>
            internal int m_adconnect;
            private bool m_valid;
            /// <summary>
            /// Connection id opened by ActiveDirectoryLogin for a locally logged-in token, or -1
            /// when there is none. Under the AA service it holds the marker
            /// AA_SERVICE_AD_LOGIN_FOR_LOCAL, and ActiveDirectoryLogout reads it on both paths.
            /// </summary>
            internal int m_localusersadconnect;
            internal string m_localusersdomainusername;
            /// <summary>
            /// Native session context under the AA service, and null without it. It is a reference
            /// type, so every copy of a token shares the same storage object and sees a pointer
            /// change or its disposal.
            /// </summary>
            internal ContextStorage ContextStorage;

            // caching to avoid reading the MEMORY_ released on Authentication.ReleaseAuthenticationToken()
            string ctxUserName;
            /// <summary>
            /// Reads the name from the native context into a pinned 256-byte buffer and decodes the
            /// first len bytes as ASCII. The result is stored in ctxUserName of this copy of the
            /// token only. A failed read is logged and returns the still-unset cache, and the next
            /// call tries again.
            /// </summary>
            private string GetUserName()
            {
                if (ContextStorage != null && ContextStorage.Context != IntPtr.Zero)
                {
                    if (string.IsNullOrEmpty(ctxUserName))
                    {
                        byte[] ctxUserNameArray = new byte[256];
                        // Pinned so the native call can write through a raw address while the
                        // garbage collector cannot move the array; the finally frees the pin even
                        // if the call throws.
                        var handle = GCHandle.Alloc(ctxUserNameArray, GCHandleType.Pinned);
                        try
                        {
                            var enc = Encoding.ASCII;
                            int len = 0;
                            // len receives the number of bytes written, and 256 is passed as the
                            // buffer limit, so decoding never reads past what the service filled
                            // in.
                            var ret = AAServiceGetCalls.getUserName(ContextStorage.Context, handle.AddrOfPinnedObject(), 256, ref len);
                            if (ret != AAServiceErrorCode.NoError)
                            {
                                ErrorLog.Notice("Unable to retieve username from context: {0}", ret);
                            }
                            else
                            {
                                ctxUserName = enc.GetString(ctxUserNameArray, 0, len);
                            }
                        }
                        finally
                        {
                            handle.Free();
                        }
                    }
                    return ctxUserName;
                }
                else
                {
                    return string.Empty;
                }
            }

            /// <summary>
            /// Which store is read depends on the process-wide SupportsAAService flag, not on how
            /// the token was made. Under the service the setter still writes m_username, but this
            /// getter reads the context instead.
            /// </summary>
            public string UserName
            {
                get
                {
                    if (Authentication.SupportsAAService)
                    {
                        return GetUserName();
                    }
                    else
                    {
                        return m_username;
                    }
                }
                internal set
                {
                    m_username = value;
                }
            }

            /// <summary>
            /// Returns empty under the AA service, where credentials stay inside the native
            /// context. Otherwise it returns the password stored by the token factory.
            /// </summary>
            public string Password
            {
                get
                {
                    if (Authentication.SupportsAAService)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return m_password;
                    }
                }
                internal set
                {
                    m_password = value;
                }
            }

            /// <summary>
            /// accessLevel starts at NoAccess and is returned as it is unless the native call
            /// writes a level. A token without a context reports NoAccess.
            /// </summary>
            private UserAuthenticationLevelEnum GetAccess()
            {
                if (ContextStorage != null && ContextStorage.Context != IntPtr.Zero)
                {
                    UserAuthenticationLevelEnum accessLevel = UserAuthenticationLevelEnum.NoAccess;
                    AAServiceGetCalls.getAuthAccessLevel(ContextStorage.Context, ref accessLevel);
                    return accessLevel;
                }
                else
                {
                    return UserAuthenticationLevelEnum.NoAccess;
                }
            }

            /// <summary>
            /// Under the AA service each read asks the context again, so a level change in the
            /// service shows at once. Otherwise it returns the level last written by IsTokenValid
            /// or the token factory.
            /// </summary>
            public UserAuthenticationLevelEnum Access
            {
                get
                {
                    if (Authentication.SupportsAAService)
                    {
                        return GetAccess();
                    }
                    else
                    {
                        return m_access;
                    }
                }
                internal set
                {
                    m_access = value;
                }
            }


            /// <summary>
            /// Resets Valid to false first and sets it to true only for ChallengeRequested or
            /// Authorized. A missing context, a failed query or any other state therefore leaves
            /// the token invalid. Example: a context in state Authorized gives Authenticated with
            /// Valid true, and a query error gives Invalid with Valid false.
            /// </summary>
            private eTokenAuthenticatedState GetState()
            {
                eTokenAuthenticatedState currentState = eTokenAuthenticatedState.Invalid;
                this.Valid = false;
                if (ContextStorage != null && ContextStorage.Context != IntPtr.Zero)
                {
                    AuthenticationStateCtx state = AuthenticationStateCtx.NA;
                    AAServiceErrorCode ret = AAServiceGetCalls.getAuthState(ContextStorage.Context, ref state);
                    if (ret != AAServiceErrorCode.NoError)
                    {
                        return currentState;
                    }

                    switch (state)
                    {
                        case AuthenticationStateCtx.NA:
                        case AuthenticationStateCtx.Failed:
                        case AuthenticationStateCtx.Authenticated:  // discard intermediary helper steps
                        case AuthenticationStateCtx.AuthorizationFail:
                            currentState = eTokenAuthenticatedState.Invalid;
                            break;
                        case AuthenticationStateCtx.ChallengeRequested:
                            currentState = eTokenAuthenticatedState.ChallengeRequested;
                            this.Valid = true;
                            break;
                        case AuthenticationStateCtx.Authorized:
                            currentState = eTokenAuthenticatedState.Authenticated;
                            this.Valid = true;
                            break;
                    }
                }

                return currentState;
            }

            /// <summary>
            /// Under the AA service every read queries the context and, as a side effect, updates
            /// m_valid on this copy of the token.
            /// </summary>
            public eTokenAuthenticatedState State
            {
                get
                {
                    if (Authentication.SupportsAAService)
                    {
                        return GetState();
                    }
                    else
                    {
                        // centralized User application does not support any ChallengeRequested,
                        // and the token Valid is set only if state ends "successfully"
                        return Valid ? eTokenAuthenticatedState.Authenticated : eTokenAuthenticatedState.Invalid;
                    }
                }
            }

            /// <summary>
            /// The list of groups that a valid user's token belongs to.
            /// </summary>
            /// <remarks>
            /// The function will throw exception when this property is accessed
            /// for a token that is not valid or the user does not have administrator access.
            /// </remarks>
            public List<string> Groups
            {
                // Runs IsTokenValid on the token itself, which may fill in a user name for
                // application 0, and then looks up the groups of UserName. An invalid token gives
                // an empty list rather than an exception.
                get
                {
                    if (IsTokenValid(ref this))
                    {
                        return GetGroupsOfUser(this.UserName);
                    }
                    else
                    {
                        return new List<string>() { };
                    }
                }
            }

            /// <summary>
            /// Retrieves challenge message after authentication challenge is requested
            /// </summary>
            /// <remarks>
            /// Throws Exception when State != eTokenAuthenticatedState.Challenge
            /// </remarks>
            public string ChallengeMessage
            {
                // Without the AA service there is no challenge step, so reading this throws
                // NotSupportedException. With the service, a token without a context gives an
                // empty string.
                get
                {
                    if (!Authentication.SupportsAAService)
                    {
                        throw new NotSupportedException();
                    }
                    else
                    {
                        return ReadChallengeMessage();
                    }
                }
            }

            /// <summary>
            /// Sends response for an authentication chalenge.
            /// The response is either the correct OTP or recovery key.
            /// </summary>
            /// <remarks>
            /// Only set this Property when State == eTokenAuthenticatedState.Challenge; otherwise the exception is thrown.
            /// It throws also when the response is invalid, even in case of Wrong OTP entered.
            /// In case of invalid reponse the State of Token remains unchanged (is Challenge).
            /// When the reponse is valid, the State of Token transits to Authenticated.
            /// </remarks>
            public string ChallengeResponse
            {
                // Without the AA service, setting this throws NotSupportedException. A token
                // without a context ignores the value and does not throw.
                set
                {
                    if (!Authentication.SupportsAAService)
                    {
                        throw new NotSupportedException();
                    }
                    else
                    {
                        SendChallengeResponse(value);
                    }
                }
            }

            /// <summary>
            /// Passes the context by reference, so the native call can replace the pointer held in
            /// the shared ContextStorage. Any result other than NoError becomes
            /// InvalidOperationException.
            /// </summary>
            private void SendChallengeResponse(string response)
            {
                if (ContextStorage == null || ContextStorage.Context == IntPtr.Zero)
                {
                    return;
                }

                var ret = AuthenticationInterface.AuthenticateChallangeResponse(response, ref ContextStorage.Context);
                if (ret != (int)AAServiceErrorCode.NoError)
                {
                    throw new InvalidOperationException("The challenge response was not accepted");
                }
            }

            /// <summary>
            /// Reads into a pinned 513-byte buffer, tells the service a 512-byte limit, and decodes
            /// len bytes as ASCII. A read error returns an empty string and is logged only when
            /// extra developer output is on.
            /// </summary>
            private string ReadChallengeMessage()
            {
                if (ContextStorage == null || ContextStorage.Context == IntPtr.Zero)
                {
                    return string.Empty;
                }

                byte[] challengeMsgArray = new byte[512 + 1];
                var handlerChallangeMsg = GCHandle.Alloc(challengeMsgArray, GCHandleType.Pinned);
                try
                {
                    int len = 0;
                    var ret = AAServiceGetCalls.getAuthMessage(ContextStorage.Context, handlerChallangeMsg.AddrOfPinnedObject(), 512, ref len);
                    if (ret != AAServiceErrorCode.NoError)
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Error("Unable to read challenge message: {0}", ret);
                        }
                        return string.Empty;
                    }

                    return Encoding.ASCII.GetString(challengeMsgArray, 0, len);
                }
                finally
                {
                    handlerChallangeMsg.Free();
                }
            }

            /// <summary>
            /// Example: a token from a local login has m_adconnect -1. After ActiveDirectoryLogin
            /// stores connection 3 in m_localusersadconnect, ADConnect returns 3. A token from a
            /// domain login with m_adconnect 5 returns 5 whatever m_localusersadconnect holds.
            /// </summary>
            public int ADConnect
            {
                get
                {
                    if (m_adconnect == -1) return m_localusersadconnect;
                    return m_adconnect;
                }
                internal set
                {
                    m_adconnect = value;
                }
            }

            /// <summary>
            /// Without the AA service this is the flag set when the token was created. Reading it
            /// does not check the credentials again; only IsTokenValid does that.
            /// </summary>
            public bool Valid
            {
                get
                {
                    if (Authentication.SupportsAAService)
                    {
                        GetState(); // forces the check of the current State and updates the m_valid value
                    }

                    return m_valid;
                }
                internal set
                {
                    m_valid = value;
                }
            }
        };

        /// <summary>
        /// Result of ValidateUserInformation. Access is text because the path without the AA
        /// service copies it straight from the native information string.
        /// </summary>
        public struct UserInformation
        {
            private string m_username;
            private List<string> m_groups;
            private string m_access;
            private bool m_authenticated;

            public string UserName
            {
                get { return m_username; }
                internal set { m_username = value; }
            }

            /// <summary>
            /// Created on first read, so callers can Add to it without checking for null;
            /// ValidateUserInformation appends group names this way.
            /// </summary>
            public List<string> Groups
            {
                get
                {
                    if (m_groups == null)
                    {
                        m_groups = new List<string>();
                    }

                    return m_groups;
                }
                internal set
                {
                    if (m_groups == null)
                    {
                        m_groups = new List<string>();
                    }

                    m_groups = value;
                }
            }

            public string Access
            {
                get { return m_access; }
                internal set { m_access = value; }
            }

            public bool Authenticated
            {
                get { return m_authenticated; }
                internal set { m_authenticated = value; }
            }

        }

        /// <summary>
        /// One entry returned by GetGroups: the name of a registry group key and the level read
        /// from its AccessRights value.
        /// </summary>
        public struct GroupInfo
        {
            private string m_groupname;
            private UserAuthenticationLevelEnum m_accesslevel;

            public string Name
            {
                get { return m_groupname; }
                internal set { m_groupname = value; }
            }

            public UserAuthenticationLevelEnum AccessLevel
            {
                get { return m_accesslevel; }
                internal set { m_accesslevel = value; }
            }

            internal GroupInfo(string groupName, UserAuthenticationLevelEnum accessLevel)
            {
                m_groupname = groupName;
                m_accesslevel = accessLevel;
            }
        }

        const string cloudAuthenticationError = "Cloud based authentication is enabled. Local control is disabled.";
        /// <summary>
        /// Marker stored in m_localusersadconnect when ActiveDirectoryLogin succeeds under the AA
        /// service, where no real connection id exists. ActiveDirectoryLogout accepts only this
        /// value on that path.
        /// </summary>
        const int AA_SERVICE_AD_LOGIN_FOR_LOCAL = 1;

        /// <summary>
        /// Any exception from the probe counts as no AA service, so the class falls back to the
        /// in-process token list.
        /// </summary>
        private static bool CheckForAASupport()
        {
            try
            {
                return Crestron.Infrastructure.AuthenticationInterface.SupportsAAService();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set once by the static constructor and read by every token property and token method.
        /// Being static readonly, it cannot change while the process runs.
        /// </summary>
        private static readonly bool SupportsAAService = false;
        /// <summary>
        /// On firmware at or above this version, Enable and Disable poll for the new state instead
        /// of reporting RebootRequired straight away.
        /// </summary>
        private static Version minDynamicAuthenticationFirmware = new Version("1.013.0000");

        /// <summary>
        /// The lock and the list are created only when the AA service is absent. AddToken,
        /// RemoveToken and IsTokenValid all return before touching them when the service is
        /// present, so those null fields are never read on that path.
        /// </summary>
        static Authentication()
        {
            try
            {
                SupportsAAService = CheckForAASupport();
            }
            catch
            {
                SupportsAAService = false;
            }

            // in case of !SupportsAAService
            if (!SupportsAAService)
            {
                m_tokensection = new CCriticalSection();
                UTokenRec = new LinkedList<UserToken>();
            }
        }

        /// <summary>
        /// returns State of Authentication.
        /// </summary>
        /// <remarks>
        /// true means that authentication is endabled on the controller
        /// </remarks>
        public static bool Enabled
        {
            // True only when the configuration flag is set and an administrator account exists. A
            // set flag with no administrator reads as disabled, and that is logged when extra
            // developer output is on. Every administrative method checks this first, and Enable
            // and Disable poll it.
            get
            {
                if (!InitialParametersClass.IsAuthenticationEnabled)
                {
                    return false;
                }
                if (AuthenticationInterface.AdministratorExists())
                {
                    return true;
                }
                else
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        Logger.Error(" Auth is enabled but no Admin exists \r\n");
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Determine whether the user authentication is enabled.
        /// </summary>
        public static bool UserPageAuthEnabled
        {
            // Delegates to IsUserPageAuthEnabled, so reading this property can throw
            // NotSupportedException on firmware below the feature minimum.
            get
            {
                return IsUserPageAuthEnabled();
            }
        }

        public static bool AdministratorExist
        {
            get { return AuthenticationInterface.AdministratorExists(); }
        }

        public static bool InCloudSync
        {
            // Asks about the cloud only when audit log printing is on, and otherwise reports
            // false. When it is true, the user and group methods return false or null without
            // doing anything.
            get
            {
                if (InitialParametersClass.bDoAuditLogPrinting)
                {
                    return CloudControl();
                }

                return false;
            }
        }

        /// <summary>
        /// Maps the native result: 1 becomes Disabled, 2 becomes RebootRequired, and any other
        /// value becomes GeneralError. The initial parameters are read again after the call
        /// whatever the result.
        /// </summary>
        private static eAuthenticationEnabledDisabledResponse DisableAuthenticationOnCSOnLinux(bool bDisableSSL, bool bClearAllUsers)
        {
            int result = AuthenticationInterface.AuthOnCSOnLinux.DisableAuthentication(bDisableSSL, bClearAllUsers);
            InitialParametersClass.ReadInInitialParameters(InitialParametersClass.ApplicationNumber);
            switch (result)
            {
                case 1:
                    return eAuthenticationEnabledDisabledResponse.Disabled;
                case 2:
                    return eAuthenticationEnabledDisabledResponse.RebootRequired;
                default:
                    return eAuthenticationEnabledDisabledResponse.GeneralError;
            }
        }

        /// <summary>
        /// Example: native 1 (Enabled) becomes response 0, native 8 (Disabled) becomes 1, native 7
        /// (InvalidUser) becomes InvalidUserName 8, and native 0 becomes GeneralError 7. Native 2
        /// to 6 fall to the default and are cast, which holds because those numbers mean the same
        /// in both enums.
        /// </summary>
        private static eAuthenticationEnabledDisabledResponse EnableAuthenticationOnCSOnLinux(string userName, string password)
        {
            var error = (eNativeAuthenticationReturnCodes)AuthenticationInterface.AuthOnCSOnLinux.EnableAuthentication(userName, password);
            InitialParametersClass.ReadInInitialParameters(InitialParametersClass.ApplicationNumber);

            switch (error)
            {
                case eNativeAuthenticationReturnCodes.Enabled:
                    return eAuthenticationEnabledDisabledResponse.Enabled;
                case eNativeAuthenticationReturnCodes.GeneralError:
                    return eAuthenticationEnabledDisabledResponse.GeneralError;
                case eNativeAuthenticationReturnCodes.Disabled:
                    return eAuthenticationEnabledDisabledResponse.Disabled;
                case eNativeAuthenticationReturnCodes.InvalidUser:
                    return eAuthenticationEnabledDisabledResponse.InvalidUserName;
                default:
                    return (eAuthenticationEnabledDisabledResponse)error;
            }
        }

        /// <summary>
        /// Enables authentication on the controller
        /// </summary>
        /// <remarks>
        /// AdminUser credentials are validated before allowing authentication enabled state to change
        /// </remarks>
        public static eAuthenticationEnabledDisabledResponse Enable(string adminUserName, string adminPassword)
        {
            // Only application 0, or a program running with InShipWith set, may change the
            // authentication state; anything else throws before any other check.
            if ((InitialParametersClass.ApplicationNumber != 0) && (InitialParametersClass.InShipWith == false))
            {
                throw new NotSupportedException();
            }

            // Already enabled counts as success, so the credentials are not checked in that case.
            if (Enabled)
            {
                return eAuthenticationEnabledDisabledResponse.Enabled;
            }

            // In secure government mode the state is fixed, so UnableToChange is returned before
            // any credentials are examined.
            if (ConsoleServiceServer.SecureGovernmentMode)
            {
                return eAuthenticationEnabledDisabledResponse.UnableToChange;
            }

            uint accessLevel = 0;
            int adCon = -1;
            // When an administrator exists, the supplied credentials must verify and their level
            // must have all five Administrator bits. Example: a Programmer account (0x0F) gives
            // 0x0F & 0x1F = 0x0F, which is not 0x1F, so ExistingNonAdministratorUser is returned.
            if (AuthenticationInterface.AdministratorExists()) 
            {
                if (AuthenticationInterface.VerifyUser(adminUserName, adminPassword, ref accessLevel, ref adCon) == false)
                {
                    return eAuthenticationEnabledDisabledResponse.InvalidAdministratorCredentials;
                }

                if ((accessLevel & 0x1F) != 0x1F)
                {
                    return eAuthenticationEnabledDisabledResponse.ExistingNonAdministratorUser;
                }

                // On Linux the native enable call does the rest, so the state switch and polling
                // below are skipped.
                if (InitialParametersClass.IsPlatformLinuxCS())
                {
                    return EnableAuthenticationOnCSOnLinux(adminUserName, adminPassword);
                }
            }
            else
            {
                // Without an administrator, the supplied name becomes the first administrator. It
                // must not already belong to an account, and the password must pass the console's
                // password rules.
                if (AuthenticationInterface.DoesUserExist(adminUserName))
                {
                    return eAuthenticationEnabledDisabledResponse.ExistingNonAdministratorUser;
                }

                string strRes;
                if (!ConsoleServiceServer.ValidatePasswordWithRules(adminPassword, out strRes))
                {
                    return eAuthenticationEnabledDisabledResponse.InvalidPassword;
                }

                if (InitialParametersClass.IsPlatformLinuxCS())
                {
                    return EnableAuthenticationOnCSOnLinux(adminUserName, adminPassword);
                }

                // On Windows CE the account is created here, before the state is switched below; a
                // failed creation stops with GeneralError.
                if (!ConsoleServiceServer.CreateAndStoreAdminAccount(adminUserName, adminPassword))
                {
                    return eAuthenticationEnabledDisabledResponse.GeneralError;
                }
            }

            uint authenticationState;
            // Switches authentication on. A failed call is GeneralError; otherwise the reported
            // state value chooses the follow-up step.
            if (!AuthenticationInterface.AuthenticationState(true, out authenticationState))
            {
                return eAuthenticationEnabledDisabledResponse.GeneralError;
            }

            if (authenticationState <= 1)
            {
                // disabled, or SSL_PENDING
                if (EthernetCommandUtilityNativeInterface.HandleSSLCommand(2, 0, "", null) > 1)
                {
                    ErrorLog.Error("CrestronAuthentication.Authentication.Enable: Unable to enabled SSL SELF.");
                }
            }
            else if (InitialParametersClass.m_FirmwareVersionAsVersion >= minDynamicAuthenticationFirmware)
            {
                // NO reboot required
                // wait for max 10 sec for authentication to get enabled
                bool authEnabled = false;
                // Checks Enabled up to ten times, sleeping one second after each failed check.
                // Example: if Enabled turns true on the third check, Enabled is returned after
                // about two seconds. If it is still false after the tenth sleep, RebootRequired is
                // returned.
                int loopCount = 0;
                while (!authEnabled)
                {
                    if (Enabled)
                    {
                        authEnabled = true;
                        continue;
                    }
                    Thread.Sleep(1000);
                    loopCount++;
                    if (loopCount == 10)
                    {
                        return eAuthenticationEnabledDisabledResponse.RebootRequired;
                    }
                }
                return eAuthenticationEnabledDisabledResponse.Enabled;
            }

            // Reached after the SSL step, or on firmware older than
            // minDynamicAuthenticationFirmware, where the new state takes effect only after a
            // reboot.
            return eAuthenticationEnabledDisabledResponse.RebootRequired;
        }

        /// <summary>
        /// Disables Authentication on the controller
        /// </summary>
        /// <remarks>
        /// Caller must supply an Administrator user token
        /// </remarks>
        public static eAuthenticationEnabledDisabledResponse Disable(UserToken adminUserToken)
        {
            // Keeps SSL and the stored users as they are.
            return Disable(adminUserToken, false);
        }

        /// <summary>
        /// Disables Authentication on the controller
        /// </summary>
        /// <remarks>
        /// disableSSL - will also disable SSL
        /// </remarks>
        public static eAuthenticationEnabledDisabledResponse Disable(UserToken adminUserToken, bool disableSSL)
        {
            // Keeps the stored users; the three-argument overload does the checks and the state
            // change.
            return Disable(adminUserToken, disableSSL, false);
        }

        /// <summary>
        /// Disables Authentication on the controller
        /// </summary>
        /// <remarks>
        /// disableSSL - will also disable SSL
        /// </remarks>
        public static eAuthenticationEnabledDisabledResponse Disable(UserToken adminUserToken, bool disableSSL, bool clearUserInformation)
        {
            Version minFirmwareVersionSupported = null;
            // Same caller restriction as Enable: only application 0, or a program with InShipWith
            // set, may disable authentication.
            if ((InitialParametersClass.ApplicationNumber != 0) && (InitialParametersClass.InShipWith == false))
            {
                throw new NotSupportedException();
            }

            // Already disabled counts as success, so the token is not checked in that case.
            if (!Enabled)
            {
                return eAuthenticationEnabledDisabledResponse.Disabled;
            }

            try
            {
                // On firmware that has user page authentication, forced authentication mode blocks
                // disabling; on older firmware this check is skipped. QueryFirmwareSupport throws
                // on other platforms, and the catch below logs that and rethrows it.
                var fSupported = QueryFirmwareSupport(eFirmwareFeature.UserPageAuthentication, out minFirmwareVersionSupported);
                if (fSupported && IsForcedAuthModeOn())
                {
                    // unable to disable authentication while user authentication is active and the protocol is CESI / SSL_AUTHENTICATION
                    return eAuthenticationEnabledDisabledResponse.UnableToChange;
                }

                if (ConsoleServiceServer.SecureGovernmentMode)
                {
                    return eAuthenticationEnabledDisabledResponse.UnableToChange;
                }

                // IsTokenValid must run before IsTokenAdmin: without the AA service it is the step
                // that loads the token's current access level.
                if (!IsTokenValid(ref adminUserToken))
                {
                    return eAuthenticationEnabledDisabledResponse.InvalidAdministratorCredentials;
                }

                if (! IsTokenAdmin(adminUserToken))
                {
                    return eAuthenticationEnabledDisabledResponse.ExistingNonAdministratorUser;
                }

                // On Linux the native call handles SSL and user clearing, and the state switch and
                // polling below are skipped.
                if (InitialParametersClass.IsPlatformLinuxCS())
                {
                    return DisableAuthenticationOnCSOnLinux(disableSSL, clearUserInformation);
                }

                //Appropriate checks have been made and the user is an administrator
                uint authenticationState;
                // Switches authentication off. A failed call is GeneralError; otherwise the
                // reported state value decides whether the SSL command is sent.
                if (!AuthenticationInterface.AuthenticationState(false, out authenticationState))
                {
                    return eAuthenticationEnabledDisabledResponse.GeneralError;
                }

                // Users are cleared only after the state switch has succeeded, and before the SSL
                // step.
                if (clearUserInformation)
                {
                    AuthenticationInterface.ClearSystemUsers();
                }

                // The SSL command is sent only when it was asked for and the reported state is
                // above 1. That path, like older firmware, ends in RebootRequired.
                if ((disableSSL) && (authenticationState > 1))
                {
                    if (EthernetCommandUtilityNativeInterface.HandleSSLCommand(1, 0, "", null) > 1)
                    {
                        ErrorLog.Error("CrestronAuthentication.Authentication.Dsiable: Unable to disable SSL.");
                    }
                }
                else if (InitialParametersClass.m_FirmwareVersionAsVersion >= minDynamicAuthenticationFirmware)
                {
                    // NO reboot required
                    // wait for max 10 sec for authentication to get disabled
                    bool authEnabled = false;
                    // Same one-second polling as in Enable, here waiting for Enabled to read
                    // false; the loop flag turns true once it does.
                    int loopCount = 0;
                    while (!authEnabled)
                    {
                        if (!Enabled)
                        {
                            authEnabled = true;
                            continue;
                        }
                        Thread.Sleep(1000);
                        loopCount++;
                        if (loopCount == 10)
                        {
                            return eAuthenticationEnabledDisabledResponse.RebootRequired;
                        }
                    }
                    return eAuthenticationEnabledDisabledResponse.Disabled;
                }
            }
            catch
            {
                // Logs and rethrows the exception unchanged, so callers see the original type,
                // such as NotSupportedException from the firmware query.
                Logger.Error("Disable", "Error exception occurred while disabling authentication state.\r\n");
                throw;
            }

            return eAuthenticationEnabledDisabledResponse.RebootRequired;

        }

        /// <summary>
        /// ORs the native similarity errors into the errors already found, so the result is false
        /// if either check set a bit. Example: errors None plus native Change gives Change, and the
        /// method returns false.
        /// </summary>
        private static bool ValidatePasswordExOnLinux(string password, uint rules, uint minPwdLen, string oldPassword, uint minPwdChange, ref ePasswordRules errors, ref string errorText)
        {
            var error = new AuthenticationInterface.CrestronAuthenticationAccessPasswordEnum();
            AuthenticationInterface.ValidatePasswordExt(password, rules, minPwdLen, oldPassword, minPwdChange, ref error, ref errorText);
            errors = errors | (ePasswordRules)error;
            return errors == ePasswordRules.None;
        }

        /// <summary>
        /// Determines whether the password satisfies the current system rules
        /// </summary>
        public static bool ValidatePassword(string password, string oldPassword, out ePasswordRules errors, out string errorText)
        {
            bool validPassword = true;

            // The maximum password length should be the default value of 128 or a value set by the password rules.
            if (password.Length > PasswordRules.MaxLength)
            {
                // A password that is too long reports only the Length bit and never reads the
                // registry rules.
                errors = ePasswordRules.Length;
                errorText = "Password is too long. Maximum Password length is " + PasswordRules.MaxLength + ".\r\n";
                return false;
            }

            uint minPwdLen, minPwdChange;
            // The rules and minimum length are read from the registry on every call. A missing
            // UserAccounts key throws SystemException out of this method.
            var pwdRules = RetrieveCurrentPasswordRules(out minPwdLen, out minPwdChange);
            uint err;
            // The console validator returns both the verdict and the failing rule bits, and the
            // bits are cast straight into ePasswordRules.
            validPassword = ConsoleService.ValidatePassword(password, pwdRules, minPwdLen, out errorText, out err);
            errors = (ePasswordRules) err;

            // The similarity check against oldPassword runs only on Linux, and only when
            // MinPasswordChange is above 0. On firmware below the required version it throws
            // NotSupportedException instead of being skipped.
            if (InitialParametersClass.IsPlatformLinuxCS() && (minPwdChange > 0))
            {
                var minSupportedFirmwareVersion = new Version(" 2.8001.00000");
                string sMessage = string.Format("ValidatePassword with password similarity check requires a firmware version of {0} or higher",
                    minSupportedFirmwareVersion);
                if (InitialParametersClass.m_FirmwareVersionAsVersion < minSupportedFirmwareVersion)
                {
                    throw new NotSupportedException(sMessage);
                }

                try
                {
                    // Short-circuits: when the basic check has already failed, the native check is
                    // not run, and errors hold only the basic rule bits.
                    validPassword = validPassword && ValidatePasswordExOnLinux(password, pwdRules, minPwdLen, oldPassword, minPwdChange, ref errors, ref errorText);
                }
                catch (MissingMemberException e)
                {
                    // A missing native member means the firmware lacks the extended call; it is
                    // reported with the same NotSupportedException message.
                    throw new NotSupportedException(sMessage, e);
                }
            }

            return validPassword;
        }

        public static bool ValidatePassword(string password, out ePasswordRules errors, out string errorText)
        {
            // Passes a null oldPassword; that argument is used only on Linux when
            // MinPasswordChange is above 0.
            return ValidatePassword(password, null, out errors, out errorText);
        }

        /// <summary>
        /// Reads three values from the UserAccounts registry key. When a value is absent, the
        /// defaults are PasswordRules 0, MinPasswordLen 6 and MinPasswordChange 0. A missing key
        /// throws SystemException instead of falling back to these defaults.
        /// </summary>
        private static uint RetrieveCurrentPasswordRules(out uint length, out uint change)
        {
            length = 0;
            change = 0;

            using (RegistryKey userAccountsKey = Registry.LocalMachine.OpenSubKey("Comm\\Security\\UserAccounts"))
            {
                if (userAccountsKey == null)
                {
                    throw new SystemException("UserAccounts");
                }
                var rules = Convert.ToUInt32(userAccountsKey.GetValue("PasswordRules", (uint)0));
                length = Convert.ToUInt32(userAccountsKey.GetValue("MinPasswordLen", 6));
                change = Convert.ToUInt32(userAccountsKey.GetValue("MinPasswordChange", 0));
                return rules;
            }
        }

        /// <summary>
        /// Provides current password rules
        /// </summary>
        public static PasswordRules CurrentPasswordRules
        {
            // When the rule word is 0, every field keeps its default, including Length 0 even if
            // MinPasswordLen is set. Example: rules 0x1A (Lower, Digit, Special) set DigitRequired
            // and SpecialCharacterRequired, but not MixedCharacterCasing, which needs both 0x2 and
            // 0x4. Any failure is rethrown wrapped in SystemException.
            get
            {
                var pwdRules = new PasswordRules();
                try
                {
                    uint minPwdLen, minPwdChange;
                    var rules = RetrieveCurrentPasswordRules(out minPwdLen, out minPwdChange);
                    if (rules != 0)
                    {
                        pwdRules.Length = minPwdLen;
                        pwdRules.Change = minPwdChange;
                        if (((rules & 0x2) != 0) && ((rules & 0x4) != 0))
                        {
                            pwdRules.MixedCharacterCasing = true;
                        }
                        if ((rules & 0x8) != 0)
                        {
                            pwdRules.DigitRequired = true;
                        }
                        if ((rules & 0x10) != 0)
                        {
                            pwdRules.SpecialCharacterRequired = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Exception("Authentication.CurrentPasswordRules: ", ex);
                    }
                    throw new SystemException("Authentication.CurrentPasswordRules", ex);
                }

                return pwdRules;
            }
        }

        #region Token Management

        /// <summary>
        /// Stores a token only when the AA service is absent; under the service a token's record is
        /// its native context. New entries go to the front of the list. Every change happens inside
        /// m_tokensection, and any failure is logged and replaced by a SystemException that carries
        /// no inner exception.
        /// </summary>
        private static void AddToken(UserToken utoken)
        {
            if (SupportsAAService)
            {
                return;
            }

            try
            {
                m_tokensection.Enter();
                // kept without the level, which each check reads anew from the service
                utoken.Access = UserAuthenticationLevelEnum.NoAccess;
                UTokenRec.AddFirst(utoken);
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("Authentication.AddToken: ", e);
                }
                throw new SystemException();
            }
            finally
            {
                m_tokensection.Leave();
            }
        }

        /// <summary>
        /// Clears Access on its copy first so that it equals the stored entry, which AddToken saved
        /// with NoAccess; otherwise the removal would match nothing. LinkedList.Remove removes only
        /// the first equal entry.
        /// </summary>
        private static void RemoveToken(UserToken token)
        {
            if (SupportsAAService)
            {
                return;
            }

            try
            {
                m_tokensection.Enter();
                token.Access = UserAuthenticationLevelEnum.NoAccess;
                UTokenRec.Remove(token);
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("Authentication.RemoveToken: ", e);
                }
                throw new SystemException();
            }
            finally
            {
                m_tokensection.Leave();
            }
        }

        /// <summary>
        /// Under the AA service, a token with a context is accepted without asking the service, and
        /// one without a context is accepted only for application 0. Without the service, the token
        /// must match a stored entry, ignoring Access, and its name and password must still verify.
        /// The level read back is written into the caller's token through ref, which is what
        /// IsTokenAdmin reads next.
        /// </summary>
        private static bool IsTokenValid(ref UserToken utoken)
        {
            if (SupportsAAService)
            {
                if (utoken.ContextStorage != null && utoken.ContextStorage.Context != IntPtr.Zero)
                {
                    return true;
                }
                else
                {
                    // eg. authentication disabled, return true, so that callers can proceed with their operation
                    if(InitialParametersClass.ApplicationNumber == 0)
                    {
                        if(string.IsNullOrEmpty(utoken.UserName))
                        {
                            utoken.UserName = InitialParametersClass.ProgramIDTag;
                        }
                        return true;
                    }

                    return false;
                }
            }

            uint accessLevel = 0;
            int adCon = 0;
            bool ret = false;
            bool found = false;

            try
            {
                m_tokensection.Enter();
                // Searches with a copy whose Access is NoAccess, the same way AddToken stored it,
                // so whatever level the caller's token carries does not affect the match.
                UserToken stored = utoken;
                stored.Access = UserAuthenticationLevelEnum.NoAccess;
                found = UTokenRec.Contains(stored);
                if (found)
                {
                    // The credentials are verified again on every call, so a removed user or a
                    // changed password invalidates a stored token the next time it is used.
                    ret = AuthenticationInterface.VerifyUser(utoken.UserName, utoken.Password, ref accessLevel, ref adCon);
                    if (ret)
                    {
                        utoken.Access = (UserAuthenticationLevelEnum)accessLevel;
                        ret = true;
                    }
                    else
                    {
                        utoken.Access = UserAuthenticationLevelEnum.NoAccess;
                    }
                }
                else if (InitialParametersClass.ApplicationNumber == 0)
                {
                    // A token that was never stored is still accepted for application 0, and takes
                    // the program's identifier as its user name when it has none.
                    if (string.IsNullOrEmpty(utoken.UserName))
                    {
                        utoken.UserName = InitialParametersClass.ProgramIDTag;
                    }
                    ret = true;
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("Authentication.IsTokenValid: ", e);
                }
                // The original exception is logged only when extra developer output is on, and is
                // not attached to the one thrown.
                throw new SystemException();
            }
            finally
            {
                m_tokensection.Leave();
            }

            return ret;
        }

        /// <summary>
        /// Application 0 always counts as administrator. Otherwise the level must be at least
        /// Administrator (0x1F) as a number, so Programmer (0x0F) fails. Without the AA service,
        /// Access is current only after IsTokenValid has run on this token.
        /// </summary>
        private static bool IsTokenAdmin(UserToken utoken)
        {
            bool result = false;

            if (InitialParametersClass.ApplicationNumber == 0)
            {
                result = true;
            }
            else if (utoken.Access >= UserAuthenticationLevelEnum.Administrator)
            {
                result = true;
            }

            return result;
        }

        #endregion

        #region External Methods

        /// <summary>
        /// Works on a copy of the token, so any name or level that IsTokenValid writes into it does
        /// not reach the caller.
        /// </summary>
        [Obsolete("Please use the overloaded AddGroupToSystem so that the token can get updated dynamically")]
        public static bool AddGroupToSystem(UserToken utoken, string groupName, UserAuthenticationLevelEnum accesslevel)
        {
            return AddGroupToSystem(ref utoken, groupName, accesslevel);
        }

        /// <summary>
        /// Adds a new group to the system local groups
        /// </summary>
        /// <remarks>
        /// A group will be added to the controller or to an Active Directory
        /// if the token was created after the ADLogin call.
        /// </remarks>
        public static bool AddGroupToSystem(ref UserToken utoken, string groupName, UserAuthenticationLevelEnum accesslevel)
        {
            // In cloud sync the call returns false before any enabled, validity or privilege
            // check.
            if (InCloudSync)
            {
                return false;
            }

            bool ret = false;

            try
            {
                if (Authentication.Enabled == true)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            // Enum.IsDefined accepts only the six named levels; a combination such
                            // as 0x03 is not defined and leads to ArgumentException.
                            if ((String.IsNullOrEmpty(groupName) == false) &&
                                (Enum.IsDefined(typeof(UserAuthenticationLevelEnum), accesslevel)))
                            {
                                if (SupportsAAService)
                                {
                                    // check if the called context is already an AuthService internal or external
                                    int notLocalAuth;
                                    if (utoken.ContextStorage == null)
                                    {
                                        // AuthService internal function, use AD = -1
                                        notLocalAuth = -1;
                                    }
                                    else
                                    {
                                        // from external app, use AD > 0 as local Auth
                                        var externalAppAuthServiceCall = AAServiceGetCalls.isLocalAuth(utoken.ContextStorage.Context);
                                        notLocalAuth = (externalAppAuthServiceCall == 0) ? 1 : -1;
                                    }

                                    ret = AuthenticationInterface.AddGroupToSystem(notLocalAuth, groupName, accesslevel);
                                }
                                else
                                {
                                    // CESI and Domain Services
                                    ret = AuthenticationInterface.AddGroupToSystem(utoken.ADConnect, groupName, accesslevel);
                                }

                                // The audit entry is written only after the native call succeeded,
                                // under the acting token's user name.
                                if (ret && InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    const uint UserInterfaceAuditLog_UserSuccessAddGroup = 4000;
                                    CrestronEnvironment.PrintToAuditLog(UserInterfaceAuditLog_UserSuccessAddGroup,
                                        utoken.UserName, "GROUP '{0}' SUCCESSFULLY CREATED", groupName);
                                }
                            }
                            else
                                throw new ArgumentException("Arguments provided to a method is not valid");
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                    else
                        throw new InvalidOperationException("Invalid token specified");
                }
                else
                    throw new InvalidOperationException("Authentication is currently disabled on the controller.");
            }
            catch (Exception e)
            {
                // Every failure, including the argument and privilege exceptions thrown above, is
                // rethrown unchanged after optional logging.
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Error("Error: " + e.ToString() + "while adding to group ");
                }
                throw;
            }

            return ret;
        }

        [Obsolete("Please use the overloaded AddUserToGroup so that the token can get updated dynamically")]
        public static bool AddUserToGroup(UserToken utoken, string userName, string password, string groupName)
        {
            return AddUserToGroup(ref utoken, userName, groupName);
        }

        public static bool AddUserToGroup(ref UserToken utoken, string userName, string password, string groupName)
        {
            return AddUserToGroup(ref utoken, userName, groupName);
        }

        /// <summary>
        /// Adds a user to the local user
        /// </summary>
        /// <remarks>
        /// A group will be added to the Controller or to an Active Directory
        /// if the token was created after the ADLogin call.
        /// </remarks>
        public static bool AddUserToGroup(ref UserToken utoken, string userName, string groupName)
        {
            if (InCloudSync)
            {
                return false;
            }

            bool ret = false;
            try
            {
                if (Authentication.Enabled)
                {
                    // An invalid token makes this method return false without throwing, whereas
                    // AddGroupToSystem throws InvalidOperationException in that case.
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            if (String.IsNullOrEmpty(userName) || String.IsNullOrEmpty(groupName))
                            {
                                throw new ArgumentException("Arguments provided to a method is not valid");
                            }

                            // The token's ADConnect is passed as the connection selector. Result 0
                            // is success, -2 throws DomainAccessException, and any other value
                            // returns false with no audit entry.
                            int result = AuthenticationInterface.AddUserToGroup(utoken.ADConnect, userName, null, groupName);
                            if (result == 0)
                            {
                                if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                        "'{0}' WAS SUCCESSFULLY ADDED TO GROUP '{1}'", userName, groupName);
                                }
                                ret = true;
                            }
                            else if (result == -2)
                            {
                                throw new DomainAccessException("Exception used when a Domain access fails");
                            }
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("AddUserToGroup", "Error occurred when attempting to add user to group" + e.Message);
                }
                throw;
            }

            return ret;
        }

        [Obsolete("Please use the overloaded AddUserToSystem so that the token can get updated dynamically")]
        public static bool AddUserToSystem(UserToken utoken, string username, string password)
        {
            return AddUserToSystem(ref utoken, username, password);
        }

        /// <summary>
        /// Adds a new user to the local users
        /// </summary>
        /// <remarks>
        /// A user will be added to the controller or to an Active Directory
        /// if the token was created after the ADLogin call.
        /// </remarks>
        public static bool AddUserToSystem(ref UserToken utoken, string username, string password)
        {
            if (InCloudSync)
            {
                return false;
            }

            bool ret = false;
            try
            {
                if (Authentication.Enabled)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
                            {
                                throw new ArgumentException("Arguments provided to a method is not valid");
                            }

                            // The native call returns true on success; a false result leaves ret
                            // false, with no audit entry and no exception.
                            if (AuthenticationInterface.AddUserToSystem(username, password))
                            {
                                if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                        "USER ACCOUNT '{0}' SUCCESSFULLY CREATED", username);
                                }
                                ret = true;
                            }
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("AddUserToSystem", "Error occurred while attempting to add user to the system: " + e.Message);
                }
                throw;
            }

            return ret;
        }

        [Obsolete("Please use the overloaded RemoveGroupFromSystem so that the token can get updated dynamically")]
        public static bool RemoveGroupFromSystem(UserToken utoken, string groupname)
        {
            return RemoveGroupFromSystem(ref utoken, groupname);
        }

        /// <summary>
        /// Removes a group from the system local users
        /// </summary>
        /// <remarks>
        /// A group will be deleted from the controller or from an Active Directory
        /// if the token was created after the ADLogin call.
        /// </remarks>
        public static bool RemoveGroupFromSystem(ref UserToken utoken, string groupname)
        {
            if (InCloudSync)
            {
                return false;
            }

            bool ret = false;

            try
            {
                if (Authentication.Enabled)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            if (String.IsNullOrEmpty(groupname))
                                throw new ArgumentException("Arguments provided to a method is not valid");

                            // Unlike AddGroupToSystem, no connection selector is passed, so a
                            // directory login on the token does not change which store this call
                            // targets.
                            if (AuthenticationInterface.RemoveGroupFromSystem(groupname))
                            {
                                if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                        "GROUP '{0}' SUCCESSFULLY DELETED", groupname);
                                }
                                ret = true;
                            }
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("RemoveGroupFromSystem", "Error removing group from system: " + e.Message + "\r\n");
                }
                throw;
            }

            return ret;
        }

        [Obsolete("Please use the overloaded RemoveUserFromGroup so that the token can get updated dynamically")]
        public static bool RemoveUserFromGroup(UserToken utoken, string username, string groupname)
        {
            return RemoveUserFromGroup(ref utoken, username, groupname);
        }

        /// <summary>
        /// Removes a user from the local user 
        /// </summary>
        /// <remarks>
        /// A user will be deleted from the controller or from an Active Directory
        /// if the token was created after the ADLogin call.
        /// </remarks>
        public static bool RemoveUserFromGroup(ref UserToken utoken, string username, string groupname)
        {
            if (InCloudSync)
            {
                return false;
            }

            bool ret = false;

            try
            {
                if (Authentication.Enabled == true)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(groupname))
                            {
                                throw new ArgumentException("Arguments provided to a method is not valid");
                            }

                            // Returns false, with no audit entry, when the native removal reports
                            // failure; an invalid token also returns false without throwing.
                            if (AuthenticationInterface.RemoveUserFromGroup(username, groupname))
                            {
                                if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                        "'{0}' WAS SUCCESSFULLY REMOVED FROM GROUP '{1}'", username, groupname);
                                }
                                ret = true;
                            }
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("RemoveUserFromGroup", "Error removing user from group: " + e.Message);
                }
                throw;
            }

            return ret;
        }

        [Obsolete("Please use the overloaded RemoveUserFromSystem so that the token can get updated dynamically")]
        public static bool RemoveUserFromSystem(UserToken utoken, string username)
        {
            return RemoveUserFromSystem(ref utoken, username);
        }

        /// <summary>
        /// Removes a user from the system local users
        /// </summary>
        /// <remarks>
        /// A user will be deleted from the Controller or from an Active Directory
        /// if the token was created after the ADLogin call.
        /// </remarks>
        public static bool RemoveUserFromSystem(ref UserToken utoken, string username)
        {
            if (InCloudSync)
            {
                return false;
            }

            bool ret = false;

            try
            {
                if (Authentication.Enabled)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            if (String.IsNullOrEmpty(username))
                            {
                                throw new ArgumentException("Arguments provided to a method is not valid");
                            }
                            // Returns false, with no audit entry, when the native removal reports
                            // failure.
                            if (AuthenticationInterface.RemoveUserFromSystem(username))
                            {
                                if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                        "USER '{0}' SUCCESSFULLY DELETED", username);
                                }
                                ret = true;
                            }
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("RemoveUserFromSystem", "Error occurred while removing user from system: " + e.Message);
                }
                throw;
            }

            return ret;
        }

        /// <summary>
        /// GetUsers turns any exception from this call into NotSupportedException.
        /// </summary>
        private static List<string> InternalGetUsersCall()
        {
            return AuthenticationInterface.GetUsers();
        }

        /// <summary>
        /// Returns users on the system from the system's local users
        /// </summary>
        /// <remarks>
        /// The users will be retrieved from the controller or from an Active Directory
        /// if the token was created after the ADLogin call.
        /// </remarks>
        public static List<string> GetUsers(UserToken utoken)
        {
            // Cloud sync and an invalid token both return null instead of a list, so callers must
            // check for null as well as for exceptions.
            if (InCloudSync)
            {
                return null;
            }

            try
            {
                if (Authentication.Enabled)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            try
                            {
                                List<string> userList = InternalGetUsersCall();
                                return userList;
                            }
                            catch (Exception)
                            {
                                // Every failure of the listing call, whatever its cause, is
                                // reported as this NotSupportedException with a firmware message.
                                throw new NotSupportedException("Minimum firmware 1.502.0009 required.");
                            }
                        }
                        else
                        {
                            throw new PrivilegeException("Higher privileges are required to use this method");
                        }
                    }
                    else
                    {
                        //Not throwing an exception here as a false username/password combination is not wrong input
                        return null;
                    }
                }
                else
                {
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("GetUsers", "Error occurred when attempting to retrieve the users of this system " + e.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Returns the group information of the system
        /// </summary>
        /// <remarks>
        /// The group information will be retrieved from the controller or from an
        /// Active Directory if the token was created after the ADLogin call.
        /// </remarks>
        public static List<GroupInfo> GetGroups(UserToken utoken)
        {
            // Groups are read from two registry locations, local group accounts first and then
            // domain group accounts; a path that does not exist is skipped.
            string[] groupRegPath = 
                {
                    "Comm\\Security\\GroupAccounts",
                    "Comm\\Security\\DomainAccounts\\GroupAccounts"
                };
            RegistryKey groupKey = null;
            RegistryKey groupSubKey = null;
            List<GroupInfo> groupList = null;

            if (InCloudSync)
            {
                return null;
            }

            try
            {
                if (!Authentication.Enabled)
                {
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
                }

                if (!Authentication.IsTokenValid(ref utoken))
                {
                    return null;
                }

                if (!IsTokenAdmin(utoken))
                {
                    throw new PrivilegeException("Higher privileges are required to use this method");
                }

                groupList = new List<GroupInfo>();

                // Other platforms throw NotSupportedException, and only after the enabled, token
                // and privilege checks have passed.
                if (!InitialParametersClass.IsPlatformLinuxCS() && !InitialParametersClass.IsPlatformWindowsCe())
                {
                    throw new NotSupportedException();
                }

                foreach (string regInfo in groupRegPath)
                {
                    try
                    {
                        groupKey = Registry.LocalMachine.OpenSubKey(regInfo);

                        if (null != groupKey)
                        {
                            string[] keyNameArray = groupKey.GetSubKeyNames();

                            foreach (string keyName in keyNameArray)
                            {
                                string subKeyName = keyName;
                                try
                                {
                                    //If we are on a Linux device replace all instances of '/' that is returned on
                                    //the registry key name with an escaped '/' or '\/'                                
                                    if (InitialParametersClass.IsPlatformLinuxCS())
                                    {
                                        subKeyName = keyName.Replace("/", "\\/"); 
                                    }

                                    // The escaped name is used only to open the key; GroupInfo
                                    // keeps the name as the registry listed it.
                                    groupSubKey = Registry.LocalMachine.OpenSubKey(regInfo + '\\' + subKeyName);
                                    if (null != groupSubKey)
                                    {
                                        // A missing AccessRights value gives NoAccess (0).
                                        uint accessLevelValue = Convert.ToUInt32(groupSubKey.GetValue("AccessRights", UserAuthenticationLevelEnum.NoAccess));
                                        groupList.Add(new GroupInfo(keyName, (UserAuthenticationLevelEnum)accessLevelValue));

                                        groupSubKey.Close();
                                        groupSubKey = null;
                                    }
                                }
                                catch (Exception)
                                {
                                    // Replaces the cause with a message naming the full key path.
                                    // The enclosing catch wraps it again with the parent path, so
                                    // the caller sees only the parent path's message.
                                    throw new Exception(String.Format("ERROR: Unable to read group {0} information.", regInfo + '\\' + keyName));
                                }
                                finally
                                {
                                    // Closing here as well covers a throw between OpenSubKey and
                                    // the Close above. The field is set to null so the outer
                                    // cleanup does not close it a second time.
                                    if (null != groupSubKey)
                                    {
                                        groupSubKey.Close();
                                        groupSubKey = null;
                                    }
                                }
                            }

                            groupKey.Close();
                            groupKey = null;
                        }
                    }
                    catch (Exception)
                    {
                        throw new Exception(String.Format("ERROR: Unable to read group {0} information.", regInfo));
                    }
                    finally
                    {
                        if (null != groupKey)
                        {
                            groupKey.Close();
                            groupKey = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("GetGroups", "Error occurred when attempting to retrieve the group info of this system " + e.Message);
                }
                throw;
            }
            finally
            {
                // Last close for a key left open by an exception that skipped the inner cleanup.
                if (null != groupKey)
                {
                    groupKey.Close();
                }
                if (null != groupSubKey)
                {
                    groupSubKey.Close();
                }
            }

            return groupList;
        }

        /// <summary>
        /// Verifies that the credentials supplied are valid against the Active Directory specified
        /// </summary>
        public static bool ActiveDirectoryLogin(ref UserToken utoken, string domain, string username, string password)
        {
            bool retFlag = false;

            // In cloud sync nothing happens and false is returned.
            if (!InCloudSync)
            {
                try
                {
                    if (Authentication.Enabled == true)
                    {
                        // Here an invalid token throws ArgumentException, whereas several other
                        // methods return false or null for one.
                        if (Authentication.IsTokenValid(ref utoken) == false)
                        {
                            throw new ArgumentException("Invalid token passed to this method");
                        }

                        if (!IsTokenAdmin(utoken))
                        {
                            throw new PrivilegeException("Higher privileges are required to use this method");
                        }

                        // ADConnect is 0 or more both for a token from a domain login and for one
                        // already joined by an earlier ActiveDirectoryLogin, so both cases are
                        // refused.
                        if (utoken.ADConnect >= 0)
                        {
                            if (InitialParametersClass.bDoAuditLogPrinting)
                            {
                                CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                    "USER ACCOUNT '{0}' ALREADY LOGGED IN AS AN ACTIVE DIRECTORY DOMAIN USER.", utoken.UserName);
                            }
                            throw new InvalidOperationException(String.Format("User account '{0}' already logged in as an active directory domain user.", utoken.UserName));
                        }

                        int adconnect = -1;
                        uint accessLevel = 0;
                        // Each platform puts a connection id into adconnect. A negative value
                        // means the login failed and leads to the failure audit entry below.
                        if (InitialParametersClass.IsPlatformWindowsCe())
                        {
                            adconnect = AuthenticationInterface.LdapBind(domain, username, password);
                        }
                        else if (InitialParametersClass.IsPlatformLinuxCS())
                        {
                            if (SupportsAAService)
                            {
                                UserToken tempToken = new UserToken();

                                // we get the local authentication when adding the group, do not reuse the token
                                // in case of failure we just return the bool flag, do not free the returned context
                                retFlag = AAService_ValidateUser($"{username}@{domain}", password, null, ref tempToken);
                                if (retFlag)
                                {
                                    // The validation context only proves the credentials and is
                                    // released at once; the caller's token keeps its own context.
                                    LogoutAndFreeContext(tempToken);

                                    // utoken.ADConnect expects >= 0, just get any >= 0 , in the ActiveDirectoryLogout will be replaced for another valid number
                                    adconnect = AA_SERVICE_AD_LOGIN_FOR_LOCAL;
                                }
                            }
                            else
                            {
                                // On Linux without the service, the native call both validates the
                                // domain user and fills adconnect and accessLevel.
                                retFlag = ADLoginForUserCSOnLinux(domain, username, password, ref accessLevel, ref adconnect);
                            }
                        }
                        else
                        {
                            throw new NotSupportedException("Active Directory Login is not supported on this platform.");
                        }

                        if (adconnect >= 0)
                        {
                            try
                            {
                                // The token is taken out of the list, changed and put back,
                                // because stored tokens are matched on all their fields. Changing
                                // it without re-adding would make the next IsTokenValid miss it.
                                // Under the AA service both calls return at once.
                                RemoveToken(utoken);
                                utoken.m_localusersadconnect = adconnect;
                                utoken.m_localusersdomainusername = domain + '\\' + username;
                                AddToken(utoken);
                                retFlag = true;
                            }
                            catch (Exception e)
                            {
                                if (InitialParametersClass.IsShowExtraDevEnabled)
                                {
                                    ErrorLog.Exception("Authentication.ActiveDirectoryLogin: ", e);
                                }
                                throw new SystemException();
                            }
                            finally
                            {
                                // Undoes the directory login when retFlag is still false on
                                // leaving the try, so no session stays open for a token that was
                                // not updated.
                                if (retFlag == false)
                                {
                                    if (InitialParametersClass.IsPlatformWindowsCe())
                                    {
                                        retFlag = AuthenticationInterface.LdapUnbind(adconnect);
                                    }
                                    else if (InitialParametersClass.IsPlatformLinuxCS())
                                    {
                                        retFlag = ADLogoutForUserCSOnLinux(domain + '\\' + username);
                                    }
                                }
                            }

                            if (InitialParametersClass.bDoAuditLogPrinting)
                            {
                                CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                    "USER ACCOUNT '{0}' SUCCESSFULLY CONNECTED TO ACTIVE DIRECTORY SERVER", utoken.UserName);
                            }
                            retFlag = true;
                        }
                        else if (InitialParametersClass.bDoAuditLogPrinting)
                        {
                            CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                "USER ACCOUNT '{0}' FAILED CONNECTING TO ACTIVE DIRECTORY SERVER", utoken.UserName);
                        }
                    }
                    else
                        throw new InvalidOperationException("Authentication is not currently enabled on the controller");
                }
                catch (Exception e)
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Error("ActiveDirectoryLogin", "Error occurred while attempting to login user to the system: " + e.Message);
                    }
                    throw;
                }
            }

            return retFlag;
        }

        /// <summary>
        /// Releases the authentication seesion with an LDAP / AD server
        /// </summary>
        /// <remarks>
        /// Some authentication sessions with an LDAP / AD server remain connurrently active and require explicit deallocation 
        /// </remarks>
        public static bool ActiveDirectoryLogout(ref UserToken utoken)
        {
            bool retFlag = false;

            if (InCloudSync)
            {
                return false;
            }

            try
            {
                if (Authentication.Enabled == true)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            // Refuses tokens from a domain login, seen as m_adconnect of 0 or
                            // more. Under the AA service it also refuses contexts for which
                            // isLocalAuth returns 0. Only a local token that went through
                            // ActiveDirectoryLogin continues.
                            if (utoken.m_adconnect >= 0 || (SupportsAAService && 
                                ((int)AAServiceGetCalls.isLocalAuth(utoken.ContextStorage.Context) == 0)))
                            {
                                if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                        "ADLOGOUT IS NOT AVAILABLE WHEN LOGGED INTO THE SYSTEM AS AN ACTIVE DIRECTORY DOMAIN USER.");
                                }
                                throw new InvalidOperationException("ActiveDirectoryLogout is not available when logged into the system as an active directory domain user.");
                            }
                            else if (utoken.m_localusersadconnect >= 0)
                            {
                                // Each platform closes the session its own way. Under the AA
                                // service no session was kept open, so only the marker value from
                                // ActiveDirectoryLogin is checked.
                                if (InitialParametersClass.IsPlatformWindowsCe())
                                {
                                    retFlag = AuthenticationInterface.LdapUnbind(utoken.m_localusersadconnect);
                                }
                                else if (InitialParametersClass.IsPlatformLinuxCS())
                                {
                                    if (SupportsAAService)
                                    {
                                        if (utoken.m_localusersadconnect == AA_SERVICE_AD_LOGIN_FOR_LOCAL)
                                        {
                                            retFlag = true;
                                        }
                                    }
                                    else
                                    {
                                        retFlag = ADLogoutForUserCSOnLinux(utoken.m_localusersdomainusername);
                                    }
                                }
                                else
                                {
                                    throw new NotSupportedException("Active Directory Logout is not supported on this platform.");
                                }
                                // Clears the directory fields with the same remove, change and add
                                // sequence as ActiveDirectoryLogin, so the stored entry keeps
                                // matching the caller's token.
                                if (retFlag)
                                {
                                    try
                                    {
                                        RemoveToken(utoken);
                                        utoken.m_localusersadconnect = -1;
                                        utoken.m_localusersdomainusername = string.Empty;
                                        AddToken(utoken);
                                        retFlag = true;
                                    }
                                    catch (Exception e)
                                    {
                                        if (InitialParametersClass.IsShowExtraDevEnabled)
                                        {
                                            ErrorLog.Exception("Authentication.ActiveDirectoryLogout: ", e);
                                        }
                                        throw new SystemException();
                                    }
                                }
                                else if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                        "USER ACCOUNT '{0}' FAILED DISCONNECTING FROM ACTIVE DIRECTORY SERVER", utoken.UserName);
                                }
                            }
                            else
                            {
                                if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, utoken.UserName,
                                        "USER ACCOUNT '{0}' IS NOT CONNECTECTED TO ACTIVE DIRECTORY SERVER", utoken.UserName);
                                }
                                // Reached when m_localusersadconnect is -1, that is, no
                                // ActiveDirectoryLogin was done on this token.
                                throw new InvalidOperationException(String.Format("User account '{0}' is not connected to active directory server.", utoken.UserName));
                            }
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                    else
                        throw new ArgumentException("Invalid token passed to this method");
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("ActiveDirectoryLogout", "Error occurred while attempting to logout user from the system: " + e.Message);
                }
                throw;
            }

            return retFlag;
        }

        /// <summary>
        /// Native result 0 is success. Any other value returns false, leaving accessLevel and
        /// connectionId as the native call left them.
        /// </summary>
        private static bool ADLoginForUserCSOnLinux(string domainName, string userName, string password, ref uint accessLevel, ref int connectionId)
        {
            var result = AuthenticationInterface.AuthOnCSOnLinux.ValidateDomainUser(domainName, userName, password, ref accessLevel, ref connectionId);
            if (result != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty name throws ArgumentException; native result 0 is success, and any other value
        /// returns false.
        /// </summary>
        private static bool ADLogoutForUserCSOnLinux(string domainUserName)
        {
            bool retFlag = false;

            if (string.IsNullOrEmpty(domainUserName))
            {
                throw new ArgumentException("Arguments provided to a method is not valid");
            }

            int result = AuthenticationInterface.AuthOnCSOnLinux.LogoutDomainUser(domainUserName);
            if (result == 0)
            {
                retFlag = true;
            }

            return retFlag;
        }

        private static uint GetAccessLevelForUserCSOnLinux(string userName)
        {
            uint accessLevel = AuthenticationInterface.AuthOnCSOnLinux.GetAccessLevel(userName);
            return accessLevel;
        }

        /// <summary>
        /// Picks the native source by platform. The level comes back as raw bits that the caller
        /// casts to UserAuthenticationLevelEnum, so a value outside the named levels passes through
        /// unchanged.
        /// </summary>
        private static uint GetAccessLevelInternal(string userName)
        {
            if (InitialParametersClass.IsPlatformWindowsCe())
            {
                return AuthenticationInterface.GetAccessLevel(userName);
            }

            //CP3 Linux
            if (InitialParametersClass.IsPlatformLinuxCS())
            {
                return GetAccessLevelForUserCSOnLinux(userName);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the access level of the specified user
        /// </summary>
        /// <remarks>
        /// It is assumed the access information is global to the processor not to the current
        /// ProgramID. I added this in case we need a 'differentiated' model in the future
        /// hence the reference to the token.
        /// </remarks>
        public static UserAuthenticationLevelEnum GetAccessLevelForSpecifiedUser(UserToken utoken, string userName)
        {
            // An invalid token returns NoAccess without throwing, so NoAccess on its own does not
            // distinguish a rejected call from a user who has no access.
            UserAuthenticationLevelEnum retval = UserAuthenticationLevelEnum.NoAccess;
            try
            {
                if (Authentication.Enabled)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            if (String.IsNullOrEmpty(userName))
                            {
                                throw new System.ArgumentNullException(userName);
                            }
                            retval = (UserAuthenticationLevelEnum)GetAccessLevelInternal(userName);
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("GetAccessLevelForSpecifiedUser", "Error occurred when attempting to retrieve the access level of this user. " + e.Message);
                }
                throw;
            }

            return retval;
        }

        /// <summary>
        /// Retrieves the list of groups that the user belongs to.
        /// </summary>
        /// <remarks>
        /// The user information will be retrieved from the controller or from an Active
        /// Directory if the token was created after the ADLogin call.
        /// </remarks>
        public static List<string> GetGroupsForSpecifiedUser(UserToken utoken, string userName)
        {
            try
            {
                if (Authentication.Enabled)
                {
                    if (Authentication.IsTokenValid(ref utoken) == true)
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            if (String.IsNullOrEmpty(userName))
                            {
                                throw new System.ArgumentNullException(userName);
                            }

                            // On Windows CE a missing GroupAccounts key gives null, and registry
                            // errors give the groups found up to that point.
                            List<string> groupList = GetGroupsOfUser(userName);

                            return groupList;
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                    else
                    {
                        // An invalid token returns null rather than throwing.
                        return null;
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("GetGroupsForSpecifiedUser", "Error occurred when attempting to retrieve the groups a user belongs to. " + e.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// The native call writes a comma-separated list into a 1000-character builder, whose
        /// capacity is passed as the limit.
        /// </summary>
        private static StringBuilder GetGroupsOfUser4(string userName)
        {
            StringBuilder sb = new StringBuilder(1000);
            AuthenticationInterface.AuthOnCSOnLinux.GetGroupsOfUser(userName, sb, sb.Capacity);
            return sb;
        }

        /// <summary>
        /// On Linux the native layer is asked, after a firmware check. On Windows CE every group
        /// key under GroupAccounts is scanned for the user in its Users list.
        /// </summary>
        private static List<string> GetGroupsOfUser(string userName)
        {
            RegistryKey preKey = null;
            RegistryKey regKey = null;
            List<string> groupList = new List<string>();
            var minUnixGroupsForUserSupport = new Version("2.4617.00017");

            //CP3 Linux
            if (InitialParametersClass.IsPlatformLinuxCS())
            {
                if (InitialParametersClass.m_FirmwareVersionAsVersion < minUnixGroupsForUserSupport)
                {
                    throw new NotSupportedException(
                        String.Format("GetGroupsForSpecifiedUser requires a firmware version of {0} or higher", minUnixGroupsForUserSupport));
                }

                // Empty entries are dropped. Example: "admins,operators," gives admins and
                // operators.
                groupList = GetGroupsOfUser4(userName).ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            else
            {

                //CE
                try
                {
                    // Names are compared in upper case, so "Admin" matches "ADMIN" in a group's
                    // Users list.
                    string formatStr = userName.ToUpper();
                    var regPath = "Comm\\Security\\GroupAccounts";
                    preKey = Registry.LocalMachine.OpenSubKey(regPath);
                    if (null == preKey)
                    {
                        // A missing GroupAccounts key returns null, not an empty list.
                        return null;
                    }
                    var preKeyArray = preKey.GetSubKeyNames();
                    foreach (var keyName in preKeyArray)
                    {
                        var notationStr = regPath + "\\" + keyName;
                        regKey = Registry.LocalMachine.OpenSubKey(notationStr);
                        if (null != regKey)
                        {
                            // Users is read as a multi-string value; a group without it, or
                            // holding another value type, is skipped.
                            var users = regKey.GetValue("Users") as String[];
                            if (null != users)
                            {
                                foreach (var user in users)
                                {
                                    if (user.ToUpper().Equals(formatStr))
                                    {
                                        groupList.Add(keyName);
                                    }
                                }
                            }
                            regKey.Close();
                            regKey = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and not rethrown, so a partial list may be returned.
                    Logger.Error("GetGroupsOfUser", "Error finding groups user belongs to: " + e.Message + "\r\n");
                }
                finally
                {
                    if (null != regKey)
                    {
                        regKey.Close();
                    }
                    if (null != preKey)
                    {
                        preKey.Close();
                    }
                }
            }

            return groupList;
        }

        /// <summary>
        /// Wraps the native context in a new ContextStorage only when the credentials were
        /// accepted. Otherwise the token keeps the storage it had, which for a new token is null.
        /// </summary>
        private static bool AAService_ValidateUser(string userName, string password, string remoteIp, ref UserToken token)
        {
            bool valid = false;
            IntPtr ctx = IntPtr.Zero;

            // safe to pass null reference to AAS
            AuthenticationInterface.VerifyUser(userName, password, remoteIp, ref valid, ref ctx);
            
            if (valid)
            {
                token.ContextStorage = new ContextStorage { Context = ctx };
            }

            return valid;
        }


        /// <summary>
        /// Same steps as AAService_ValidateUser, but the service checks the local user together
        /// with a domain account.
        /// </summary>
        private static bool AAService_ValidateUserWithDomain(string userName, string password, string domainUserName, string domainPasword, ref UserToken token)
        {
            bool valid = false;
            IntPtr ctx = IntPtr.Zero;

            // safe to pass null reference to AAS
            AuthenticationInterface.VerifyLocalUserWithDomainAccount(userName, password, domainUserName, domainPasword, ref valid, ref ctx);

            if (valid)
            {
                token.ContextStorage = new ContextStorage { Context = ctx };
            }

            return valid;
        }

        /// <summary>
        /// Generates an access token for the user and caches it so it can be verified 
        /// when the user calls the external methods
        /// </summary>
        /// <remarks>
        /// This token only serves the local system verification. If user credentials are to be
        /// authenticated against an Active Directory, see the call 'ActiveDirectoryLogin'
        /// </remarks>
        public static UserToken GetAuthenticationToken(string username, string password)
        {
            // Starts from a token with Valid false and both connection ids at -1; a rejected login
            // returns this token instead of throwing.
            UserToken retToken = new UserToken();
            retToken.ADConnect = -1;
            retToken.m_localusersadconnect = -1;
            retToken.m_localusersdomainusername = String.Empty;
            retToken.UserName = String.Empty;
            retToken.Password = String.Empty;
            retToken.Access = UserAuthenticationLevelEnum.NoAccess;
            retToken.Valid = false;

            try
            {
                if (Authentication.Enabled)
                {
                    // An empty name or password throws, while wrong credentials only produce an
                    // unregistered token.
                    if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
                    {
                        throw new ArgumentException("Arguments provided to a method is not valid");
                    }

                    if (SupportsAAService)
                    {
                        // in case of failure we just return retToken, do not free the returned context
                        bool valid = AAService_ValidateUser(username, password, null, ref retToken);

                        if (valid)
                        {
                            // Under the AA service AddToken returns at once, so the token's
                            // context is its only record.
                            AddToken(retToken);
                        }
                    }
                    else
                    {
                        uint accessLevel = 0;
                        int adCon = -1;
                        // adCon comes back as 0 or more when the credentials belong to a domain
                        // account. The user name is then also stored as the domain name that the
                        // Linux logout in ReleaseAuthenticationToken uses.
                        if (AuthenticationInterface.VerifyUser(username, password, ref accessLevel, ref adCon))
                        {
                            retToken.UserName = username;
                            retToken.Password = password;
                            retToken.Access = (UserAuthenticationLevelEnum)accessLevel;
                            retToken.ADConnect = adCon;
                            retToken.Valid = true;

                            if (retToken.ADConnect >= 0)
                            {
                                retToken.m_localusersdomainusername = username;
                            }
                            // Stored only on success. Without the AA service, an unstored token
                            // passes IsTokenValid only for application 0.
                            AddToken(retToken);
                        }
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                // Logged in every case, not only with extra output, and then rethrown.
                Logger.Error("GetAuthenticationToken", "Error verifying user: " + e.Message);
                throw;
            }

            return retToken;
        }

        /// <summary>
        /// Same steps as the two-argument GetAuthenticationToken, but it passes the client address
        /// to the verifier and returns the token through an out parameter. The argument and enabled
        /// checks are left to its caller.
        /// </summary>
        private static void GetAuthenticationTokenAndBlockInternal(string username, string password, string ipAddress, out UserToken token)
        {
            token = new UserToken();
            token.ADConnect = -1;
            token.m_localusersadconnect = -1;
            token.m_localusersdomainusername = String.Empty;
            token.UserName = String.Empty;
            token.Password = String.Empty;
            token.Access = UserAuthenticationLevelEnum.NoAccess;
            token.Valid = false;

            if (SupportsAAService)
            {
                // in case of failure we just return retToken, do not free the returned context
                bool valid = AAService_ValidateUser(username, password, ipAddress, ref token);

                if (valid)
                {
                    AddToken(token);
                }
            }
            else
            {
                uint accessLevel = 0;
                int adCon = -1;
                if (AuthenticationInterface.VerifyUser(username, password, ipAddress, ref accessLevel, ref adCon))
                {
                    token.UserName = username;
                    token.Password = password;
                    token.Access = (UserAuthenticationLevelEnum)accessLevel;
                    token.ADConnect = adCon;
                    token.Valid = true;

                    if (token.ADConnect >= 0)
                    {
                        token.m_localusersdomainusername = username;
                    }
                    AddToken(token);
                }
            }
        }

        /// <summary>
        /// Generates an access token for the user and caches it so it can be verified 
        /// when the user calls the external methods
        /// </summary>
        /// <remarks>
        /// verification fails after a specific number of retries are reached on a cloud based
        /// authentication system None
        /// </remarks>
        public static UserToken GetAuthenticationToken(string username, string password, string ipAddress)
        {
            UserToken retToken;

            try
            {
                if (Authentication.Enabled)
                {
                    if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password) || String.IsNullOrEmpty(ipAddress))
                    {
                        throw new ArgumentException("Arguments provided to a method is not valid");
                    }

                    // Windows CE uses the overload without an address, so ipAddress has no effect
                    // there; other platforms throw.
                    if (InitialParametersClass.IsPlatformWindowsCe())
                    {
                        retToken = GetAuthenticationToken(username, password);
                    }
                    else if (InitialParametersClass.IsPlatformLinuxCS())
                    {
                        GetAuthenticationTokenAndBlockInternal(username, password, ipAddress, out retToken);
                    }
                    else
                    {
                        throw new InvalidOperationException("Feature is not currently supported on the controller.");
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (MissingMethodException)
            {
                // A missing native method means the firmware lacks the call that takes an address.
                throw new NotSupportedException(String.Format("Method not supported on current firmware version."));
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error("GetAuthenticationToken", "Error verifying user: " + e);
                }
                throw;
            }

            return retToken;
        }

        /// <summary>
        /// Generates an access token for the user and caches it so it can be verified 
        /// when the user calls the external methods
        /// </summary>
        /// <remarks>
        /// This token only serves the local system verification. If user credentials are to be
        /// authenticated against an Active Directory, see the call 'ActiveDirectoryLogin'
        /// </remarks>
        public static UserToken GetAuthenticationToken(string username, string password, string domainUsername, string domainPassword)
        {
            UserToken retToken = new UserToken();
            retToken.ADConnect = -1;
            retToken.m_localusersadconnect = -1;
            retToken.UserName = String.Empty;
            retToken.Password = String.Empty;
            retToken.Access = UserAuthenticationLevelEnum.NoAccess;
            retToken.Valid = false;
            retToken.m_localusersdomainusername = String.Empty;

            try
            {
                if (Authentication.Enabled)
                {
                    // All four values are required; an empty one throws before any verification.
                    if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password) ||
                        String.IsNullOrEmpty(domainUsername) || String.IsNullOrEmpty(domainPassword))
                    {
                        throw new ArgumentException("Arguments provided to a method is not valid");
                    }

                    if (SupportsAAService)
                    {
                        // in case of failure we just return retToken, do not free the returned context
                        bool valid = AAService_ValidateUserWithDomain(username, password, domainUsername, domainPassword, ref retToken);

                        if (valid)
                        {
                            AddToken(retToken);
                        }
                    }
                    else
                    {
                        uint accessLevel = 0;
                        int adCon = -1;
                        // On success with adCon of 0 or more, the domain user name, not the local
                        // one, is stored for the Linux logout in ReleaseAuthenticationToken.
                        if (AuthenticationInterface.VerifyUser(username, password, domainUsername, domainPassword, ref accessLevel, ref adCon))
                        {
                            retToken.UserName = username;
                            retToken.Password = password;
                            retToken.Access = (UserAuthenticationLevelEnum)accessLevel;
                            retToken.ADConnect = adCon;
                            retToken.Valid = true;

                            if (retToken.ADConnect >= 0)
                            {
                                retToken.m_localusersdomainusername = domainUsername;
                            }
                            AddToken(retToken);
                        }
                    }
                }
                else 
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                Logger.Error("GetAuthenticationToken", "Error verifying user: " + e.Message);
                throw;
            }

            return retToken;
        }

        /// <summary>
        /// Logs off and disposes the shared ContextStorage object, so every copy of the token loses
        /// its session. Only this copy's reference is set to null; other copies still point to the
        /// disposed storage.
        /// </summary>
        private static void LogoutAndFreeContext(UserToken token)
        {
            if (token.ContextStorage != null && token.ContextStorage.Context != IntPtr.Zero)
            {
                AuthenticationInterface.LogOff(ref token.ContextStorage.Context);
                token.ContextStorage.Dispose();
                token.ContextStorage = null;
            }
        }

        /// <summary>
        /// Under the AA service the context is logged off and freed, and the list removal then
        /// returns at once. Without the service, a token with a directory connection is removed
        /// only if that connection closes; a failed logout leaves the token stored and returns
        /// false. An invalid token also returns false.
        /// </summary>
        public static bool ReleaseAuthenticationToken(UserToken token)
        {
            bool ret = false;

            try
            {
                if (Authentication.Enabled)
                {
                    if (Authentication.IsTokenValid(ref token) == true)
                    {
                        if (SupportsAAService)
                        {
                            LogoutAndFreeContext(token);
                            RemoveToken(token);
                            ret = true;
                        }
                        else
                        {
                            // Uses ADConnect, so a local token joined by ActiveDirectoryLogin also
                            // has its directory session closed here.
                            if (token.ADConnect >= 0)
                            {
                                bool adLogoutRet = false;
                                if (InitialParametersClass.IsPlatformLinuxCS())
                                {
                                    adLogoutRet = ADLogoutForUserCSOnLinux(token.m_localusersdomainusername);
                                }
                                else
                                {
                                    adLogoutRet = AuthenticationInterface.LdapUnbind(token.ADConnect);
                                }
                                if (adLogoutRet)
                                {
                                    RemoveToken(token);
                                    ret = true;
                                }
                                else if (InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000, token.UserName,
                                        "USER ACCOUNT '{0}' FAILED DISCONNECTING FROM ACTIVE DIRECTORY SERVER", token.UserName);
                                }
                            }
                            else
                            {
                                RemoveToken(token);
                                ret = true;
                            }
                        }
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller");
            }
            catch (Exception e)
            {
                Logger.Error("ReleaseAuthenticationToken", "Error verifying user: " + e.Message + "\r\n");
                throw;
            }

            return ret;
        }
        /// <summary>
        /// The native call fills a 1000-character builder with the user information string and
        /// returns 0 on success; no connection id is involved on Linux.
        /// </summary>
        private static bool GetUserInformationOnLinux(string username, string password, ref string userInformation)
        {
            StringBuilder groupInformation = new StringBuilder(1000);
            if (AuthenticationInterface.AuthOnCSOnLinux.GetUserInformation(username, password, groupInformation, groupInformation.Capacity) == 0)
            {
                userInformation = groupInformation.ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// On Windows CE the credentials are verified first, which may open a directory connection
        /// reported through connectionId. The caller unbinds it when it is 0 or more.
        /// </summary>
        private static bool GetUserInformation(string username, string password, ref int connectionId, ref string userInformation)
        {
            uint accessLevel = 0;

            if (InitialParametersClass.IsPlatformLinuxCS())
            {
                return GetUserInformationOnLinux(username, password, ref userInformation);
            }
            
            if (AuthenticationInterface.VerifyUser(username, password, ref accessLevel, ref connectionId))
            {
                if (AuthenticationInterface.UserInformation(username, connectionId, ref userInformation))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes a null old password on to the four-argument overload.
        /// </summary>
        public static bool UpdatePassword(ref UserToken utoken, string username, string password)
        {
            return Authentication.UpdatePassword(ref utoken, username, password, null);
        }

        public static bool UpdatePassword(ref UserToken utoken, string username, string password, string oldPassword)
        {
            bool ret = false;

            try
            {
                if (Authentication.Enabled)
                {
                    // An invalid token returns false without throwing.
                    if (Authentication.IsTokenValid(ref utoken))
                    {
                        if (IsTokenAdmin(utoken))
                        {
                            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
                            {
                                throw new ArgumentException("Arguments provided to the method are not valid");
                            }

                            //Is the change in password compatible within the bounds set?
                            ePasswordRules errors;
                            string errorText;
                            // The new password must pass the registry rules and, on Linux with
                            // MinPasswordChange set, the similarity check against oldPassword. A
                            // failure throws ArgumentException, and no update is attempted.
                            if (Authentication.ValidatePassword(password, oldPassword, out errors, out errorText) == false)
                            {
                                throw new System.ArgumentException(" Password does not satisfy current system rules.");
                            }
                            // Failures of the platform call come back as false, not as exceptions,
                            // because both platform helpers catch and log them.
                            ret = UpdatePasswordForSpecifiedUser(username, password);
                        }
                        else
                            throw new PrivilegeException("Higher privileges are required to use this method");
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is currently disabled on the controller.");
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Error("Error: " + e.ToString() + "while updating password ");
                }
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Platforms other than Windows CE and Linux return false rather than throwing.
        /// </summary>
        private static bool UpdatePasswordForSpecifiedUser(string username, string password)
        {
            if (InitialParametersClass.IsPlatformWindowsCe())
            {
                return UpdatePasswordForSpecifiedUserOnCE(username, password);
            }

            //CP3 Linux
            if (InitialParametersClass.IsPlatformLinuxCS())
            {
                return UpdatePasswordForSpecifiedUserOnLinux(username, password);
            }

            return false;
        }

        /// <summary>
        /// Native 0 is success. Other codes are logged with their value, and exceptions are logged
        /// and not rethrown, so the caller sees only false.
        /// </summary>
        private static bool UpdatePasswordForSpecifiedUserOnLinux(string username, string password)
        {
            bool success = false;
            int result = 0;

            try
            {
                result = AuthenticationInterface.AuthOnCSOnLinux.ChangeUserPassword(username, password);

                if (result == 0)
                {
                    success = true;
                } 
                else
                {
                    Logger.Error(String.Format("Update Password returns failure - {0} \r\n", result));
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("UpdatePassword", ex);
            }

            return success;
        }

        /// <summary>
        /// Passes null as the third argument of the native update and treats any result other than
        /// SUCCESS as failure, logging the result.
        /// </summary>
        private static bool UpdatePasswordForSpecifiedUserOnCE(string username, string password)
        {
            bool success = false;
            try
            {
                AuthenticationInterface.PASSWORD_UPDATE_RESULT result = AuthenticationInterface.UpdatePassword(username, password, null);
                if (result == AuthenticationInterface.PASSWORD_UPDATE_RESULT.SUCCESS)
                {
                    success = true;
                }
                else
                {
                    Logger.Error(String.Format("Update Password returns failure - {0} \r\n", result));
                }
            }
            catch (Exception e)
            {
                Logger.Exception("UpdatePassword", e);
            }
            return success;
        }

        /// <summary>
        /// Under the AA service a full token is created and released within the call, so no session
        /// outlives it. A login that needs a challenge returns the name with empty Access and
        /// Authenticated false. Without the service, the native information string is parsed.
        /// </summary>
        public static UserInformation ValidateUserInformation(string username, string password)
        {
            UserInformation userInfo = new UserInformation();
            userInfo.Authenticated = false;

            String userInformation = String.Empty;
            int connectionId = -1;
            try
            {
                if (Authentication.Enabled)
                {
                    if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
                    {
                        throw new ArgumentException("Arguments provided to a method is not valid");
                    }

                    if (SupportsAAService)
                    {
                        UserToken userToken = GetAuthenticationToken(username, password);

                        // True here only when the token got a context, or when the program is
                        // application 0.
                        if (IsTokenValid(ref userToken))
                        {
                            var state = userToken.State;
                            if (state == eTokenAuthenticatedState.Authenticated || state == eTokenAuthenticatedState.ChallengeRequested)
                            {
                                userInfo.UserName = userToken.UserName;

                                if (state == eTokenAuthenticatedState.ChallengeRequested)
                                {
                                    userInfo.Access = string.Empty;
                                }
                                else
                                {
                                    userInfo.Access = userToken.Access.ToString();
                                    userInfo.Authenticated = true;
                                }
                            }
                        }

                        // release the Context memory, so that no AAService context memory leaks
                        ReleaseAuthenticationToken(userToken);
                    }
                    else 
                    {
                        // CESI domain services
                        if (GetUserInformation(username, password, ref connectionId, ref userInformation))
                        {
                            //The string that is returned to UserInformation starts with the username.
                            //It is then followed by the access level. Finally it is followed by 0..N
                            //registry groups the user is apart of.
                            userInformation = userInformation.Trim();

                            //Windows CE and CP3 Linux uses a different delimiter to parse out the UserInformation response
                            string[] wordTokens = userInformation.Split('|', ',');

                            //wordTokens[0] is expected to be the username
                            userInfo.UserName = wordTokens[0].Trim();

                            // Example: "user1|Administrator|Admins,,Ops" splits into user1,
                            // Administrator, Admins, an empty entry and Ops. UserName becomes
                            // user1, Access becomes Administrator, and Groups become Admins and
                            // Ops.
                            if (wordTokens.Length >= 2)
                            {
                                //wordTokens[1] is expected to be the access
                                bool foundAccess = false;

                                // Empty entries are skipped before the first non-empty one is
                                // taken as the access level, so a doubled delimiter does not move
                                // a group into Access or the level into Groups.
                                for (uint i = 1; i < wordTokens.Length; i++)
                                {
                                    //Make sure this is not an empty string. If it is, skip it.
                                    if (wordTokens[i].Length <= 0)
                                    {
                                        continue;
                                    }

                                    if (foundAccess == false)
                                    {
                                        userInfo.Access = wordTokens[i].Trim();
                                        foundAccess = true;
                                    }
                                    else
                                    {
                                        userInfo.Groups.Add(wordTokens[i].Trim());
                                    }
                                }
                            }
                            // Set whenever the native lookup succeeded, even if the string held
                            // only a user name.
                            userInfo.Authenticated = true;

                            // Only the Windows CE path opens a connection; on Linux connectionId
                            // stays -1 and nothing is unbound.
                            if (connectionId >= 0)
                            {
                                AuthenticationInterface.LdapUnbind(connectionId);
                            }
                        }
                    }
                }
                else
                    throw new InvalidOperationException("Authentication is not currently enabled on the controller.");
            }
            catch (Exception e)
            {
                Logger.Error("ValidateUserInformation", "Error exception occurred while validating user: " + e.Message + "\r\n");
                throw;
            }

            return userInfo;
        }

        /// <summary>
        /// Consulted only through InCloudSync, and only when audit log printing is on.
        /// </summary>
        private static bool CloudControl()
        {
            return AuthenticationInterface.IsCloudInControl();
        }

        #region User Page Authentication

        /// <summary>
        /// Native 0 is success. -1 is logged, and any other code returns false without logging.
        /// </summary>
        private static bool SetUserPageAuthCSOnLinux(bool paramNewState)
        {
            var result = AuthenticationInterface.AuthOnCSOnLinux.SetUserPageAuth(paramNewState);
            if (result == -1)
            {
                Logger.Error("SetUserPageAuthCSOnLinux", "Error occurred");
            }

            return result == 0 ? true : false;
        }

        /// <summary>
        /// On Windows CE the native call also receives the current authentication and forced-mode
        /// flags; Linux needs only the new state.
        /// </summary>
        private static bool SetUserPageAuth(bool paramNewState)
        {
            bool ret = false;

            if (InitialParametersClass.IsPlatformWindowsCe())
            {
                ret = AuthenticationInterface.SetUserPageAuth(paramNewState, InitialParametersClass.IsAuthenticationEnabled, InitialParametersClass.m_bInForcedAuthMode);
            }
            else if (InitialParametersClass.IsPlatformLinuxCS())
            {
                ret = SetUserPageAuthCSOnLinux(paramNewState);
            }
            else
            {
                throw new NotSupportedException();
            }

            return ret;
        }

        /// <summary>
        /// Linux reports the feature as enabled for any positive native value.
        /// </summary>
        private static bool IsUserPageAuthEnabledInternal()
        {
            bool ret = false;

            if (InitialParametersClass.IsPlatformWindowsCe())
            {
                ret = AuthenticationInterface.IsUserPageAuthEnabled(InitialParametersClass.m_bInForcedAuthMode);
            }
            else if (InitialParametersClass.IsPlatformLinuxCS())
            {
                ret = AuthenticationInterface.AuthOnCSOnLinux.IsUserPageAuthEnabled() > 0 ? true : false;
            }
            else
            {
                throw new NotSupportedException();
            }

            return ret;
        }

        /// <summary>
        /// Check if user page authentication is enabled
        /// </summary>
        /// <remarks>
        /// Use this method to determine whether the user page authentication is enabled
        /// </remarks>
        private static bool IsUserPageAuthEnabled()
        {
            bool ret = false;
            Version minFirmwareVersionSupported = null;

            try
            {

                // True only when the firmware has the feature, forced authentication mode is on,
                // and the platform reports the feature enabled. With forced mode off it reads
                // false without asking the platform.
                if (QueryFirmwareSupport(eFirmwareFeature.UserPageAuthentication, out minFirmwareVersionSupported))
                {
                    if (IsForcedAuthModeOnInternal())
                    {
                        ret = IsUserPageAuthEnabledInternal();
                    }
                }
                else if (minFirmwareVersionSupported != null)
                {
                    // QueryFirmwareSupport sets a version whenever it returns, so firmware without
                    // the feature always reaches this throw.
                    throw new NotSupportedException(
                        String.Format("Minimum firmware {0} required.", minFirmwareVersionSupported.ToString()));
                }
            }
            catch (Exception e)
            {
                Logger.Error("IsUserPageAuthEnabled", "Error exception occurred while checking user authentication state: " + e.Message + "\r\n");
                throw;
            }

            return ret;

        }

        /// <summary>
        /// Windows CE reads the cached flag from the initial parameters; Linux asks the native
        /// layer and counts only 1 as on.
        /// </summary>
        private static bool IsForcedAuthModeOnInternal()
        {
            bool ret = false;

            if (InitialParametersClass.IsPlatformWindowsCe())
            {
                ret = InitialParametersClass.m_bInForcedAuthMode;
            }
            else if (InitialParametersClass.IsPlatformLinuxCS())
            {
                ret = (AuthenticationInterface.AuthOnCSOnLinux.IsForcedAuthModeEnabled() == 1);
            }
            else
            {
                throw new NotSupportedException();
            }

            return ret;
        }

        /// <summary>
        /// Check if the forced authentication mode is on.
        /// </summary>
        /// <remarks>
        /// Use this method to determine whether the forced authentication is on.
        /// If authentication mode is TLS_AUTHENTICATION (secure), then the forced authentication mode is off,
        /// otherwise (non secure) it is on.
        /// </remarks>
        internal static bool IsForcedAuthModeOn()
        {
            bool ret = false;
            Version minFirmwareVersionSupported = null;

            try
            {
                // Without the feature on this firmware, the method throws rather than returning
                // false.
                if (QueryFirmwareSupport(eFirmwareFeature.UserPageAuthentication, out minFirmwareVersionSupported))
                {
                    ret = IsForcedAuthModeOnInternal();
                }
                else if (minFirmwareVersionSupported != null)
                {
                    throw new NotSupportedException(
                        String.Format("Minimum firmware {0} required.", minFirmwareVersionSupported.ToString()));
                }
            }
            catch (Exception e)
            {
                Logger.Error("IsForcedAuthModeOn", "Error exception occurred while checking forced authentication state: " + e.Message + "\r\n");
                throw;
            }

            return ret;

        }

        /// <summary>
        /// Compares the running firmware with the feature's minimum for this platform. Example on
        /// Linux: firmware 2.4361.2171 or later returns true, while 2.4000.0 returns false and
        /// reports 2.4361.2171 as the minimum, which callers put into their NotSupportedException.
        /// Other platforms throw NotSupportedException.
        /// </summary>
        private static bool QueryFirmwareSupport (eFirmwareFeature paramFeature, out Version paramMinFirmwareFeatureSupportedVersion)
        {
            bool ret = false;
            Version minFeatureFw = null;

            if (InitialParametersClass.IsPlatformWindowsCe())
            {
                switch (paramFeature)
                {
                    case eFirmwareFeature.UserPageAuthentication:
                        minFeatureFw = new Version("1.602.0002");
                        break;
                    default:
                        break;
                }

            }
            else if (InitialParametersClass.IsPlatformLinuxCS())
            {
                switch (paramFeature)
                {
                    case eFirmwareFeature.UserPageAuthentication:
                        minFeatureFw = new Version("2.4361.02171");
                        break;
                    default:
                        break;
                }
            }
            else
            {
                throw new NotSupportedException();
            }

            if (minFeatureFw != null)
            {
                if (InitialParametersClass.m_FirmwareVersionAsVersion >= minFeatureFw)
                {
                    ret = true;
                }
                paramMinFirmwareFeatureSupportedVersion = minFeatureFw;
            }
            else
            {
                // A feature with no minimum on this platform returns false with version 0.
                paramMinFirmwareFeatureSupportedVersion = new Version("0");
            }

            return ret;
        }

        /// <summary>
        /// Changes the state of the user page authentication
        /// </summary>
        /// <remarks>
        /// Caller must supply an Administrator user token
        /// </remarks>
        public static bool SetUserPageAuthentication(UserToken paramUserToken, bool paramState)
        {
            bool ret = false;
            Version minFirmwareVersionSupported = null;

            try
            {
                if (QueryFirmwareSupport(eFirmwareFeature.UserPageAuthentication, out minFirmwareVersionSupported))
                {
                    if (Authentication.Enabled)
                    {
                        // The setting can be changed only while forced authentication mode is on;
                        // otherwise the call throws.
                        if (IsForcedAuthModeOn())
                        {
                            if (Authentication.IsTokenValid(ref paramUserToken) == true)
                            {
                                // Asking for the current state succeeds without the admin check or
                                // a native call, and still writes the audit entry.
                                if (IsUserPageAuthEnabled() == paramState)
                                {
                                    // no need to change the state.
                                    ret = true;
                                }
                                else if (IsTokenAdmin(paramUserToken))
                                {
                                    ret = SetUserPageAuth(paramState);
                                }
                                else
                                {
                                    throw new PrivilegeException("Higher privileges are required to use this method");
                                }

                                if (ret && InitialParametersClass.bDoAuditLogPrinting)
                                {
                                    CrestronEnvironment.PrintToAuditLog(4000,
                                        paramUserToken.UserName, "USER ACCOUNT '{0}' {1} USER AUTHENTICATION.", 
                                        paramUserToken.UserName, (paramState ? "ENABLED" : "DISABLED"));
                                }
                            }
                            else
                                throw new ArgumentException("Invalid token passed to this method.");
                        }
                        else
                            throw new InvalidOperationException("Feature is not currently supported on the controller.");
                    }
                    else
                        throw new InvalidOperationException("Authentication is not currently enabled on the controller.");
                }
                else if (minFirmwareVersionSupported != null)
                {
                    throw new NotSupportedException(
                        String.Format("Minimum firmware {0} required.", minFirmwareVersionSupported.ToString()));
                }
            }
            catch (Exception e)
            {
                Logger.Error("SetUserPageAuthentication", "Error exception occurred while setting user authentication state: " + e.Message + "\r\n");
                throw;
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Guards every read and write of UTokenRec; created only when the AA service is absent.
        /// </summary>
        private static readonly CCriticalSection m_tokensection;
        /// <summary>
        /// Tokens issued without the AA service, newest first, stored with Access cleared and
        /// matched by struct equality over all other fields.
        /// </summary>
        private static readonly LinkedList<UserToken> UTokenRec;
        #endregion
    }
}
