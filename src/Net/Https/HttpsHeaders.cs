using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharp.CrestronIO;

namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>The header lines of a request or response, in the order they were set.</summary>
    public class HttpsHeaders : IEnumerable
    {
        List<HttpsHeader> fHeaders = new List<HttpsHeader>();
        HttpsClientResponse fResponse;

        public HttpsHeaders() { }

        internal HttpsHeaders(HttpsClientResponse response)
        {
            fResponse = response;
        }

        public int Count { get { return fHeaders.Count; } }

        public string ContentType
        {
            get { return GetHeaderValue("Content-Type"); }
        }

        /// <summary>The stream the response's header was read from.</summary>
        public Stream HeaderStream { get; set; }

        /// <summary>Where the header ended in a seekable stream: there its body begins.</summary>
        internal long End { get; private set; }

        public void SetHeaderValue(string name, string value)
        {
            HttpsHeader header = fHeaders.Find(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
            if (header != null)
                header.Value = value;
            else
                fHeaders.Add(new HttpsHeader(name, value));
        }

        public string GetHeaderValue(string name)
        {
            HttpsHeader header = fHeaders.Find(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
            return header == null ? null : header.Value;
        }

        public void Clear()
        {
            fHeaders.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return fHeaders.GetEnumerator();
        }

        /// <summary>Reads a header from the start of a stream that holds a whole response.</summary>
        public void ReadHeader(Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            ReadHeaderStream(stream);
            if (stream.CanSeek)
                End = stream.Position;
        }

        /// <summary>
        /// Reads one header block from the stream's position up to its empty line: the status line
        /// gives the response's code (interim 1xx blocks are passed over), the rest are the lines.
        /// </summary>
        public void ReadHeaderStream(Stream stream)
        {
            string line;
            bool status = false;
            while ((line = ReadLine(stream)) != null)
            {
                if (line.StartsWith("HTTP/"))
                {
                    string[] parts = line.Split(' ');
                    int code = 0;
                    status = parts.Length > 1 && int.TryParse(parts[1], out code) && code >= 200;
                    if (status && fResponse != null)
                        fResponse.SetCode = code;
                }
                else if (line.Length == 0)
                {
                    if (status)
                        break;
                }
                else if (line.IndexOf(':') > 0)
                {
                    int colon = line.IndexOf(':');
                    SetHeaderValue(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
        }

        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            byte[] one = new byte[1];
            while (stream.Read(one, 0, 1) == 1)
            {
                if (one[0] == '\n')
                    return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
                bytes.Add(one[0]);
            }
            return bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (HttpsHeader header in fHeaders)
                text.Append(header).Append("\r\n");
            return text.ToString();
        }
    }
}
