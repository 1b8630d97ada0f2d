/*
 * Stand-in for the firmware's miscellaneous helpers.
 */
using System.Text;

namespace Crestron.Infrastructure
{
    public static partial class MiscUtils
    {
        /// <summary>The first count bytes as hexadecimal pairs.</summary>
        public static string StringToHex(byte[] data, uint count)
        {
            var text = new StringBuilder();
            for (int i = 0; i < data.Length && i < count; i++)
                text.AppendFormat("{0:X2} ", data[i]);
            return text.ToString().TrimEnd();
        }
    }
}
