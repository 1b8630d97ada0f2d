/*
 * A public copy of a System.Net.IPHostEntry, made only inside the library; the two arrays are the
 * source entry's own array objects.
 */
using System.Net;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// A host's name, aliases and addresses.
    /// </summary>
    public class IPHostEntry
    {
        public string HostName { get; private set; }
        public string[] Aliases { get; private set; }
        public IPAddress[] AddressList { get; private set; }

        internal IPHostEntry(System.Net.IPHostEntry entry)
        {
            HostName = entry.HostName;
            Aliases = entry.Aliases;
            AddressList = entry.AddressList;
        }
    }
}
