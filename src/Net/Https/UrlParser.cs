/*
 * Splits a URL string into its protocol and its host-and-port part, and keeps the whole string for
 * ToString.
 */
namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>A request URL and its parts</summary>
    public class UrlParser
    {
        public string Url { get; private set; }
        public string Protocol { get; private set; }
        public string HostnameAndPort { get; private set; }

        /// <summary>Splits "protocol://host:port/path"; without "://" the protocol is empty.</summary>
        public void Parse(string url)
        {
            Url = url;
            int start = url.IndexOf("://");
            Protocol = start < 0 ? string.Empty : url.Substring(0, start);
            start = start < 0 ? 0 : start + 3;
            int end = url.IndexOfAny(new[] { '/', '?', '#' }, start);
            HostnameAndPort = end < 0 ? url.Substring(start) : url.Substring(start, end - start);
        }

        public override string ToString()
        {
            return Url;
        }
    }
}
