/*
 * Wraps the system binary writer and reader so programs can write primitive values, strings and
 * byte or char arrays to a Stream or a file, and read them back. Each wrapper builds a system
 * writer or reader over the system stream taken from the given Stream. It keeps that Stream for
 * BaseStream and for error messages, and passes every call straight through. Values must be read
 * back with the matching method, in the same order and with the same encoding they were written
 * with. Only Close or Dispose closes the underlying stream, because the finalizers just drop their
 * references.
 */
using System;
using System.IO;
using Crestron.SimplSharp;
using SystemBinaryWriter = System.IO.BinaryWriter;
using SystemBinaryReader = System.IO.BinaryReader;

namespace Crestron.SimplSharp.CrestronIO
{
	/// <summary>
	/// Writes values in the system writer's format: little-endian fixed-size numbers, and
	/// length-prefixed strings in the chosen encoding.
	/// </summary>
	public class BinaryWriter : IDisposable
	{
        /// <summary>
        /// The system writer that does all the writing; every public method forwards to it inside a
        /// try.
        /// </summary>
        internal SystemBinaryWriter _binaryWriter;
        /// <summary>
        /// The caller's Stream, kept for BaseStream and for the type name in error messages; it is
        /// assigned only after the system writer was built.
        /// </summary>
        internal Stream _stream;

		/// <summary>
		/// Used only for Null, pairing the system null writer with the null Stream so writes are
		/// discarded.
		/// </summary>
		internal BinaryWriter()
		{
            _binaryWriter = SystemBinaryWriter.Null;
            _stream = Stream.Null;
		}

        /// <summary>
        /// A single shared instance; disposing it closes the shared system null writer for every
        /// user.
        /// </summary>
        public static readonly BinaryWriter Null = new BinaryWriter();

		/// <summary>
		/// Uses the system writer's default encoding, so strings and chars are written as UTF-8.
		/// </summary>
		public BinaryWriter (Stream output)
		{
			try 
			{
                _binaryWriter = new SystemBinaryWriter(output.GetSystemStream());
				_stream = output;
			} 
			catch (Exception e) 
			{
				// The null check keeps building the message from failing when output is null; the
				// returned exception is what gets thrown.
				throw e.LogAndProcessException("Unable to create BinaryWriter for '{0}'",output == null ? "<null>" : output.GetType ().ToString ());
			}
		}

		public BinaryWriter (Stream output, System.Text.Encoding encoding)
		{
			try 
			{
                _binaryWriter = new SystemBinaryWriter(output.GetSystemStream(), encoding);
				_stream = output;
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to create BinaryWriter for '{0}'",output == null ? "<null>" : output.GetType ().ToString ());
			}
		}

		/// <summary>
		/// The FileStream is created in the initializer, before the chained constructor's try, so a
		/// bad path or missing permission throws without going through the logging path.
		/// FileMode.Create overwrites an existing file.
		/// </summary>
		public BinaryWriter (string filename)
            : this(new FileStream(filename, FileMode.Create, FileAccess.Write))
		{
		}
        public BinaryWriter(string filename, System.Text.Encoding encoding)
        {
            Stream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write);
            try
            {
                _binaryWriter = new SystemBinaryWriter(fileStream.GetSystemStream(), encoding);
                _stream = fileStream;
            }
            catch (Exception e)
            {
                fileStream.Dispose();
                throw e.LogAndProcessException("Unable to create BinaryWriter for '{0}'", fileStream.GetType().ToString());
            }
        }

		/// <summary>
		/// Returns the Stream given at construction. If that field is null, a new MemoryStream
		/// wrapper is built around the system writer's stream on every call, so two calls do not
		/// return the same object.
		/// </summary>
		public virtual Stream BaseStream
		{
			get 
			{  
                if (_stream != null) return _stream;
                return new MemoryStream(_binaryWriter.BaseStream);
			}
		}

		/// <summary>
		/// Pushes buffered bytes to the underlying stream; call it before reading the same data
		/// back through another stream.
		/// </summary>
		public virtual void Flush ()
		{
			try 
			{
                _binaryWriter.Flush();
			} 
			catch (Exception e) 
			{
                throw e.LogAndProcessException("Unable to Flush BinaryWriter for '{0}'", _stream.GetType().ToString ());
			}
		}

