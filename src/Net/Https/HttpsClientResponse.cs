using System.Text;
using Crestron.SimplSharp.CrestronIO;

namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>
    /// A response: its code, header and content. The content is kept in memory, or in stream mode
    /// it is the transfer client's incoming stream, read while the transfer runs.
    /// </summary>
    public class HttpsClientResponse
    {
        int fCode;
        Encoding fEncoding;

        internal HttpsClientResponse(CrestronFileTransferClient client, HttpsClientStreamType streamType)
        {
            Header = new HttpsHeaders(this);
            HeaderStream = client.IncomingHeaderStream;
            ContentStream = streamType == HttpsClientStreamType.StreamInterface ? client.IncomingStream : (Stream)new MemoryStream();
        }

        /// <summary>The status code, or the transfer's error number when no status came.</summary>
        public int Code { get { return fCode; } }

        internal int SetCode { set { fCode = value; } }

        public HttpsHeaders Header { get; private set; }
        public Stream ContentStream { get; private set; }
        internal Stream HeaderStream { get; private set; }
        public string ResponseUrl { get; internal set; }
        internal HttpsClient ThisClient { get; set; }

        /// <summary>The encoding of ContentString; unless set, the charset of the Content-Type.</summary>
        public Encoding Encoding
        {
            get { return fEncoding ?? HttpsClient.GetEncodingFromContentType(Header.ContentType); }
            set { fEncoding = value; }
        }

        /// <summary>The body: what follows the header when the header came in the content.</summary>
        public byte[] ContentBytes
        {
            get
            {
                var memory = ContentStream as MemoryStream;
                if (memory == null)
                    return null;
                byte[] all = memory.ToArray();
                long start = Header.HeaderStream == ContentStream ? Header.End : 0;
                byte[] body = new byte[all.Length - start];
                System.Array.Copy(all, start, body, 0, body.Length);
                return body;
            }
        }

        public string ContentString
        {
            get
            {
                byte[] body = ContentBytes;
                return body == null ? null : Encoding.GetString(body);
            }
        }
    }
}
