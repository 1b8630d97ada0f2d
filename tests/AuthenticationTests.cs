/*
 * Tests the authentication library against the test host. Settings written with Host.Set under
 * Crestron\System and Comm\Security\UserAccounts steer the security mode, password rules, cloud
 * sync and one-time codes, and a test that changes one puts its default back in a finally block so
 * the next test starts from it. Accounts and the enabled state carry over from test to test, so
 * AdminToken turns authentication on only when it is off, and each test adds users with names of
 * its own. Tests that need another program number or the sign-in service run their body through
 * InProgram; the rest run as a program that may not call Enable or Disable.
 */
using System;
using System.Collections.Generic;
using Crestron.Infrastructure;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronAuthentication;
using SimplSharpExample;
using Xunit;
using static Crestron.SimplSharp.CrestronAuthentication.Authentication;
using R = Crestron.SimplSharp.CrestronAuthentication.Authentication.eAuthenticationEnabledDisabledResponse;

namespace SimplSharpCore.Tests
{
    public class AuthenticationTests
    {
        /// <summary>
        /// The one administrator account every test signs in with; Enable at 676 and 724 turns
        /// authentication on with the same pair, so AdminToken keeps working after them.
        /// </summary>
        private const string Admin = "admin", AdminPassword = "Adm1n!pass";

        /// <summary>
        /// xUnit makes a new instance for each Fact, so the host is started before every test.
        /// </summary>
        public AuthenticationTests() { TestHost.Start(); }

        /// <summary>
        /// An administrator's token. The host turns authentication on through its own service, as
        /// its console does (through the library only program 0 or a ship-with program may).
        /// </summary>
        private static UserToken AdminToken()
        {
            // Enabling only when off lets the first test in a run create the administrator, while
            // later tests reuse the state it left; the host service answers 1 on success.
            if (!Enabled)
                Assert.Equal(1, AuthenticationInterface.AuthOnCSOnLinux.EnableAuthentication(Admin, AdminPassword));
            return GetAuthenticationToken(Admin, AdminPassword);
        }

        /// <summary>
        /// Runs job in program app of its own, with the host's sign-in service on or off (the
        /// library fixes its sign-in service when it loads), over the same accounts.
        /// </summary>
        private static void InProgram(uint app, bool signInService, Action job)
        {
            try
            {
                // The setting goes in as a dictionary keyed by its full path, 1 for on and 0 for
                // off, so the library in the new program reads it when it loads.
                TestHost.InProgram(app, new Dictionary<string, object> { { @"Crestron\System\SupportsAAService", signInService ? 1 : 0 } }, job);
            }
            finally
            {
                // Both settings are put back to 0 even when the job fails, because jobs set
                // SecurityMode (705) and the following tests expect mode 0 with no sign-in
                // service.
                Host.Set(@"Crestron\System\SupportsAAService", 0);
                Host.Set(@"Crestron\System\SecurityMode", 0);
            }
        }

        [Fact]
        public void EnableThenDisableWithAnAdministratorToken()
        {
            // Program 1 is neither program 0 nor ship-with by number, so only the InShipWith flag
            // set below lets Enable and Disable through.
            InProgram(1, false, () =>
            {
                // The host marks a program it ships with; for it, as for program 0, Enable and Disable open.
                InitialParametersClass.InShipWith = true;
                // This Disable leaves no administrator behind, which 675 relies on before Enable
                // creates one again at 676.
                Assert.Equal(R.Disabled, Disable(AdminToken(), false, true));
                // An empty user name is refused as InvalidUserName and creates no administrator,
                // as 675 then checks.
                Assert.Equal(R.InvalidUserName, Enable("", AdminPassword));
                Assert.False(AdministratorExist);
                Assert.Equal(R.Enabled, Enable(Admin, AdminPassword));
                Assert.True(Enabled);
                Assert.True(AdministratorExist);

                var admin = GetAuthenticationToken(Admin, AdminPassword);
                Assert.True(AddUserToSystem(ref admin, "eve", "Eve!pass1"));
                // A token of a user without administrator access cannot turn authentication off;
                // authentication stays on until the administrator's call at 683.
                Assert.Equal(R.ExistingNonAdministratorUser, Disable(GetAuthenticationToken("eve", "Eve!pass1")));
                Assert.Equal(R.Disabled, Disable(admin));
                Assert.False(Enabled);
                Assert.False(InitialParametersClass.IsAuthenticationEnabled);
                // With authentication off, asking for a token throws instead of giving an invalid
                // token, unlike the wrong password at 736.
                Assert.Throws<InvalidOperationException>(() => GetAuthenticationToken(Admin, AdminPassword));
            });
        }

