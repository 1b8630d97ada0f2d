namespace Crestron.SimplSharp.Ssh
{
    /// <summary>What an authentication method's attempt gave.</summary>
    internal enum AuthenticationResult { }
}
