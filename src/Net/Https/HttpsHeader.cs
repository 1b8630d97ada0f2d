/*
 * One header line. The name is fixed when it is made, while HttpsHeaders can replace the value
 * inside the library.
 */
namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>One header line</summary>
    public class HttpsHeader
    {
        public string Name { get; private set; }
        public string Value { get; internal set; }

        public HttpsHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            // Gives "Name: Value" with no line ending added.
            return Name + ": " + Value;
        }
    }
}