        [Fact]
        public void OnlyProgramZeroOrShipWithTurnsAuthenticationOnOrOff()
        {
            // Outside InProgram the test runs as a program that is neither program 0 nor marked
            // ship-with, so even a valid administrator token does not stop both calls from
            // throwing.
            var admin = AdminToken();
            Assert.Throws<NotSupportedException>(() => Enable(Admin, AdminPassword));
            Assert.Throws<NotSupportedException>(() => Disable(admin));
        }

        [Fact]
        public void EnableAndDisableKeepTheirGates()
        {
            InProgram(0, false, () =>
            {
                var admin = AdminToken();
                AddUserToSystem(ref admin, "ivy", "Ivy!pass1");
                // Security modes 2 and 1 both block Disable with UnableToChange; only mode 0, set
                // at 709, lets the same token through.
                Host.Set(@"Crestron\System\SecurityMode", 2);
                Assert.Equal(R.UnableToChange, Disable(admin));
                Host.Set(@"Crestron\System\SecurityMode", 1);
                Assert.Equal(R.UnableToChange, Disable(admin));
                Host.Set(@"Crestron\System\SecurityMode", 0);
                Assert.Equal(R.Disabled, Disable(admin));

                Host.Set(@"Crestron\System\SecurityMode", 1);
                // In mode 0, Enable checks the credentials: a wrong password gives
                // InvalidAdministratorCredentials, and ivy, added at 704 without administrator
                // access, gives ExistingNonAdministratorUser.
                Assert.Equal(R.UnableToChange, Enable(Admin, AdminPassword));
                Host.Set(@"Crestron\System\SecurityMode", 0);
                Assert.Equal(R.InvalidAdministratorCredentials, Enable(Admin, "wrong"));
                Assert.Equal(R.ExistingNonAdministratorUser, Enable("ivy", "Ivy!pass1"));
                // None of the refused Enable calls turned authentication back on.
                Assert.False(Enabled);
            });
        }

        [Fact]
        public void AProgramStartedLaterSeesSignInThatProgramZeroTurnedOn()
        {
            // The two programs run one after the other; InProgram resets only SupportsAAService
            // and SecurityMode, so the enabled state set by program 0 is still there when program
            // 2 starts and reads it.
            InProgram(0, false, () => Assert.Equal(R.Enabled, Enable(Admin, AdminPassword)));
            InProgram(2, false, () => Assert.True(InitialParametersClass.IsAuthenticationEnabled));
        }

        [Fact]
        public void TokenCarriesTheUsersAccessAndGroups()
        {
            var admin = AdminToken();
            Assert.True(admin.Valid);
            Assert.Equal(eTokenAuthenticatedState.Authenticated, admin.State);
            Assert.Equal(UserAuthenticationLevelEnum.Administrator, admin.Access);
            Assert.Equal(new List<string> { "Administrators" }, admin.Groups);
            // While authentication is on, a wrong password gives a token whose Valid is false
            // rather than an exception.
            Assert.False(GetAuthenticationToken(Admin, "wrong").Valid);

            AddUserToSystem(ref admin, "tina", "Tina!pass1");
            var tina = GetAuthenticationToken("tina", "Tina!pass1");
            Assert.True(tina.Valid);
            // A user in no group gets NoAccess and an empty group list.
            Assert.Equal(UserAuthenticationLevelEnum.NoAccess, tina.Access);
            Assert.Empty(tina.Groups);
            Assert.True(ReleaseAuthenticationToken(tina));
            // A token can be released once; the second release reports false.
            Assert.False(ReleaseAuthenticationToken(tina));
        }

        [Fact]
        public void ValidateUserInformationForGoodAndBadPasswords()
        {
            AdminToken();
            var info = ValidateUserInformation(Admin, AdminPassword);
            Assert.True(info.Authenticated);
            Assert.Equal(Admin, info.UserName);
            // Access comes back as the text "Administrator" here, not as the enum value the token
            // carries.
            Assert.Equal("Administrator", info.Access);
            Assert.Equal(new List<string> { "Administrators" }, info.Groups);
            Assert.False(ValidateUserInformation(Admin, "wrong").Authenticated);
        }

