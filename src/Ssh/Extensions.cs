/*
 * Exposes string.IsNullOrWhiteSpace as an extension method on string.
 */
namespace Crestron.SimplSharp.Ssh
{
    internal static class Extensions
    {
        internal static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
