/*
 * Holds what a request sends: URL, method, headers and content from bytes, a string or a stream.
 * Setting any content property also makes it the ContentSource, so the last one set wins.
 * FinalizeHeader then measures that content into Content-Length. Requests default to keep-alive
 * and UTF-8.
 */
using System.Text;
using Crestron.SimplSharp.CrestronIO;

namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>A request: URL, method, header lines and one content source.</summary>
    public class HttpsClientRequest
    {
        /// <summary>
        /// All three content fields are kept when another is selected; only ContentSource decides
        /// which one is used.
        /// </summary>
        byte[] fContentBytes;
        string fContentString;
        Stream fContentStream;

        public HttpsClientRequest()
        {
            Url = new UrlParser();
            Header = new HttpsHeaders();
            KeepAlive = true;
            // FinalizeHeader counts a string's bytes with this encoding, so change it before
            // finalizing.
            Encoding = Encoding.UTF8;
        }

        public UrlParser Url { get; set; }
        public HttpsHeaders Header { get; private set; }
        public RequestType RequestType { get; set; }
        public bool KeepAlive { get; set; }
        public ContentSource ContentSource { get; set; }
        public Encoding Encoding { get; set; }
        internal HttpsClient ThisClient { get; set; }
        public AsyncStreamStateEnum AsyncState { get; internal set; }
        public bool IsCompleted { get; internal set; }

        public byte[] ContentBytes
        {
            get { return fContentBytes; }
            // Assigning null still selects bytes, and FinalizeHeader then sets no length.
            set { fContentBytes = value; ContentSource = ContentSource.ContentBytes; }
        }

        public string ContentString
        {
            get { return fContentString; }
            set { fContentString = value; ContentSource = ContentSource.ContentString; }
        }

        public Stream ContentStream
        {
            get { return fContentStream; }
            set { fContentStream = value; ContentSource = ContentSource.ContentStream; }
        }

        /// <summary>Sets the Content-Length header when the content's length is known.</summary>
        public void FinalizeHeader()
        {
            // A length of -1 means unknown, and no header is set. For example, "héllo" in UTF-8
            // counts 6 bytes, not 5 characters.
            long length = -1;
            if (ContentSource == ContentSource.ContentBytes && fContentBytes != null)
                length = fContentBytes.Length;
            else if (ContentSource == ContentSource.ContentString && fContentString != null)
                length = Encoding.GetByteCount(fContentString);
            else if (ContentSource == ContentSource.ContentStream && fContentStream != null && fContentStream.CanSeek)
                length = fContentStream.Length;
            // Calling this again overwrites Content-Length, because SetHeaderValue replaces a
            // header by name, ignoring case.
            if (length >= 0)
                Header.SetHeaderValue("Content-Length", length.ToString());
        }
    }
}