        [Fact]
        public void AdministratorManagesUsersAndGroups()
        {
            var admin = AdminToken();
            // Capture returns the text written while the three calls run, so the confirmation
            // messages can be checked below.
            string log = TestHost.Capture(() =>
            {
                Assert.True(AddUserToSystem(ref admin, "bob", "Bob!pass1"));
                Assert.True(AddGroupToSystem(ref admin, "Ops", UserAuthenticationLevelEnum.Operator));
                Assert.True(AddUserToGroup(ref admin, "bob", "Ops"));
            }, err: true);
            Assert.Contains("GROUP 'Ops' SUCCESSFULLY CREATED", log);
            Assert.Contains("'bob' WAS SUCCESSFULLY ADDED TO GROUP 'Ops'", log);

            Assert.Contains("bob", GetUsers(admin));
            // Mono's registry keeps key names in lower case.
            Assert.Contains(GetGroups(admin), g => g.Name.Equals("Ops", StringComparison.OrdinalIgnoreCase) && g.AccessLevel == UserAuthenticationLevelEnum.Operator);
            Assert.Equal(new List<string> { "Ops" }, GetGroupsForSpecifiedUser(admin, "bob"));
            // bob's access comes only from the Ops group, created with Operator access at 766.
            Assert.Equal(UserAuthenticationLevelEnum.Operator, GetAccessLevelForSpecifiedUser(admin, "bob"));

            var bob = GetAuthenticationToken("bob", "Bob!pass1");
            Assert.Equal(UserAuthenticationLevelEnum.Operator, bob.Access);
            // An Operator token throws PrivilegeException for both listing and adding users.
            Assert.Throws<PrivilegeException>(() => GetUsers(bob));
            Assert.Throws<PrivilegeException>(() => AddUserToSystem(ref bob, "mallory", "Mal!pass1"));

            // Raised to administrator, bob's token works on, whether a ref call updated it or not.
            Assert.True(AddUserToGroup(ref admin, "bob", "Administrators"));
            // unchanged holds bob's token as it was before RemoveUserFromGroup takes it by ref, so
            // 788 and 789 check both the ref argument and the earlier value.
            var unchanged = bob;
            Assert.True(RemoveUserFromGroup(ref bob, "bob", "Ops"));
            Assert.Equal(UserAuthenticationLevelEnum.Administrator, bob.Access);
            Assert.Contains("bob", GetUsers(bob));
            Assert.Contains("bob", GetUsers(unchanged));
            // The group and user are removed again so that later tests do not find them.
            Assert.True(RemoveGroupFromSystem(ref admin, "Ops"));
            Assert.True(RemoveUserFromSystem(ref admin, "bob"));
            Assert.DoesNotContain("bob", GetUsers(admin));
            Assert.DoesNotContain(GetGroups(admin), g => g.Name.Equals("Ops", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void PasswordsFollowTheCurrentRules()
        {
            var admin = AdminToken();
            AddUserToSystem(ref admin, "carol", "Carol!pass1");
            // With these two settings the test expects a length of 8 and mixed casing, a digit and
            // a special character to be required.
            Host.Set(@"Comm\Security\UserAccounts\PasswordRules", 0x1F);
            Host.Set(@"Comm\Security\UserAccounts\MinPasswordLen", 8);
            try
            {
                var rules = CurrentPasswordRules;
                Assert.Equal(8u, rules.Length);
                Assert.True(rules.MixedCharacterCasing && rules.DigitRequired && rules.SpecialCharacterRequired);

                ePasswordRules errors;
                string text;
                Assert.True(ValidatePassword("Good!pass9", out errors, out text));
                Assert.False(ValidatePassword("short", out errors, out text));
                // "short" has five characters, no upper-case letter, no digit and no special
                // character, so four flags are set; Lower is not among them because its letters
                // are lower case.
                Assert.Equal(ePasswordRules.Length | ePasswordRules.Upper | ePasswordRules.Digit | ePasswordRules.Special, errors);

                // UpdatePassword applies the current rules: "New!pass22" passes, while "weak"
                // throws ArgumentException and leaves carol's password unchanged, as 818 shows.
                Assert.True(UpdatePassword(ref admin, "carol", "New!pass22"));
                Assert.True(GetAuthenticationToken("carol", "New!pass22").Valid);
                Assert.Throws<ArgumentException>(() => UpdatePassword(ref admin, "carol", "weak"));
                Assert.False(GetAuthenticationToken("carol", "weak").Valid);
            }
            finally
            {
                // Rules off and a minimum length of 6 are the values the other tests run with.
                Host.Set(@"Comm\Security\UserAccounts\PasswordRules", 0);
                Host.Set(@"Comm\Security\UserAccounts\MinPasswordLen", 6);
            }
        }

        [Fact]
        public void NewPasswordMustDifferEnoughFromTheOld()
        {
            // With this rule setting alone, the new password must differ from the old one by at
            // least MinPasswordChange characters.
            Host.Set(@"Comm\Security\UserAccounts\PasswordRules", 0x40);
            Host.Set(@"Comm\Security\UserAccounts\MinPasswordChange", 3);
            try
            {
                ePasswordRules errors;
                string text;
                // "Secret12" differs from "Secret11" only in its last character, one change
                // against a minimum of 3, so Change is the only error.
                Assert.False(ValidatePassword("Secret12", "Secret11", out errors, out text));
                Assert.Equal(ePasswordRules.Change, errors);
                Assert.True(ValidatePassword("Other!99", "Secret11", out errors, out text));
            }
            finally
            {
                Host.Set(@"Comm\Security\UserAccounts\PasswordRules", 0);
                Host.Set(@"Comm\Security\UserAccounts\MinPasswordChange", 0);
            }
        }

        [Fact]
        public void ActiveDirectoryLoginAndLogout()
        {
            var admin = AdminToken();
            // The account is stored under user@domain, and the login below passes the domain and
            // the user name separately; only the stored password succeeds.
            AddUserToSystem(ref admin, "dave@corp.example", "Dave!pass1");
            Assert.False(ActiveDirectoryLogin(ref admin, "corp.example", "dave", "wrong"));
            Assert.True(ActiveDirectoryLogin(ref admin, "corp.example", "dave", "Dave!pass1"));
            Assert.True(admin.ADConnect >= 0);
            Assert.True(ActiveDirectoryLogout(ref admin));
            // Once logged out, a second logout throws instead of reporting false.
            Assert.Throws<InvalidOperationException>(() => ActiveDirectoryLogout(ref admin));
        }

        [Fact]
        public void UserPageAuthenticationInForcedAuthenticationMode()
        {
            var admin = AdminToken();
            // SetUserPageAuthentication works only in security mode 2; back in mode 0 it throws
            // InvalidOperationException (875).
            Host.Set(@"Crestron\System\SecurityMode", 2);
            try
            {
                Assert.True(SetUserPageAuthentication(admin, true));
                Assert.True(UserPageAuthEnabled);
                Assert.True(SetUserPageAuthentication(admin, false));
                Assert.False(UserPageAuthEnabled);
            }
            finally
            {
                Host.Set(@"Crestron\System\SecurityMode", 0);
            }
            Assert.Throws<InvalidOperationException>(() => SetUserPageAuthentication(admin, true));
        }

        [Fact]
        public void CloudInControlLeavesLocalAccountsAlone()
        {
            var admin = AdminToken();
            // While cloud authentication is on, local accounts are left alone: AddUserToSystem
            // reports false and GetUsers gives null.
            Host.Set(@"Crestron\System\CloudAuthentication", 1);
            try
            {
                Assert.True(InCloudSync);
                Assert.False(AddUserToSystem(ref admin, "hal", "Hal!pass1"));
                Assert.Null(GetUsers(admin));
            }
            finally
            {
                Host.Set(@"Crestron\System\CloudAuthentication", 0);
            }
            // After cloud authentication is turned off, hal is still absent, so the refused add
            // left nothing behind.
            Assert.DoesNotContain("hal", GetUsers(admin));
        }

        [Fact]
        public void OneTimeCodeChallengeWithTheSignInService()
        {
            InProgram(1, true, () =>
            {
                var admin = AdminToken();
                AddUserToSystem(ref admin, "frank", "Frank!pass1");
                // Setting a one-time code under the user's key makes the sign-in service ask for
                // it after the password is accepted.
                Host.Set(@"Comm\Security\UserAccounts\frank\OneTimeCode", "482913");

                var frank = GetAuthenticationToken("frank", "Frank!pass1");
                Assert.Equal(eTokenAuthenticatedState.ChallengeRequested, frank.State);
                Assert.Equal(UserAuthenticationLevelEnum.NoAccess, frank.Access);
                Assert.Contains("one-time code", frank.ChallengeMessage);
                // A wrong code throws and leaves the token waiting for its challenge; only the
                // stored code moves it to Authenticated.
                Assert.Throws<InvalidOperationException>(() => frank.ChallengeResponse = "000000");
                Assert.Equal(eTokenAuthenticatedState.ChallengeRequested, frank.State);
                frank.ChallengeResponse = "482913";
                Assert.Equal(eTokenAuthenticatedState.Authenticated, frank.State);
                Assert.Equal("frank", frank.UserName);
                Assert.True(ReleaseAuthenticationToken(frank));
                // Releasing the token turns its state to Invalid, and a wrong password with the
                // service on gives Invalid too.
                Assert.Equal(eTokenAuthenticatedState.Invalid, frank.State);
                Assert.False(frank.Valid);
                Assert.Equal(eTokenAuthenticatedState.Invalid, GetAuthenticationToken("frank", "wrong").State);
            });
        }

        [Fact]
        public void WrongDomainCredentialsFailWithTheSignInService()
        {
            // The same domain login as at 847, run with the sign-in service on: the wrong password
            // fails and the stored one logs in.
            InProgram(1, true, () =>
            {
                var admin = AdminToken();
                AddUserToSystem(ref admin, "gina@corp.example", "Gina!pass1");
                Assert.False(ActiveDirectoryLogin(ref admin, "corp.example", "gina", "wrong"));
                Assert.True(ActiveDirectoryLogin(ref admin, "corp.example", "gina", "Gina!pass1"));
                Assert.True(ActiveDirectoryLogout(ref admin));
            });
        }
    }
}
