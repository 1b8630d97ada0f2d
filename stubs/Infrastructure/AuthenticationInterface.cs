/*
 * Stand-in for the host's sign-in service. Users (each password kept as a salted PBKDF2 hash)
 * and groups (an access level and members) live in the file accounts.json in the host folder,
 * beside the registry folder that MONO_REGISTRY_PATH names; a user's level is the strongest of
 * its groups'. Groups are mirrored to the registry: HKLM\Comm\Security\GroupAccounts\<group>
 * (AccessRights, Users), groups made on a domain connection under
 * Comm\Security\DomainAccounts\GroupAccounts. A domain account is the user "name@domain" of the
 * same file. Host settings under HKLM\Crestron\System: Authentication (on/off), SecurityMode
 * (bit 0 secure government, bits 1-2 forced authentication), CloudAuthentication (cloud in
 * control), SupportsAAService, SSL; HKLM\Comm\Security: UserPageAuth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Crestron.SimplSharp;
using Microsoft.Win32;
using Newtonsoft.Json;
using Level = Crestron.SimplSharp.CrestronAuthentication.Authentication.UserAuthenticationLevelEnum;

namespace Crestron.Infrastructure
{
    public static partial class AuthenticationInterface
    {
        public enum PASSWORD_UPDATE_RESULT
        {
            SUCCESS,
            INVALID_USER,
        }

        [Flags]
        public enum CrestronAuthenticationAccessPasswordEnum
        {
            None = 0,
            Change = 1 << 6,
        }

        internal class Account
        {
            public string Salt;
            public string Hash;
        }

        internal class Group
        {
            public uint Level;
            public bool Domain;
            public List<string> Users = new List<string>();
        }

        internal class Store
        {
            public Dictionary<string, Account> Users = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, Group> Groups = new Dictionary<string, Group>(StringComparer.OrdinalIgnoreCase);
        }

        private const string AdministratorsGroup = "Administrators";
        private static readonly object _lock = new object();
        private static readonly Dictionary<int, string> _domainSessions = new Dictionary<int, string>();
        private static int _lastSession;

        private static string StorePath
        {
            get
            {
                string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
                return Path.Combine(registry == null ? "." : Path.GetDirectoryName(Path.GetFullPath(registry)), "accounts.json");
            }
        }

        /// <summary>Runs action on the stored accounts; when change, stores them and mirrors the groups to the registry.</summary>
        internal static T Use<T>(bool change, Func<Store, T> action)
        {
            lock (_lock)
            {
                string path = StorePath;
                Store store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : new Store();
                T result = action(store);
                if (!change)
                    return result;
                File.WriteAllText(path, JsonConvert.SerializeObject(store));
                Registry.LocalMachine.DeleteSubKeyTree(@"Comm\Security\GroupAccounts", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Comm\Security\DomainAccounts\GroupAccounts", false);
                foreach (var group in store.Groups)
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey((group.Value.Domain ? @"Comm\Security\DomainAccounts\GroupAccounts\" : @"Comm\Security\GroupAccounts\") + group.Key))
                    {
                        key.SetValue("AccessRights", (int)group.Value.Level, RegistryValueKind.DWord);
                        key.SetValue("Users", group.Value.Users.ToArray(), RegistryValueKind.MultiString);
                    }
                return result;
            }
        }

        private static string Hash(string password, string salt)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), 10000))
                return Convert.ToBase64String(kdf.GetBytes(32));
        }

        private static Account NewAccount(string password)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            var account = new Account { Salt = Convert.ToBase64String(salt) };
            account.Hash = Hash(password, account.Salt);
            return account;
        }

        internal static bool Check(Store store, string userName, string password)
        {
            Account account;
            return userName != null && password != null && store.Users.TryGetValue(userName, out account) && Hash(password, account.Salt) == account.Hash;
        }

        private static IEnumerable<string> GroupsOf(Store store, string userName)
        {
            return store.Groups.Where(g => g.Value.Users.Contains(userName, StringComparer.OrdinalIgnoreCase)).Select(g => g.Key);
        }

        internal static uint LevelOf(Store store, string userName)
        {
            return GroupsOf(store, userName).Select(g => store.Groups[g].Level).DefaultIfEmpty(0u).Max();
        }

        private static string Information(Store store, string userName, string separator)
        {
            return string.Join(separator, new[] { userName, ((Level)LevelOf(store, userName)).ToString() }.Concat(GroupsOf(store, userName)));
        }

        private static bool CheckDomain(string domainUserName, string password)
        {
            string[] parts = domainUserName.Split('\\');
            return Use(false, s => Check(s, parts.Length == 2 ? parts[1] + "@" + parts[0] : domainUserName, password));
        }

        private static int OpenSession(string domainUserName)
        {
            lock (_domainSessions)
            {
                _domainSessions[++_lastSession] = domainUserName;
                return _lastSession;
            }
        }

        private static bool CloseSession(Func<KeyValuePair<int, string>, bool> match)
        {
            lock (_domainSessions)
            {
                var session = _domainSessions.FirstOrDefault(match);
                return session.Value != null && _domainSessions.Remove(session.Key);
            }
        }

        private static void SetSetting(string keyPath, string name, int value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                key.SetValue(name, value);
        }

        private static void SetEnabled(bool enabled)
        {
            SetSetting(@"Crestron\System", "Authentication", enabled ? 1 : 0);
            InitialParametersClass.IsAuthenticationEnabled = enabled;
        }

        internal static bool CreateAdministrator(string userName, string password)
        {
            return Use(true, s =>
            {
                if (s.Users.ContainsKey(userName))
                    return false;
                s.Users[userName] = NewAccount(password);
                if (!s.Groups.ContainsKey(AdministratorsGroup))
                    s.Groups[AdministratorsGroup] = new Group { Level = (uint)Level.Administrator };
                s.Groups[AdministratorsGroup].Users.Add(userName);
                return true;
            });
        }

        public static bool SupportsAAService()
        {
            return HostSettings.Get(@"Crestron\System", "SupportsAAService", 0) != 0;
        }

        public static bool IsCloudInControl()
        {
            return HostSettings.Get(@"Crestron\System", "CloudAuthentication", 0) != 0;
        }

        public static bool AdministratorExists()
        {
            return Use(false, s => s.Users.Keys.Any(u => (LevelOf(s, u) & (uint)Level.Administrator) == (uint)Level.Administrator));
        }

        public static bool DoesUserExist(string userName)
        {
            return Use(false, s => s.Users.ContainsKey(userName));
        }

        public static List<string> GetUsers()
        {
            return Use(false, s => s.Users.Keys.ToList());
        }

        public static uint GetAccessLevel(string userName)
        {
            return Use(false, s => LevelOf(s, userName));
        }

        public static bool VerifyUser(string userName, string password, ref uint accessLevel, ref int adConnect)
        {
            uint level = Use(false, s => Check(s, userName, password) ? LevelOf(s, userName) : uint.MaxValue);
            if (level == uint.MaxValue)
                return false;
            accessLevel = level;
            return true;
        }

        public static bool VerifyUser(string userName, string password, string remoteIp, ref uint accessLevel, ref int adConnect)
        {
            return VerifyUser(userName, password, ref accessLevel, ref adConnect);
        }

        /// <summary>A local user whose domain account is checked too; adConnect is the domain connection.</summary>
        public static bool VerifyUser(string userName, string password, string domainUserName, string domainPassword, ref uint accessLevel, ref int adConnect)
        {
            if (!CheckDomain(domainUserName, domainPassword) || !VerifyUser(userName, password, ref accessLevel, ref adConnect))
                return false;
            adConnect = OpenSession(domainUserName);
            return true;
        }

        public static bool UserInformation(string userName, int connectionId, ref string userInformation)
        {
            string information = Use(false, s => s.Users.ContainsKey(userName) ? Information(s, userName, "|") : null);
            if (information == null)
                return false;
            userInformation = information;
            return true;
        }

        public static bool AddUserToSystem(string userName, string password)
        {
            return Use(true, s =>
            {
                if (s.Users.ContainsKey(userName))
                    return false;
                s.Users[userName] = NewAccount(password);
                return true;
            });
        }

        public static bool RemoveUserFromSystem(string userName)
        {
            return Use(true, s =>
            {
                foreach (var group in s.Groups.Values)
                    group.Users.RemoveAll(u => string.Equals(u, userName, StringComparison.OrdinalIgnoreCase));
                return s.Users.Remove(userName);
            });
        }

        /// <summary>A group of the controller, or of the domain when adConnect is a domain connection.</summary>
        public static bool AddGroupToSystem(int adConnect, string groupName, Level accessLevel)
        {
            return Use(true, s =>
            {
                if (s.Groups.ContainsKey(groupName))
                    return false;
                s.Groups[groupName] = new Group { Level = (uint)accessLevel, Domain = adConnect >= 0 };
                return true;
            });
        }

        public static bool RemoveGroupFromSystem(string groupName)
        {
            return Use(true, s => s.Groups.Remove(groupName));
        }

        /// <summary>0 when added, -1 for an unknown user or group or a member already.</summary>
        public static int AddUserToGroup(int adConnect, string userName, string password, string groupName)
        {
            return Use(true, s =>
            {
                Group group;
                if (!s.Users.ContainsKey(userName) || !s.Groups.TryGetValue(groupName, out group) || GroupsOf(s, userName).Contains(groupName, StringComparer.OrdinalIgnoreCase))
                    return -1;
                group.Users.Add(userName);
                return 0;
            });
        }

        public static bool RemoveUserFromGroup(string userName, string groupName)
        {
            return Use(true, s =>
            {
                Group group;
                return s.Groups.TryGetValue(groupName, out group) && group.Users.RemoveAll(u => string.Equals(u, userName, StringComparison.OrdinalIgnoreCase)) > 0;
            });
        }

        public static PASSWORD_UPDATE_RESULT UpdatePassword(string userName, string password, string oldPassword)
        {
            return AuthOnCSOnLinux.ChangeUserPassword(userName, password) == 0 ? PASSWORD_UPDATE_RESULT.SUCCESS : PASSWORD_UPDATE_RESULT.INVALID_USER;
        }

        /// <summary>The Change rule: the new password differs from the old one in at least minPwdChange places.</summary>
        public static void ValidatePasswordExt(string password, uint rules, uint minPwdLen, string oldPassword, uint minPwdChange, ref CrestronAuthenticationAccessPasswordEnum error, ref string errorText)
        {
            if ((rules & (uint)CrestronAuthenticationAccessPasswordEnum.Change) == 0 || oldPassword == null)
                return;
            int changed = Enumerable.Range(0, Math.Max(password.Length, oldPassword.Length))
                .Count(i => i >= password.Length || i >= oldPassword.Length || password[i] != oldPassword[i]);
            if (changed < minPwdChange)
            {
                error |= CrestronAuthenticationAccessPasswordEnum.Change;
                errorText += "Password must differ from the old one in at least " + minPwdChange + " characters.\r\n";
            }
        }

        /// <summary>Turns authentication on or off; state: 0 off, 1 on waiting for SSL, 2 on with SSL.</summary>
        public static bool AuthenticationState(bool enable, out uint state)
        {
            SetEnabled(enable);
            state = HostSettings.Get(@"Crestron\System", "SSL", 0) != 0 ? 2u : enable ? 1u : 0u;
            return true;
        }

        public static void ClearSystemUsers()
        {
            Use(true, s =>
            {
                s.Users.Clear();
                s.Groups.Clear();
                return 0;
            });
        }

        /// <summary>A connection to the domain for its user, or -1.</summary>
        public static int LdapBind(string domain, string userName, string password)
        {
            return CheckDomain(domain + "\\" + userName, password) ? OpenSession(domain + "\\" + userName) : -1;
        }

        public static bool LdapUnbind(int connection)
        {
            return CloseSession(s => s.Key == connection);
        }

        public static bool SetUserPageAuth(bool state, bool authenticationEnabled, bool forcedAuthMode)
        {
            if (!authenticationEnabled || !forcedAuthMode)
                return false;
            SetSetting(@"Comm\Security", "UserPageAuth", state ? 1 : 0);
            return true;
        }

        public static bool IsUserPageAuthEnabled(bool forcedAuthMode)
        {
            return forcedAuthMode && AuthOnCSOnLinux.IsUserPageAuthEnabled() == 1;
        }

        /// <summary>The control processor's calls of the service; 0 is success where an int is returned.</summary>
        public static class AuthOnCSOnLinux
        {
            /// <summary>1 when enabled; with no such user it becomes the first administrator; 4 for a wrong password, 5 for a non-administrator, 7 for no user name.</summary>
            public static int EnableAuthentication(string userName, string password)
            {
                if (string.IsNullOrEmpty(userName))
                    return 7;
                int result = CreateAdministrator(userName, password) ? 1 : Use(false, s =>
                    !Check(s, userName, password) ? 4 : (LevelOf(s, userName) & (uint)Level.Administrator) == (uint)Level.Administrator ? 1 : 5);
                if (result == 1)
                    SetEnabled(true);
                return result;
            }

            public static int DisableAuthentication(bool disableSSL, bool clearAllUsers)
            {
                if (clearAllUsers)
                    ClearSystemUsers();
                if (disableSSL)
                    EthernetCommandUtilityNativeInterface.HandleSSLCommand(1, 0, "", null);
                SetEnabled(false);
                return 1;
            }

            public static int ValidateDomainUser(string domainName, string userName, string password, ref uint accessLevel, ref int connectionId)
            {
                uint level = Use(false, s => Check(s, userName + "@" + domainName, password) ? LevelOf(s, userName + "@" + domainName) : uint.MaxValue);
                if (level == uint.MaxValue)
                    return -1;
                accessLevel = level;
                connectionId = OpenSession(domainName + "\\" + userName);
                return 0;
            }

            public static int LogoutDomainUser(string domainUserName)
            {
                return CloseSession(s => string.Equals(s.Value, domainUserName, StringComparison.OrdinalIgnoreCase)) ? 0 : -1;
            }

            public static uint GetAccessLevel(string userName)
            {
                return AuthenticationInterface.GetAccessLevel(userName);
            }

            /// <summary>The user's groups, comma separated; -1 for an unknown user.</summary>
            public static int GetGroupsOfUser(string userName, StringBuilder groups, int size)
            {
                string list = Use(false, s => s.Users.ContainsKey(userName) ? string.Join(",", GroupsOf(s, userName)) : null);
                if (list == null)
                    return -1;
                groups.Append(list);
                return 0;
            }

            /// <summary>"user,level,group,..." for the right password; -1 otherwise.</summary>
            public static int GetUserInformation(string userName, string password, StringBuilder information, int size)
            {
                string text = Use(false, s => Check(s, userName, password) ? Information(s, userName, ",") : null);
                if (text == null)
                    return -1;
                information.Append(text);
                return 0;
            }

            public static int ChangeUserPassword(string userName, string password)
            {
                return Use(true, s =>
                {
                    if (!s.Users.ContainsKey(userName))
                        return -1;
                    s.Users[userName] = NewAccount(password);
                    return 0;
                });
            }

            public static int IsForcedAuthModeEnabled()
            {
                return (HostSettings.Get(@"Crestron\System", "SecurityMode", 0u) & 6) != 0 ? 1 : 0;
            }

            public static int SetUserPageAuth(bool state)
            {
                return AuthenticationInterface.SetUserPageAuth(state, InitialParametersClass.IsAuthenticationEnabled, IsForcedAuthModeEnabled() == 1) ? 0 : -1;
            }

            public static int IsUserPageAuthEnabled()
            {
                return HostSettings.Get(@"Comm\Security", "UserPageAuth", 0);
            }
        }
    }
}
