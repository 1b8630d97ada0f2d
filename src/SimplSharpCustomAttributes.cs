namespace Crestron.SimplSharpCustomAttributes
{
    // Files import this namespace without using anything in it; a namespace exists only with a member.
    internal static class CustomAttributesNamespace
    {
    }
}
