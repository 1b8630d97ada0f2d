namespace Crestron.SimplSharp.Ssh
{
    /// <summary>The session an authentication method works in.</summary>
    internal class Session { }
}
