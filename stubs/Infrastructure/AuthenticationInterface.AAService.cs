/*
 * Stand-in for the host's authentication and authorization service (on when the host setting
 * HKLM\Crestron\System\SupportsAAService is non-zero): a sign-in gives a context over the same
 * accounts as AuthenticationInterface.cs. A user with a one-time code set (host setting
 * HKLM\Comm\Security\UserAccounts\<user>\OneTimeCode) is first challenged for it; the right
 * answer authorizes the context and uses the code up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Level = Crestron.SimplSharp.CrestronAuthentication.Authentication.UserAuthenticationLevelEnum;

namespace Crestron.Infrastructure
{
    /// <summary>
    /// Sign-in contexts are handles numbered from a counter and kept in a locked dictionary.
    /// VerifyUser adds one only after the password check passes, in the challenged state when the
    /// user has a one-time code. AuthenticateChallangeResponse moves a challenged context to
    /// authorized when the response equals the registry value, and deletes that value. The getters
    /// look the handle up and copy ASCII text into the caller's buffer with no terminator,
    /// answering BufferTooSmall when it does not fit. A freed or unknown handle gives
    /// InvalidContext.
    /// </summary>
    public enum AAServiceErrorCode
    {
        NoError,
        InvalidContext,
        BufferTooSmall,
    }

    public enum AuthenticationStateCtx
    {
        NA,
        Failed,
        Authenticated,
        AuthorizationFail,
        ChallengeRequested,
        Authorized,
    }

    public static partial class AuthenticationInterface
    {
        internal class Context
        {
            public string UserName;
            public AuthenticationStateCtx State;
            public string Message = string.Empty;
        }

        private static readonly Dictionary<IntPtr, Context> _contexts = new Dictionary<IntPtr, Context>();
        private static int _lastContext;

        internal static Context Find(IntPtr context)
        {
            lock (_contexts)
            {
                Context found;
                return _contexts.TryGetValue(context, out found) ? found : null;
            }
        }

        private static string OneTimeCodeKey(string userName)
        {
            return @"Comm\Security\UserAccounts\" + userName;
        }

        /// <summary>A context for the user when the password is right (valid), else none.</summary>
        public static void VerifyUser(string userName, string password, string remoteIp, ref bool valid, ref IntPtr context)
        {
            valid = Use(false, s => Check(s, userName, password));
            if (!valid)
                return;
            var created = new Context { UserName = userName, State = AuthenticationStateCtx.Authorized };
            if (!string.IsNullOrEmpty(HostSettings.Get(OneTimeCodeKey(userName), "OneTimeCode", string.Empty)))
            {
                created.State = AuthenticationStateCtx.ChallengeRequested;
                created.Message = "Enter the one-time code for " + userName;
            }
            lock (_contexts)
            {
                context = new IntPtr(++_lastContext);
                _contexts[context] = created;
            }
        }

        public static void VerifyLocalUserWithDomainAccount(string userName, string password, string domainUserName, string domainPassword, ref bool valid, ref IntPtr context)
        {
            if (CheckDomain(domainUserName, domainPassword))
                VerifyUser(userName, password, null, ref valid, ref context);
        }

        /// <summary>0 when the response is the user's one-time code; the context stays challenged otherwise.</summary>
        public static int AuthenticateChallangeResponse(string response, ref IntPtr context)
        {
            Context found = Find(context);
            if (found == null || found.State != AuthenticationStateCtx.ChallengeRequested)
                return (int)AAServiceErrorCode.InvalidContext;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(OneTimeCodeKey(found.UserName), true))
            {
                if (key == null || response != key.GetValue("OneTimeCode") as string)
                    return -1;
                key.DeleteValue("OneTimeCode");
            }
            found.State = AuthenticationStateCtx.Authorized;
            found.Message = string.Empty;
            return 0;
        }

        public static void FreeContext(ref IntPtr context)
        {
            lock (_contexts)
                _contexts.Remove(context);
            context = IntPtr.Zero;
        }

        public static void LogOff(ref IntPtr context)
        {
            FreeContext(ref context);
        }
    }

    public static class AAServiceGetCalls
    {
        private static AAServiceErrorCode Copy(string text, IntPtr buffer, int size, ref int length)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            if (bytes.Length > size)
                return AAServiceErrorCode.BufferTooSmall;
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            length = bytes.Length;
            return AAServiceErrorCode.NoError;
        }

        public static AAServiceErrorCode getUserName(IntPtr context, IntPtr buffer, int size, ref int length)
        {
            var found = AuthenticationInterface.Find(context);
            return found == null ? AAServiceErrorCode.InvalidContext : Copy(found.UserName, buffer, size, ref length);
        }

        public static AAServiceErrorCode getAuthMessage(IntPtr context, IntPtr buffer, int size, ref int length)
        {
            var found = AuthenticationInterface.Find(context);
            return found == null ? AAServiceErrorCode.InvalidContext : Copy(found.Message, buffer, size, ref length);
        }

        public static AAServiceErrorCode getAuthState(IntPtr context, ref AuthenticationStateCtx state)
        {
            var found = AuthenticationInterface.Find(context);
            if (found == null)
                return AAServiceErrorCode.InvalidContext;
            state = found.State;
            return AAServiceErrorCode.NoError;
        }

        /// <summary>The user's level once authorized; no access before.</summary>
        public static AAServiceErrorCode getAuthAccessLevel(IntPtr context, ref Level accessLevel)
        {
            var found = AuthenticationInterface.Find(context);
            if (found == null)
                return AAServiceErrorCode.InvalidContext;
            accessLevel = found.State == AuthenticationStateCtx.Authorized ? (Level)AuthenticationInterface.GetAccessLevel(found.UserName) : Level.NoAccess;
            return AAServiceErrorCode.NoError;
        }

        /// <summary>1 for a user of the controller, 0 for a domain account (name@domain).</summary>
        public static int isLocalAuth(IntPtr context)
        {
            var found = AuthenticationInterface.Find(context);
            return found != null && found.UserName.Contains("@") ? 0 : 1;
        }
    }
}
