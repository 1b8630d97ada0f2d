/*
 * Compresses or decompresses raw deflate data, which has no gzip header or footer, by putting a
 * platform System.IO.Compression.DeflateStream over the platform stream of a supplied wrapper, and
 * keeps that wrapper in _basestream for BaseStream. The internal constructor takes an existing
 * platform deflate stream instead and wraps its base stream in a new MemoryStream wrapper. Every
 * operation forwards straight to the platform stream with no logging, so its exceptions reach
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
	/// Creates a DeflateStream
	/// </summary>
	public class DeflateStream : Stream
	{
		internal System.IO.Compression.DeflateStream _deflatestream;
		internal Stream _basestream;
		/// <summary>
		/// Maps an async result to the result and callback that AsyncCallback passes on; an entry
		/// must exist before AsyncCallback runs for that key.
		/// </summary>
		Dictionary<IAsyncResult, KeyValuePair<IAsyncResult, AsyncCallback>> asyncCallbacks = new Dictionary<IAsyncResult, KeyValuePair<IAsyncResult, AsyncCallback>>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="deflatestream"></param>
		internal DeflateStream(System.IO.Compression.DeflateStream deflatestream)
		{
			// The base stream is wrapped without copying, so it may be any platform stream, and
			// MemoryStream members that need a platform MemoryStream throw on it.
			_basestream = new MemoryStream(deflatestream.BaseStream);
			this._deflatestream = deflatestream;
		}

		internal override System.IO.Stream InternalStream
		{
			get
			{
				return _deflatestream;
			}
			set
			{
				_deflatestream = (System.IO.Compression.DeflateStream)value;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="mode"></param>
		public DeflateStream(Stream stream, CompressionMode mode)
		{
			asyncCallbacks = new Dictionary<IAsyncResult, KeyValuePair<IAsyncResult, AsyncCallback>>();
			_basestream = stream;
			// The mode fixes the direction: in compress mode only Write works, in decompress mode
			// only Read works, and closing this stream also closes the base stream.
			_deflatestream = new System.IO.Compression.DeflateStream(stream.GetSystemStream(), mode);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="mode"></param>
		/// <param name="leaveOpen"></param>
		public DeflateStream(Stream stream, CompressionMode mode, bool leaveOpen)
		{
			asyncCallbacks = new Dictionary<IAsyncResult, KeyValuePair<IAsyncResult, AsyncCallback>>();
			_basestream = stream;
			// With leaveOpen true, disposing finishes the compressed data but keeps the base
			// stream open, so a MemoryStream holding the output can still be read afterwards.
			_deflatestream = new System.IO.Compression.DeflateStream(stream.GetSystemStream(), mode, leaveOpen);
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~DeflateStream()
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
			get { return _deflatestream.CanRead; }
		}

		/// <summary>
		/// Indicates whether compression stream supports seek operations.
		/// </summary>
		public override bool CanSeek
		{
			get { return _deflatestream.CanSeek; }
		}

		/// <summary>
		/// Indicates whether compression stream supports write.
		/// </summary>
		public override bool CanWrite
		{
			get { return _deflatestream.CanWrite; }
		}

		/// <summary>
		/// Returns the length of the stream in bytes.
		/// </summary>
		public override long Length
		{
			get { return _deflatestream.Length; }
		}

		/// <summary>
		/// Gets or sets the current position within the stream.
		/// Setting the Position is not supported and will throw an exception.
		/// </summary>
		public override long Position
		{
			get
			{
				return _deflatestream.Position;
			}
			set
			{
				// The platform deflate stream cannot seek, so this setter, Seek, SetLength and
				// Length throw NotSupportedException.
				_deflatestream.Position = value;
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
				// In compress mode this writes the remaining compressed data, so the output is
				// incomplete until disposal runs.
				_deflatestream.Dispose();
			}
			else
			{
				_deflatestream.Close();
			}
		}

		/// <summary>
		/// Flush the stream
		/// </summary>
		public override void Flush()
		{
			_deflatestream.Flush();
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
			// compressed data is reached.
			return _deflatestream.Read(array, offset, count);
		}

		/// <summary>
		/// Seek forward or backward in the stream
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="origin"></param>
		/// <returns></returns>
		public override long Seek(long offset, SeekOrigin origin)
		{
			return _deflatestream.Seek(offset, origin);
		}

		/// <summary>
		/// Sets the length of the current stream. 
		/// </summary>
		/// <param name="value">The desired length of the current stream in bytes</param>
		public override void SetLength(long value)
		{
			_deflatestream.SetLength(value);
		}

		/// <summary>
		/// Writing data to the DeflateStream
		/// </summary>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public override void Write(byte[] array, int offset, int count)
		{
			_deflatestream.Write(array, offset, count);
		}
	}
}
