/*
 * Wraps a platform System.IO.MemoryStream, or through the internal constructor any platform
 * stream, in this library's Stream type so programs can work with an in-memory byte buffer. Each
 * public constructor builds the platform stream from its arguments and stores it in _memoryStream.
 * Every member then forwards to that stream. Seek, Write, WriteByte, WriteTo and Dispose catch
 * failures, pass them to LogAndProcessException and throw what it returns. Flush converts platform
 * IOExceptions, and the remaining members let platform exceptions through unchanged.
 */
using System;
using System.Linq;
using System.IO;

namespace Crestron.SimplSharp.CrestronIO
{
	/// <summary>
	/// Creates a new memory stream
	/// </summary>
	public class MemoryStream : Stream
	{
		internal System.IO.Stream _memoryStream;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="memoryStream"></param>
		internal MemoryStream(System.IO.Stream memoryStream)
		{
			// Wraps an existing platform stream without creating a new buffer. The compression
			// wrappers use this for their base stream, which need not be a MemoryStream, so on
			// such an instance Capacity, GetBuffer, ToArray and WriteTo throw
			// InvalidCastException.
			this._memoryStream = memoryStream;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public MemoryStream()
		{
			_memoryStream = new System.IO.MemoryStream();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buffer"></param>
		public MemoryStream(byte[] buffer)
		{
			// The given array becomes fixed-size storage: writes change the caller's array, and
			// writing past its end fails instead of growing it.
			_memoryStream = new System.IO.MemoryStream(buffer);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="capacity"></param>
		public MemoryStream(int capacity)
		{
			// Capacity only sets the first allocation; Length starts at 0 and the buffer still
			// grows on demand.
			_memoryStream = new System.IO.MemoryStream(capacity);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="writable"></param>
		public MemoryStream(byte[] buffer, bool writable)
		{
			_memoryStream = new System.IO.MemoryStream(buffer, writable);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="count"></param>
		public MemoryStream(byte[] buffer, int index, int count)
		{
			// Exposes only buffer[index] through buffer[index + count - 1]; for example index 4
			// and count 10 give Length 10, and the first ReadByte returns buffer[4].
			_memoryStream = new System.IO.MemoryStream(buffer, index, count);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="count"></param>
		/// <param name="writable"></param>
		public MemoryStream(byte[] buffer, int index, int count, bool writable)
		{
			_memoryStream = new System.IO.MemoryStream(buffer, index, count, writable);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="count"></param>
		/// <param name="writable"></param>
		/// <param name="publiclyVisible"></param>
		public MemoryStream(byte[] buffer, int index, int count, bool writable, bool publiclyVisible)
		{
			// GetBuffer works on a caller-supplied buffer only when publiclyVisible is true; the
			// other buffer constructors make the platform stream refuse it.
			_memoryStream = new System.IO.MemoryStream(buffer, index, count, writable, publiclyVisible);
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~MemoryStream()
		{
			// On the finalizer path disposing is false, so Dispose only drops the reference
			// instead of calling into a managed object that may already be finalized.
			Dispose(false);
		}

		internal override System.IO.Stream InternalStream
		{
			get
			{
				return _memoryStream;
			}
			set
			{
				// Only a platform MemoryStream can be assigned here; any other stream type throws
				// InvalidCastException.
				_memoryStream = (System.IO.MemoryStream)value;
			}
		}

		/// <summary>
		/// Indicates whether the stream can be read.
		/// </summary>
		public override bool CanRead
		{
			get { return _memoryStream.CanRead; }
		}

		/// <summary>
		/// Indicates whether the stream supports seek operations.
		/// </summary>
		public override bool CanSeek
		{
			get { return _memoryStream.CanSeek; }
		}

		/// <summary>
		/// Indicates whether the stream supports write.
		/// </summary>
		public override bool CanWrite
		{
			get { return _memoryStream.CanWrite; }
		}

		/// <summary>
		/// The number of bytes allocated for the memory stream
		/// </summary>
		public virtual int Capacity
		{
			get { return ((System.IO.MemoryStream)_memoryStream).Capacity; }
			set { ((System.IO.MemoryStream)_memoryStream).Capacity = value; }
		}

		/// <summary>
		/// Returns the length of the stream in bytes.
		/// </summary>
		public override long Length
		{
			get { return _memoryStream.Length; }
		}

		/// <summary>
		/// The position in the current stream
		/// </summary>
		public override long Position
		{
			get
			{
				return _memoryStream.Position;
			}
			set
			{
				_memoryStream.Position = value;
			}
		}

		/// <summary>
		/// Close the memory stream
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					_memoryStream.Dispose();
				}
				catch (System.Exception e)
				{
					// The throw leaves before base.Dispose runs, so a failed platform dispose
					// skips the base cleanup.
					throw e.LogAndProcessException("Unable to Dispose for '{0}'", _memoryStream.ToString());
				}
			}
			else
			{
				_memoryStream = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Flush the stream
		/// </summary>
		public override void Flush()
		{
			try
			{
				_memoryStream.Flush();
			}
			catch (System.IO.IOException e)
			{
				// The rethrown exception carries the original message and the original's inner
				// exception, not the original itself; exception types other than IOException pass
				// through untouched.
				throw new IOException(e.Message, e.InnerException);
			}
		}

		/// <summary>
		/// Get the buffer for the memory stream
		/// </summary>
		/// <returns></returns>
		public virtual byte[] GetBuffer()
		{
			// Returns the whole underlying array, including unused capacity past Length; after
			// writing 3 bytes into a stream of capacity 256 the array still has 256 entries, so
			// callers must bound it by Length.
			return ((System.IO.MemoryStream)_memoryStream).GetBuffer();
		}

		/// <summary>
		/// Reads a block of bytes from the stream and writes the data in a given buffer.
		/// </summary>
		/// <param name="buffer">When this method returns, contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
		/// <param name="offset">The byte offset in array at which the read bytes will be placed.</param>
		/// <param name="count">The maximum number of bytes to read.</param>
		public override int Read(byte[] buffer, int offset, int count)
		{
			// Returns fewer than count bytes near the end and 0 once Position reaches Length;
			// failures here are not logged.
			return _memoryStream.Read(buffer, offset, count);
		}

		/// <summary>
		/// Read a byte from the stream and adance the position in the stream
		/// </summary>
		/// <returns></returns>
		public override int ReadByte()
		{
			return _memoryStream.ReadByte();
		}

		/// <summary>
		/// Seek forward or backward in the stream
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public override long Seek(long offset, SeekOrigin loc)
		{
			try
			{
				return _memoryStream.Seek(offset, loc);
			}
			catch(Exception e)
			{
				// GetType reports the runtime type, so a class derived from this one is named in
				// the message instead of MemoryStream.
				throw e.LogAndProcessException("Unable to Seek MemoryStream for '{0}'", base.GetType().ToString());
			}
		}

		/// <summary>
		/// Sets the length of the current stream. 
		/// </summary>
		/// <param name="value">The desired length of the current stream in bytes</param>
		public override void SetLength(long value)
		{
			_memoryStream.SetLength(value);
		}

		/// <summary>
		/// Convert the current memory stream to a byte array
		/// </summary>
		/// <returns></returns>
		public virtual byte[] ToArray()
		{
			// Unlike GetBuffer, this copies only the first Length bytes into a new array, whatever
			// Position is.
			return ((System.IO.MemoryStream)_memoryStream).ToArray();
		}

		/// <summary>
		/// Writes a block of bytes to the current stream using data read from a buffer. 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			try
			{
				_memoryStream.Write(buffer, offset, count);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write MemoryStream for '{0}'", base.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes a byte to the current stream at the current position. 
		/// </summary>
		/// <param name="value"></param>
		public override void WriteByte(byte value)
		{
			try
			{
				_memoryStream.WriteByte(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteByte MemoryStream for '{0}'", base.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the entire contents of this memory stream to another stream. 
		/// </summary>
		/// <param name="stream"></param>
		public virtual void WriteTo(Stream stream)
		{
			// Writes the full contents from the start into the platform stream that
			// GetSystemStream returns for the target, whatever Position is, and leaves Position
			// where it was.
			try
			{
				((System.IO.MemoryStream)_memoryStream).WriteTo(stream.GetSystemStream());
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteTo MemoryStream for '{0}' to '{1}'", base.GetType().ToString(), stream.GetType().ToString());
			}
		}

		/// <summary>
		/// Gets or sets a value, in miliseconds, that determines how long the stream will attempt to read before timing out. 
		/// </summary>
		public override int ReadTimeout
		{
			get
			{
				// Callers should check CanTimeout before using either timeout; the platform stream
				// decides what these accessors do.
				return _memoryStream.ReadTimeout;
			}
			set
			{
				_memoryStream.ReadTimeout = value;
			}
		}

		/// <summary>
		/// Gets or sets a value, in miliseconds, that determines how long the stream will attempt to write before timing out. 
		/// </summary>
		public override int WriteTimeout
		{
			get
			{
				return _memoryStream.WriteTimeout;
			}
			set
			{
				_memoryStream.WriteTimeout = value;
			}
		}

		/// <summary>
		/// Indicates whether the current stream supports the WriteTimeout and ReadTimeout.
		/// </summary>
		public override bool CanTimeout
		{
			get { return _memoryStream.CanTimeout; }
		}
	}
}
