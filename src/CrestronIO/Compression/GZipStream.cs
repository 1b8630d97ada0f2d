/*
 * Compresses or decompresses gzip data by putting a platform System.IO.Compression.GZipStream over
 * the platform stream of a supplied wrapper, and keeps that wrapper in _basestream for BaseStream.
 * The internal constructor works the other way: it takes an existing platform gzip stream and
 * wraps that stream's base stream in a new MemoryStream wrapper. Reads, writes, property queries
 * and disposal all go straight to the platform stream with no logging, so its exceptions reach
 * callers unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace Crestron.SimplSharp.CrestronIO.Compression
{
	/// <summary>
	/// Creates and writes a GZipStream
	/// </summary>
	public class GZipStream : Stream
	{
		internal System.IO.Compression.GZipStream _gzipstream;
		internal Stream _basestream;
		/// <summary>
		/// Maps an async result to the result and callback that AsyncCallback passes on; an entry
		/// must exist before AsyncCallback runs for that key.
		/// </summary>
		Dictionary<IAsyncResult, KeyValuePair<IAsyncResult, AsyncCallback>> asyncCallbacks = new Dictionary<IAsyncResult, KeyValuePair<IAsyncResult, AsyncCallback>>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="gzipstream"></param>
		internal GZipStream(System.IO.Compression.GZipStream gzipstream)
		{
			// The base stream is wrapped without copying, so it may be any platform stream, and
			// MemoryStream members that need a platform MemoryStream throw on it.
			_basestream = new MemoryStream(gzipstream.BaseStream);
			this._gzipstream = gzipstream;
		}

		internal override System.IO.Stream InternalStream
		{
			get
			{
				return _gzipstream;
			}
			set
			{
				_gzipstream = (System.IO.Compression.GZipStream)value;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="mode"></param>
		public GZipStream(Stream stream, CompressionMode mode)
		{
			asyncCallbacks = new Dictionary<IAsyncResult, KeyValuePair<IAsyncResult, AsyncCallback>>();
			_basestream = stream;
			// The mode fixes the direction: in compress mode only Write works, in decompress mode
			// only Read works, and closing this stream also closes the base stream.
			_gzipstream = new System.IO.Compression.GZipStream(stream.GetSystemStream(), mode);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="mode"></param>
		/// <param name="leaveOpen"></param>
		public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
		{
			asyncCallbacks = new Dictionary<IAsyncResult, KeyValuePair<IAsyncResult, AsyncCallback>>();
			_basestream = stream;
			// With leaveOpen true, disposing finishes the gzip data but keeps the base stream
			// open, so a MemoryStream that just received compressed bytes can still be read
			// afterwards.
			_gzipstream = new System.IO.Compression.GZipStream(stream.GetSystemStream(), mode, leaveOpen);
		}

		/// <summary>
		/// Destructor for the GZipStream
		/// </summary>
		~GZipStream()
		{
			Dispose(false);
		}

		/// <summary>
		/// Returns the instance of the Stream class on this object
		/// </summary>
		public Stream BaseStream
		{
			get
			{
				return _basestream;
			}
		}

		/// <summary>
		/// Indicates whether compression stream can be read.
		/// </summary>
		public override bool CanRead
		{
			get { return _gzipstream.CanRead; }
		}

		/// <summary>
		/// Indicates whether compression stream supports seek operations.
		/// </summary>
		public override bool CanSeek
		{
			get { return _gzipstream.CanSeek;}
		}

		/// <summary>
		/// Indicates whether compression stream supports write.
		/// </summary>
		public override bool CanWrite
		{
			get { return _gzipstream.CanWrite; }
		}

		/// <summary>
		/// Returns the length of the stream in bytes.
		/// </summary>
		public override long Length
		{
			get { return _gzipstream.Length; }
		}

		/// <summary>
		/// Gets or sets the current position within the stream.
		/// Setting the Position is not supported and will throw an exception.
		/// </summary>
		public override long Position
		{
			get
			{
				return _gzipstream.Position;
			}
			set
			{
				// The platform gzip stream cannot seek, so this setter, Seek, SetLength and Length
				// throw NotSupportedException.
				_gzipstream.Position = value;
			}
		}

		internal void AsyncCallback(IAsyncResult ar)
		{
			// A missing key throws KeyNotFoundException; the stored callback receives the stored
			// result, not ar.
			KeyValuePair<IAsyncResult, AsyncCallback> kvp = asyncCallbacks[ar];
			kvp.Value.Invoke(kvp.Key);
		}

		/// <summary>
		/// Close the stream
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// In compress mode this writes the remaining compressed data and the gzip footer,
				// so the output is incomplete until disposal runs.
				_gzipstream.Dispose();
			}
			else
			{
				_gzipstream.Close();
			}
		}

		/// <summary>
		/// Flush the stream
		/// </summary>
		public override void Flush()
		{
			_gzipstream.Flush();
		}

		/// <summary>
		/// Reading data from the stream
		/// </summary>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public override int Read(byte[] array, int offset, int count)
		{
			// Returns decompressed bytes, possibly fewer than count, and 0 once the end of the
			// gzip data is reached.
			return _gzipstream.Read(array, offset, count);
		}

		/// <summary>
		/// Seek forward or backward in the stream
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="origin"></param>
		/// <returns></returns>
		public override long Seek(long offset, SeekOrigin origin)
		{
			return _gzipstream.Seek(offset, origin);
		}

		/// <summary>
		/// Sets the length of the current stream. 
		/// </summary>
		/// <param name="value">The desired length of the current stream in bytes</param>
		public override void SetLength(long value)
		{
			_gzipstream.SetLength(value);
		}

		/// <summary>
		/// Writing data to the GZipStream
		/// </summary>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public override void Write(byte[] array, int offset, int count)
		{
			_gzipstream.Write(array, offset, count);
		}
	}
}