		/// <summary>
		/// The offset is an int, so one call moves at most about two gigabytes from the origin; the
		/// returned value is the new position.
		/// </summary>
		public virtual long Seek (int offset, SeekOrigin origin)
		{
			try 
			{
                return _binaryWriter.Seek(offset, origin);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Seek BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}

		/// <summary>
		/// Writes one byte, 1 for true and 0 for false.
		/// </summary>
		public virtual void Write (bool value)
		{
			try 
			{
                _binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a bool BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}

		public virtual void Write (byte value)
		{
			try 
			{
                _binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a byte BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}

		/// <summary>
		/// Writes the bytes with no length prefix, so the reader must already know the count to
		/// pass to ReadBytes.
		/// </summary>
		public virtual void Write (byte[] buffer)
		{
			try 
			{
                _binaryWriter.Write(buffer);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a byte[] BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}

		/// <summary>
		/// The char is encoded with the writer's encoding, so it can take more than one byte; for
		/// example, under UTF-8 a char above 0x7F takes two or three bytes.
		/// </summary>
		public virtual void Write (char ch)
		{
			try 
			{
                _binaryWriter.Write(ch);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a char BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}

		public virtual void Write (char[] chars)
		{
			try 
			{
                _binaryWriter.Write(chars);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a char[] BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		/// <summary>
		/// Takes 16 bytes; double and long take 8, int and float 4, short 2.
		/// </summary>
		public virtual void Write (decimal value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a decimal BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (double value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a double BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (float value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a float BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (short value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a short BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		/// <summary>
		/// Little-endian: Write(1) produces the bytes 01 00 00 00, which ReadInt32 turns back into
		/// 1.
		/// </summary>
		public virtual void Write (int value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a int BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (long value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a long BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (sbyte value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a sbyte BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		/// <summary>
		/// Writes a 7-bit encoded byte count, then the encoded bytes; "hi" under UTF-8 becomes 02
		/// 68 69. Only ReadString reads this form back.
		/// </summary>
		public virtual void Write (string value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a string BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (uint value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a uint BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (ulong value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a ulong BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (ushort value)
		{
			try 
			{
				_binaryWriter.Write(value);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a ushort BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		/// <summary>
		/// Writes buffer[index] through buffer[index + count - 1]; a range past the end of the
		/// array fails and goes through the logging path.
		/// </summary>
		public virtual void Write (byte[] buffer, int index, int count)
		{
			try 
			{
				_binaryWriter.Write(buffer, index, count);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a byte[] BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}
		public virtual void Write (char[] chars, int index, int count)
		{
			try 
			{
				_binaryWriter.Write(chars, index, count);
			} 
			catch (Exception e) 
			{
				throw e.LogAndProcessException("Unable to Write a char[] BinaryWriter for '{0}'",_stream.GetType ().ToString ());
			}
		}


		/// <summary>
		/// Close does not stop the finalizer from running later; Dispose does. That later run only
		/// clears the fields.
		/// </summary>
		public virtual void Close()
		{
			Dispose(true);
		}

		// Use C# destructor syntax for finalization code.
		~BinaryWriter()
		{
			// Simply call Dispose(false).
			Dispose(false);
		}

		#region IDisposable Members

        /// <summary>
        /// Set before the close is tried, so a close that throws is not retried by a later Close or
        /// Dispose.
        /// </summary>
        private bool disposed;
		/// <summary>
		/// With disposing true, the system writer is closed once, which also closes the system
		/// stream under it. With false, from the finalizer, only the references are dropped and
		/// nothing is closed.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// Check to see if Dispose has already been called.
			if(disposing) {
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if(!disposed) {
					// Note disposing has been done.
					disposed = true;

					// Close writer
					try{_binaryWriter.Close();}
					catch(Exception e){throw e.LogAndProcessException("Unable to Dispose for '{0}'",_binaryWriter.ToString ());}
				}
			} else {
				// The finalizer path leaves closing to the system objects' own finalization; an
				// unclosed writer therefore never flushes through this class.
				_binaryWriter = null;
				_stream = null;
			}
		}

		/// <summary>
		/// Calls Close first, so a failed close throws before the finalizer is suppressed.
		/// </summary>
		public void Dispose()
		{
			Close();

			//GC.SuppressFinalize(this) asks the system not to call the 
			//object's finalizer before the object is destroyed. 
			//The term "unmanaged resources" refers to objects that reside
			//outside of the runtime environment.
			GC.SuppressFinalize(this);
		}
		#endregion
	}

    /// <summary>
    /// Reads values in the order and format that BinaryWriter wrote them; each typed read advances
    /// the stream by that value's size.
    /// </summary>
    public class BinaryReader : IDisposable
    {
        /// <summary>
        /// The system reader that does all the reading; every method forwards to it.
        /// </summary>
        internal SystemBinaryReader _binaryReader;
        internal Stream _stream;

        /// <summary>
        /// Uses the system reader's default encoding, UTF-8, which must match the encoding the data
        /// was written with.
        /// </summary>
        public BinaryReader(Stream input)
        {
            try
            {
                _binaryReader = new SystemBinaryReader(input.GetSystemStream());
				_stream = input;
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create BinaryReader for '{0}'", input == null ? "<null>" : input.GetType().ToString());
            }
        }

        public BinaryReader(Stream input, System.Text.Encoding encoding)
        {
            try
            {
                _binaryReader = new SystemBinaryReader(input.GetSystemStream(),encoding);
				_stream = input;
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create BinaryReader for '{0}'", input == null ? "<null>" : input.GetType().ToString());
            }
        }

        /// <summary>
        /// The FileStream opens an existing file for reading and is built before the try, so a
        /// missing file throws without going through the logging path.
        /// </summary>
        public BinaryReader(string fileName)
            : this(new FileStream(fileName, FileMode.Open, FileAccess.Read))
        {
        }

        public BinaryReader(string fileName, System.Text.Encoding encoding)
        {
            Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            try
            {
                _binaryReader = new SystemBinaryReader(fileStream.GetSystemStream(), encoding);
                _stream = fileStream;
            }
            catch (Exception e)
            {
                fileStream.Dispose();
                throw e.LogAndProcessException("Unable to create BinaryReader for '{0}'", fileStream.GetType().ToString());
            }
        }

        /// <summary>
        /// Returns the caller's Stream; if that field is null, a new MemoryStream wrapper is made
        /// around the system reader's stream on each call.
        /// </summary>
        public virtual Stream BaseStream
        {
            get 
            {
                if (_stream != null) return _stream;
                else return new MemoryStream(_binaryReader.BaseStream);
            }
        }

        /// <summary>
        /// Returns the next char without moving forward, or -1 at the end of the data or when the
        /// stream cannot seek.
        /// </summary>
        public virtual int PeekChar()
        {
            try
            {
                return _binaryReader.PeekChar();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to PeekChar BinaryReader for '{0}'", _stream.GetType().ToString ());

            }
        }

        /// <summary>
        /// Reads one char with the reader's encoding and moves past its bytes; returns -1 at the
        /// end instead of throwing.
        /// </summary>
        public virtual int Read()
        {
            try
            {
                return _binaryReader.Read();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to Read BinaryReader for '{0}'", _stream.GetType().ToString ());
            }
        }

        /// <summary>
        /// Reads one byte and returns true for any value other than 0; at the end of the stream the
        /// system end-of-stream exception goes through the logging path.
        /// </summary>
        public virtual bool ReadBoolean()
        {
            try
            {
                return _binaryReader.ReadBoolean();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadBoolean BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual byte ReadByte()
        {
            try
            {
                return _binaryReader.ReadByte();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadByte BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        /// <summary>
        /// At the end of the stream this returns a shorter array than asked for, possibly empty, so
        /// callers should check its length.
        /// </summary>
        public virtual byte[] ReadBytes(int numberOfBytesToRead)
        {
            try
            {
                return _binaryReader.ReadBytes(numberOfBytesToRead);
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadBytes BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual char ReadChar()
        {
            try
            {
                return _binaryReader.ReadChar();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadChar BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        /// <summary>
        /// Like ReadBytes, returns fewer chars when the data runs out; the count is in chars, not
        /// bytes.
        /// </summary>
        public virtual char[] ReadChars(int numberOfCharactersToRead)
        {
            try
            {
                return _binaryReader.ReadChars(numberOfCharactersToRead);
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadChars BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual decimal ReadDecimal()
        {
            try
            {
                return _binaryReader.ReadDecimal();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadDecimal BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual double ReadDouble()
        {
            try
            {
                return _binaryReader.ReadDouble();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadDouble BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        /// <summary>
        /// Reads exactly 2 bytes; ReadInt32 reads 4, ReadInt64 and ReadDouble 8, ReadDecimal 16.
        /// Any of them throws if fewer bytes remain.
        /// </summary>
        public virtual short ReadInt16()
        {
            try
            {
                return _binaryReader.ReadInt16();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadInt16 BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual int ReadInt32()
        {
            try
            {
                return _binaryReader.ReadInt32();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadInt32 BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual long ReadInt64()
        {
            try
            {
                return _binaryReader.ReadInt64();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadInt64 BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual float ReadSingle()
        {
            try
            {
                return _binaryReader.ReadSingle();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadSingle BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        /// <summary>
        /// Reads the 7-bit encoded length first, then that many bytes; for 02 68 69 it returns
        /// "hi".
        /// </summary>
        public virtual string ReadString()
        {
            try
            {
                return _binaryReader.ReadString();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadString BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual ushort ReadUInt16()
        {
            try
            {
                return _binaryReader.ReadUInt16();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadUInt16 BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual uint ReadUInt32()
        {
            try
            {
                return _binaryReader.ReadUInt32();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadUInt32 BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual ulong ReadUInt64()
        {
            try
            {
                return _binaryReader.ReadUInt64();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadUInt64 BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        public virtual sbyte ReadSByte()
        {
            try
            {
                return _binaryReader.ReadSByte();
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadSByte BinaryReader for '{0}'", _stream.GetType().ToString ());}
            }

        /// <summary>
        /// Returns the number of bytes actually read into buffer, starting at index. The result can
        /// be less than count, and is 0 at the end of the stream.
        /// </summary>
        public virtual int Read(byte[] buffer, int index, int count)
        {
            try
            {
                return _binaryReader.Read(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to Read byte[] BinaryReader for '{0}'", _stream.GetType().ToString());
            }
        }

        /// <summary>
        /// Returns the number of chars decoded into buffer, which can be fewer than count near the
        /// end.
        /// </summary>
        public virtual int Read(char[] buffer, int index, int count)
        {
            try
            {
                return _binaryReader.Read(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to Read char[] BinaryReader for '{0}'", _stream.GetType().ToString());
            }
        }

        /// <summary>
        /// Works on the system reader's base stream directly, not on the kept Stream; setting it
        /// moves where the next read starts.
        /// </summary>
        public long Position
        {
            get
            {
                try
                {
                    return _binaryReader.BaseStream.Position;
                }
                catch (Exception e)
                {
                    throw e.LogAndProcessException("Unable to Get Position of BinaryReader for '{0}'", _stream.GetType().ToString());
                }
            }
            set
            {
                try
                {
                    _binaryReader.BaseStream.Position = value;
                }
                catch (Exception e)
                {
                    throw e.LogAndProcessException("Unable to Set Position of BinaryReader for '{0}'", _stream.GetType().ToString());
                }
            }
        }

    /// <summary>
    /// Needs a seekable stream; for a stream that cannot seek, the failure goes through the logging
    /// path.
    /// </summary>
    public long Length
        {
            get
            {
                try
                {
                    return _binaryReader.BaseStream.Length;
                }
                catch (Exception e)
                {
                    throw e.LogAndProcessException("Unable to Get Length of BinaryReader for '{0}'", _stream.GetType().ToString());
                }
            }
        }

        /// <summary>
        /// Like the writer, Close alone leaves the finalizer registered; it then only clears the
        /// fields.
        /// </summary>
        public virtual void Close()
        {
            Dispose(true);
        }



        // Use C# destructor syntax for finalization code.
        ~BinaryReader()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Set before the close is tried, so a second Close or Dispose does nothing, even after a
        /// failed close.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// With disposing true, the system reader is closed once, which closes its system stream
        /// too. With false, from the finalizer, only the references are cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (disposing)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (!disposed)
                {
                    // Note disposing has been done.
                    disposed = true;

                    // Close reader
                    try { 
						// This closes the system stream, so the Stream the reader was built on
						// can't be read afterwards.
						_binaryReader.Close(); 
					}
                    catch (Exception e) { 
						// The message names the system reader rather than the kept Stream's type.
						throw e.LogAndProcessException("Unable to Close for '{0}'", _binaryReader.ToString()); 
					}
                }
            }
            else
            {
				// No stream is closed here; an unclosed reader leaves that to the system objects'
				// own finalization.
				_binaryReader = null;
				_stream = null;
            }
        }

        /// <summary>
        /// Close runs first, so if it throws, the finalizer is not suppressed.
        /// </summary>
        public void Dispose()
        {
            Close();
 
            //GC.SuppressFinalize(this) asks the system not to call the 
            //object's finalizer before the object is destroyed. 
            //The term "unmanaged resources" refers to objects that reside
            //outside of the runtime environment.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
