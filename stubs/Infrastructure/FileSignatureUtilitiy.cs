/*
 * Stand-in for the firmware's file signature check. The firmware's signing key is not here,
 * so no file's signature can be verified: every check refuses.
 */
namespace Crestron.Infrastructure
{
    public static class FileSignatureUtilitiy
    {
        public static bool ValidateSignatureOfSandbox(string fileName)
        {
            return false;
        }
    }
}
