/*
 * Reads characters, lines and whole text from a wrapper Stream or from a file by passing every
 * call to an inner System.IO reader held in _streamReader. Each public stream constructor builds
 * that inner reader over stream.GetSystemStream() and keeps the wrapper stream in _stream, so
 * disposing this reader also disposes that stream. Each path constructor opens the file for
 * reading and then chains to the matching stream constructor. Any exception from the inner reader
 * is passed through LogAndProcessException with the inner reader's type, and the exception it
 * returns is thrown. Members that need StreamReader-only features cast InternalObject, so they
 * need the inner reader to be a System.IO.StreamReader.
 */
using System;
using System.IO;
using System.Text;

using Crestron.SimplSharp.CrestronIO;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// A class to read in from a stream 
    /// </summary>
    public class StreamReader : TextReader
    {
        /// <summary>
        /// Typed as TextReader so the internal constructor can wrap any reader. BaseStream,
        /// CurrentEncoding, EndOfStream and DiscardBufferedData cast it to System.IO.StreamReader,
        /// so those members fail on a reader of another type.
        /// </summary>
        internal System.IO.TextReader _streamReader;
        /// <summary>
        /// The wrapper stream this reader owns. Dispose(true) disposes it after the inner reader.
        /// It stays null for both internal constructors, and BaseStream then falls back to the
        /// inner reader's own stream.
        /// </summary>
        internal Stream _stream;

        /// <summary>
        /// A single shared empty reader over System.IO.StreamReader.Null. Read and Peek return -1,
        /// ReadLine returns null and ReadToEnd returns an empty string.
        /// </summary>
        public static readonly StreamReader Null = new StreamReader();

        internal StreamReader()
        {
            _streamReader = System.IO.StreamReader.Null;
        }

        /// <summary>
        /// Wraps an existing reader without a wrapper stream, so _stream stays null.
        /// </summary>
        internal StreamReader(System.IO.TextReader streamReader)
        {
            _streamReader = streamReader;
        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified stream. 
        /// </summary>
        /// <param name="stream"></param>
        public StreamReader(Stream stream)
        {
            try
            {
                // _stream is assigned only after the inner reader has been built. When this line
                // throws, no stream is recorded as owned.
                _streamReader = new System.IO.StreamReader(stream.GetSystemStream());
                _stream = stream;
            }
            catch (Exception ex)
            {
                // The message names the stream's type, or "<null>" when no stream was passed, so a
                // null argument still yields a readable log entry.
                throw ex.LogAndProcessException("Unable to create StreamReader for '{0}'", stream != null ? stream.GetType().ToString() : "<null>");
            }
        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified file name. 
        /// </summary>
        /// <param name="path"></param>
        public StreamReader(string path) : this(new FileStream(path, FileMode.Open, FileAccess.Read)) { }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified stream, with the specified byte order mark detection option. 
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="detectEncodingFromByteOrderMarks"></param>
        public StreamReader(Stream stream, bool detectEncodingFromByteOrderMarks)
        {
            try
            {
                // When true, a byte order mark at the start of the stream sets the encoding in
                // place of the default.
                _streamReader = new System.IO.StreamReader(stream.GetSystemStream(), detectEncodingFromByteOrderMarks);
                _stream = stream;
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create StreamReader for '{0}'", stream != null ? stream.GetType().ToString() : "<null>");
            }
        }

        /// <summary>
        ///  Initializes a new instance of the StreamReader class for the specified stream, with the specified encoding. 
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="encoding"></param>
        public StreamReader(Stream stream, Encoding encoding)
        {
            try
            {
                // The given encoding decodes the stream's bytes. A null encoding is rejected by
                // the inner constructor and takes the same logged path.
                _streamReader = new System.IO.StreamReader(stream.GetSystemStream(), encoding);
                _stream = stream;
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create StreamReader for '{0}'", stream != null ? stream.GetType().ToString() : "<null>");
            }
        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified file name, with the specified byte order mark detection option.                 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="detectEncodingFromByteOrderMarks"></param>
        public StreamReader(string path, bool detectEncodingFromByteOrderMarks)
            : this(new FileStream(path, FileMode.Open, FileAccess.Read), detectEncodingFromByteOrderMarks) { }

        /// <summary>
        ///  Initializes a new instance of the StreamReader class for the specified file name, with the specified character encoding.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="encoding"></param>
        public StreamReader(string path, Encoding encoding)
        {
            Stream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                _streamReader = new System.IO.StreamReader(fileStream.GetSystemStream(), encoding);
                _stream = fileStream;
            }
            catch (Exception ex)
            {
                fileStream.Dispose();
                throw ex.LogAndProcessException("Unable to create StreamReader for '{0}'", fileStream.GetType().ToString());
            }
        }

        /// <summary>
        ///  Initializes a new instance of the StreamReader class for the specified stream, with the specified character encoding and byte order mark detection option.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="encoding"></param>
        /// <param name="detectEncodingFromByteOrderMarks"></param>
        public StreamReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            try
            {
                // Combines an explicit encoding with byte order mark detection. When detection is
                // on and a mark is found, the mark's encoding is the one used.
                _streamReader = new System.IO.StreamReader(stream.GetSystemStream(), encoding, detectEncodingFromByteOrderMarks);
                _stream = stream;
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create StreamReader for '{0}'", stream != null ? stream.GetType().ToString() : "<null>");
            }
        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified file name, with the specified character encoding and byte order mark detection option.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="encoding"></param>
        /// <param name="detectEncodingFromByteOrderMarks"></param>
        public StreamReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            Stream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                _streamReader = new System.IO.StreamReader(fileStream.GetSystemStream(), encoding, detectEncodingFromByteOrderMarks);
                _stream = fileStream;
            }
            catch (Exception ex)
            {
                fileStream.Dispose();
                throw ex.LogAndProcessException("Unable to create StreamReader for '{0}'", fileStream.GetType().ToString());
            }
        }

        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified stream, with the specified character encoding, byte order mark detection option, and buffer size
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="encoding"></param>
        /// <param name="detectEncodingFromByteOrderMarks"></param>
        /// <param name="bufferSize"></param>
        public StreamReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
        {
            try
            {
                // bufferSize is handed unchanged to the inner reader. A value it rejects fails
                // here and is logged with the stream's type.
                _streamReader = new System.IO.StreamReader(stream.GetSystemStream(), encoding, detectEncodingFromByteOrderMarks, bufferSize);
                _stream = stream;
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create StreamReader for '{0}'", stream != null ? stream.GetType().ToString() : "<null>");
            }
        }


        /// <summary>
        /// Initializes a new instance of the StreamReader class for the specified file name, with the specified character encoding, byte order mark detection option, and buffer size.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="encoding"></param>
        /// <param name="detectEncodingFromByteOrderMarks"></param>
        /// <param name="bufferSize"></param>
        public StreamReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
        {
            Stream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                _streamReader = new System.IO.StreamReader(fileStream.GetSystemStream(), encoding, detectEncodingFromByteOrderMarks, bufferSize);
                _stream = fileStream;
            }
            catch (Exception ex)
            {
                fileStream.Dispose();
                throw ex.LogAndProcessException("Unable to create StreamReader for '{0}'", fileStream.GetType().ToString());
            }
        }

        /// <summary>
        /// Runs only when the reader was never disposed. It calls Dispose(false), which clears the
        /// fields and does not dispose the inner reader or the stream. Under the usual dispose
        /// pattern, other managed objects are not touched from a finalizer.
        /// </summary>
        ~StreamReader()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gives the base class and the casting members below access to the inner reader.
        /// </summary>
        internal override object InternalObject
        {
            get { return _streamReader; }
        }

        /// <summary>
        /// Returns the underlying stream. 
        /// </summary>
        public virtual Stream BaseStream
        {
            get
            {
                // A reader built from a stream or a path returns the same wrapper it holds. Only
                // the internal constructors reach the fallback, which builds a new MemoryStream
                // from the inner reader's BaseStream on each call.
                if (_stream != null)
                    return _stream;
                else
                    return new MemoryStream(((System.IO.StreamReader)InternalObject).BaseStream);
            }
        }

        /// <summary>
        /// Gets the current character encoding that the current StreamReader object is using. 
        /// </summary>
        public virtual Encoding CurrentEncoding { get { return ((System.IO.StreamReader)InternalObject).CurrentEncoding; } }

        /// <summary>
        /// Gets a value that indicates whether the current stream position is at the end of the stream.
        /// </summary>
        public bool EndOfStream { get { return ((System.IO.StreamReader)InternalObject).EndOfStream; } }

        /// <summary>
        /// Clears the internal buffer.
        /// </summary>
        public void DiscardBufferedData()
        {
            ((System.IO.StreamReader)InternalObject).DiscardBufferedData();
        }

        /// <summary>
        /// With disposing true, it disposes the inner reader first and then the owned wrapper
        /// stream. A stream passed to a constructor is therefore disposed here and must not be used
        /// afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    _streamReader.Dispose();
                    if (_stream != null)
                        _stream.Dispose();
                }
                catch (Exception ex)
                {
                    // A failure while disposing either object is logged with the inner reader's
                    // type and thrown to the caller of Dispose.
                    throw ex.LogAndProcessException("Unable to Dispose for '{0}'", _streamReader.GetType().ToString());
                }
            }
            else
            {
                // Reached only from the finalizer. Dropping both references lets them be collected
                // without calling into objects that may already have been finalized.
                _streamReader = null;
                _stream = null;

            }
        }

        /// <summary>
        /// Reads the next character from the input stream without changing the state of the reader or the character source. 
        /// Returns the next available character without actually reading it from the input stream.
        /// </summary>
        //  0 to 65535, or -1 if no more characters are available or the stream does not support seeking.
        public override int Peek()
        {
            try
            {
                // Returns the next character without consuming it. Two Peek calls in a row give
                // the same value, and a following Read returns that value too.
                return _streamReader.Peek();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Peek StreamReader for '{0}'", _streamReader.GetType().ToString());
            }
        }

        /// <summary>
        /// Reads the next character from the input stream and advances the character position by one character.
        /// </summary>
        // The next character from the input stream, or -1 if no more characters are available. 				
        public override int Read()
        {
            try
            {
                // Consumes one character and advances the position. For the text "ab", the calls
                // return 'a', then 'b', then -1.
                return _streamReader.Read();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Read StreamReader for '{0}'", _streamReader.GetType().ToString());
            }
        }

        /// <summary>
        /// Reads a specified maximum number of characters from the stream, starting at a specified index, and writes the characters to a buffer.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns>The number of characters that have been read, or 0 if at the end of the stream and no data was read. The number will be less than or equal to the count parameter, depending on whether the data is available within the stream.</returns>
        public override int Read(char[] buffer, int index, int count)
        {
            try
            {
                // May return fewer than count characters even before the end of the stream. The
                // range index to index+count must fit inside buffer: a buffer of length 10 with
                // index 8 and count 5 is rejected, and that error is logged like any other.
                return _streamReader.Read(buffer, index, count);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Read StreamReader to a buffer for '{0}'", _streamReader.GetType().ToString());
            }
        }

        /// <summary>
        /// Reads a specified maximum number of characters from the current stream and writes the data to a buffer, beginning at the specified index.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns>The number of characters that have been read, or 0 if at the end of the stream and no data was read. The number will be less than or equal to the count parameter, depending on whether the data is available within the stream.</returns>
        public override int ReadBlock(char[] buffer, int index, int count)
        {
            try
            {
                // Unlike Read, it keeps reading until count characters have been copied or the
                // stream ends. Asking for 100 characters when 30 remain returns 30, and a return
                // of 0 means the end was already reached.
                return _streamReader.ReadBlock(buffer, index, count);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to ReadBlock StreamReader to a buffer for '{0}'", _streamReader.GetType().ToString());
            }
        }

        /// <summary>
        /// Reads a line of characters from the current stream and returns the data as a string.
        /// </summary>
        /// <returns>The next line from the input stream, or null if all characters have been read.</returns>
        public override string ReadLine()
        {
            try
            {
                // The line terminator is removed from the result. For "a\r\nb", the calls return
                // "a", then "b", then null. A null result, not an empty string, signals the end,
                // because an empty line returns "".
                return _streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to ReadLine StreamReader for '{0}'", _streamReader.GetType().ToString());
            }
        }

        /// <summary>
        /// Reads all characters from the current position to the end of the stream. 
        /// </summary>
        /// <returns>The rest of the stream as a string, from the current position to the end. If the current position is at the end of the stream, returns an empty string ("").</returns>
        public override string ReadToEnd()
        {
            try
            {
                // Reads from the current position, so characters already taken by Read or ReadLine
                // are not included. At the end of the stream it returns an empty string, not null.
                return _streamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to ReadToEnd StreamReader for '{0}'", _streamReader.GetType().ToString());
            }
        }
    }
}
