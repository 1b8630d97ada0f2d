/*
 * Stand-in for the host's console service password pieces: the secure government mode (bit 0
 * of the host setting HKLM\Crestron\System\SecurityMode), the password rules of
 * HKLM\Comm\Security\UserAccounts (PasswordRules bits, MinPasswordLen) applied to a password,
 * and the first administrator account stored in the sign-in service's accounts.
 */
using System.Linq;
using System.Text;
using Crestron.Infrastructure;

namespace Crestron.Console
{
    public static class ConsoleServiceServer
    {
        public static bool SecureGovernmentMode
        {
            get { return (HostSettings.Get(@"Crestron\System", "SecurityMode", 0u) & 1) != 0; }
        }

        public static bool ValidatePasswordWithRules(string password, out string result)
        {
            uint errors;
            return ConsoleService.ValidatePassword(password, HostSettings.Get(@"Comm\Security\UserAccounts", "PasswordRules", 0u),
                HostSettings.Get(@"Comm\Security\UserAccounts", "MinPasswordLen", 6u), out result, out errors);
        }

        public static bool CreateAndStoreAdminAccount(string userName, string password)
        {
            return AuthenticationInterface.CreateAdministrator(userName, password);
        }
    }

    public static class ConsoleService
    {
        /// <summary>Checks the password against each rule bit set (Length, Lower, Upper, Digit, Special, Allowed).</summary>
        public static bool ValidatePassword(string password, uint rules, uint minLength, out string errorText, out uint errors)
        {
            bool[] broken =
            {
                password.Length < minLength,
                !password.Any(char.IsLower),
                !password.Any(char.IsUpper),
                !password.Any(char.IsDigit),
                password.All(char.IsLetterOrDigit),
                password.Any(c => c <= ' ' || c > '~'),
            };
            string[] texts =
            {
                "Password must have at least " + minLength + " characters.",
                "Password must have a lower case letter.",
                "Password must have an upper case letter.",
                "Password must have a digit.",
                "Password must have a special character.",
                "Password has a character that is not allowed.",
            };
            var text = new StringBuilder();
            errors = 0;
            for (int i = 0; i < broken.Length; i++)
                if ((rules & (1u << i)) != 0 && broken[i])
                {
                    errors |= 1u << i;
                    text.Append(texts[i]).Append("\r\n");
                }
            errorText = text.ToString();
            return errors == 0;
        }
    }
}
