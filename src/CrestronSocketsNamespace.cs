namespace Crestron.SimplSharp.CrestronSockets
{
    // XElement.cs imports this namespace without using anything in it; a namespace exists only with
    // a member. The socket files declare it too once they are in the build.
    internal static class CrestronSocketsNamespace
    {
    }
}
