namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>The proxy a client sends its requests through; unset values are left to the transfer client.</summary>
    public class ProxySettings
    {
        internal string _url;
        internal ushort? _port;
        internal int? _type;
        internal AuthMethod? _authMethod;
        internal string _userName;
        internal string _userPass;

        public ProxySettings(string url)
        {
            _url = url;
        }

        public ushort Port { set { _port = value; } }
        public CrestronFileTransferClient.FTCProxyType Type { set { _type = (int)value; } }
        public AuthMethod AuthenticationMethod { set { _authMethod = value; } }
        public string UserName { set { _userName = value; } }
        public string Password { set { _userPass = value; } }
    }
}
