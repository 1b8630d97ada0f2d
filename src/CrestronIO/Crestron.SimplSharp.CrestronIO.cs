/*
 * Wraps a System.IO text writer so the SDK's StreamWriter can be used like the framework one.
 * Every public constructor builds a System.IO.StreamWriter, either over the framework stream that
 * GetSystemStream returns or over a new FileStream opened for writing. Every property and write
 * call is then passed straight to that inner writer inside a try block. On failure the catch hands
 * the exception to LogAndProcessException with a message naming the operation and the inner
 * writer's runtime type, then throws what that returns. The SDK Stream, when one was given, is
 * kept beside the inner writer so BaseStream can return it and Dispose can release it after the
 * writer.
 */
using System;

namespace Crestron.SimplSharp.CrestronIO
{
	/// <summary>
    /// Implements a TextWriter for writing characters to a stream in a particular encoding.
	/// </summary>
	public class StreamWriter : TextWriter
	{
		/// <summary>
        /// A StreamWriter with no backing store.
		/// </summary>
		public new static readonly StreamWriter Null = new StreamWriter();

		/// <summary>
		/// Inner writer that every member forwards to. It is typed as TextWriter so the internal
		/// constructor can take any framework writer, but AutoFlush and BaseStream cast it to
		/// System.IO.StreamWriter and so need that concrete type.
		/// </summary>
		internal System.IO.TextWriter _streamWriter;
		/// <summary>
		/// SDK stream the writer was built on. It stays null for the parameterless and internal
		/// constructors, and BaseStream and Dispose test it to tell those cases apart.
		/// </summary>
		internal Stream _stream;

		/// <summary>
		/// Backs the static Null instance: output goes to the framework's StreamWriter.Null, which
		/// discards what is written, and _stream stays null.
		/// </summary>
		internal StreamWriter()
		{
			_streamWriter = System.IO.StreamWriter.Null;
		}

		/// <summary>
		/// Adopts an already built framework writer as it is, with no try block and no SDK stream.
		/// AutoFlush and BaseStream throw InvalidCastException if the adopted writer is not a
		/// System.IO.StreamWriter.
		/// </summary>
		internal StreamWriter(System.IO.TextWriter streamWriter)
		{
			_streamWriter = streamWriter;
		}

		/// <summary>
        /// Creates a new StreamWriter for the given stream.
		/// </summary>
		/// <param name="stream">Stream</param>
		public StreamWriter(Stream stream)
		{
			try
			{ 
                // The inner writer is built over the framework stream behind the SDK stream, and
                // _stream is set only after that succeeds. With no encoding given, the framework
                // writer uses its default encoding.
                _streamWriter = new System.IO.StreamWriter(stream.GetSystemStream());
				_stream = stream;
			}
			catch (Exception e)
			{
                // The message names the SDK stream's runtime type, or the text <null> when no
                // stream was passed, so a null argument shows up in the log as Unable to create
                // StreamWriter for '<null>'.
                throw e.LogAndProcessException("Unable to create StreamWriter for '{0}'", stream != null ? stream.GetType().ToString() : "<null>");
			}
		}

		/// <summary>
        /// Creates a new StreamWriter for the given filename.
		/// </summary>
		/// <param name="path">String</param>
		public StreamWriter(string path) : this(new FileStream(path, FileMode.Create, FileAccess.Write))
		{
		}

		/// <summary>
        /// Creates a new StreamWriter for the given stream using the given encoding .
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="encoding">System.Text.Encoding</param>
		public StreamWriter(Stream stream, System.Text.Encoding encoding)
		{
			try
			{
				// Same path as the one-argument constructor, except that the inner writer encodes
				// characters with the given encoding. A null encoding makes the framework
				// constructor throw ArgumentNullException, which is logged and rethrown below.
				_streamWriter = new System.IO.StreamWriter(stream.GetSystemStream(), encoding);
				_stream = stream;
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to create StreamWriter for '{0}'", stream != null ? stream.GetType().ToString() : "<null>");
			}
		}
		
		/// <summary>
		/// Creates a new StreamWriter for the given filename.
		/// </summary>
		/// <param name="path">String</param>
		/// <param name="append">Boolean</param>
		public StreamWriter(string path, bool append) : this(new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
		{
		}
		
		/// <summary>
		/// Creates a new StreamWriter for the given stream using the given encoding and buffer size.
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="encoding">System.Text.Encoding</param>
		/// <param name="bufferSize">Int32</param>
		public StreamWriter(Stream stream, System.Text.Encoding encoding, int bufferSize)
		{
			try
			{
				// bufferSize sets the size of the inner writer's character buffer. A negative size
				// makes the framework constructor throw ArgumentOutOfRangeException, which ends up
				// in the catch below like any other construction failure.
				_streamWriter = new System.IO.StreamWriter(stream.GetSystemStream(), encoding, bufferSize);
				_stream = stream;
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to create StreamWriter for '{0}'", stream != null ? stream.GetType().ToString() : "<null>");
			}
		}
		
		/// <summary>
		/// Creates a new StreamWriter for the given filename using the given encoding .
		/// </summary>
		/// <param name="path">String</param>
		/// <param name="append">Boolean</param>
		/// <param name="encoding">System.Text.Encoding</param>
		public StreamWriter(string path, bool append, System.Text.Encoding encoding)
		{
			Stream fileStream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
			try
			{
				_streamWriter = new System.IO.StreamWriter(fileStream.GetSystemStream(), encoding);
				_stream = fileStream;
			}
			catch (Exception e)
			{
				fileStream.Dispose();
				throw e.LogAndProcessException("Unable to create StreamWriter for '{0}'", fileStream.GetType().ToString());
			}
		}

		/// <summary>
		/// Creates a new StreamWriter for the given filename using the given encoding and buffer size.
		/// </summary>
		/// <param name="path">String</param>
		/// <param name="append">Boolean</param>
		/// <param name="encoding">System.Text.Encoding</param>
		/// <param name="bufferSize">Int32</param>
		public StreamWriter(string path, bool append, System.Text.Encoding encoding, int bufferSize)
		{
			Stream fileStream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
			try
			{
				_streamWriter = new System.IO.StreamWriter(fileStream.GetSystemStream(), encoding, bufferSize);
				_stream = fileStream;
			}
			catch (Exception e)
			{
				fileStream.Dispose();
				throw e.LogAndProcessException("Unable to create StreamWriter for '{0}'", fileStream.GetType().ToString());
			}
		}

		/// <summary>
		/// Runs when the garbage collector finalizes an instance. It passes false so the inner
		/// writer and stream are only dropped and never disposed, because other finalizable objects
		/// may already have been finalized by then.
		/// </summary>
		~StreamWriter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Overrides the base member by handing out the inner framework writer itself.
		/// </summary>
		internal override object InternalObject
		{
			get
			{
				return _streamWriter;
			}
		}

		/// <summary>
        /// Flush the stream after every <see cref="Write(decimal)"/> and <see cref="WriteLine()"/>.
		/// </summary>
        public virtual bool AutoFlush
		{
			// Both accessors cast the inner writer to System.IO.StreamWriter, which works for
			// every public constructor and for Null. When the value is true, the inner writer
			// flushes its buffer into the stream after each write call, so the stream's content
			// keeps pace with the calls at the cost of more stream writes.
			get
			{
				return ((System.IO.StreamWriter)_streamWriter).AutoFlush;
			}

			set
			{
				((System.IO.StreamWriter)_streamWriter).AutoFlush = value;
			}
		}

		/// <summary>
		/// Gets the underlying stream.
		/// </summary>
		public virtual Stream BaseStream
		{
			get
			{
				// Returns the SDK stream given to the constructor when there is one. Otherwise, as
				// for Null or an adopted writer, it wraps the inner writer's framework stream in a
				// new MemoryStream on every call, so two reads of the property return two distinct
				// objects over the same stream.
				if (_stream != null)
					return _stream;
				else
					return new MemoryStream(((System.IO.StreamWriter)_streamWriter).BaseStream);
			}
		}

		/// <summary>
		/// Internal encoding.
		/// </summary>
		public override System.Text.Encoding Encoding
		{
			get
			{
				// Reports the encoding the inner writer was built with: the one passed to an
				// encoding constructor, or the framework default otherwise.
				return _streamWriter.Encoding;
			}
		}

		/// <summary>
		/// New Line.
		/// </summary>
		public override string NewLine
		{
			get
			{
				// Every WriteLine overload ends its output with this value, since they all forward
				// to the same inner writer. For example, after setting a lone line feed,
				// WriteLine(5) writes the character 5 followed by that line feed.
				return _streamWriter.NewLine;
			}

			set
			{ 
				_streamWriter.NewLine = value;
			}
		}

		/// <summary>
		/// With disposing true, the inner writer is disposed first, which flushes its buffered
		/// characters into the framework stream, and only then the SDK stream. This order keeps
		/// buffered text from being lost, and a failure in either step is logged and rethrown. With
		/// disposing false, reached from the finalizer, both references are only cleared.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					_streamWriter.Dispose();
					// Null and adopted writers have no SDK stream, so only the inner writer is
					// released for them.
					if (_stream != null)
						_stream.Dispose();
				}
				catch (Exception e)
				{
					throw e.LogAndProcessException("Unable to Dispose for '{0}'", _streamWriter.GetType().ToString());
				}
			}
			else
			{
				_streamWriter = null;
				_stream = null;
			}
		}

		/// <summary>
        /// Clears all buffers for the current writer and causes any buffered data to be written to the underlying device.
		/// </summary>
		public override void Flush()
		{
			try
			{
				// Pushes the buffered characters through the encoder into the stream. It is needed
				// before reading the stream's content back while AutoFlush is false.
				_streamWriter.Flush();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Flush StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a <see cref="Boolean"/>.
		/// </summary>
		/// <param name="value">Boolean</param>
		public override void Write(bool value)
		{
			try
			{
                // Like every Write overload below, this passes the value to the inner writer,
                // which renders it as text (true becomes True) and buffers it. Any exception is
                // logged with a message naming the value's type and the inner writer's runtime
                // type, then rethrown.
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a bool to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes a <see cref="Char"/>.
		/// </summary>
		/// <param name="value">Char</param>
		public override void Write(char value)
		{
			try
			{
                // A single character is buffered as it is; it reaches the stream only on a flush,
                // when the buffer fills, or at once when AutoFlush is true.
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a char to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes a <see cref="Char(Array)"/>.
		/// </summary>
		/// <param name="buffer">Char(Array)</param>
		public override void Write(char[] buffer)
		{
			try
			{
                // A null buffer writes nothing, and an empty one writes nothing either.
                _streamWriter.Write(buffer);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a char[] to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a <see cref="Decimal"/>.
		/// </summary>
		/// <param name="value">Decimal</param>
		public override void Write(decimal value)
		{
			try
			{
                // Numeric text is formatted by the framework writer with its format provider, so
                // the decimal separator follows that culture, for example 1.5 written as 1,5 under
                // a comma culture. The same applies to the double and float overloads.
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a decimal to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a <see cref="Double"/>.
		/// </summary>
		/// <param name="value">Double</param>
		public override void Write(double value)
		{
			try
			{
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a double to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a <see cref="Float"/>.
		/// </summary>
		/// <param name="value">Float</param>
		public override void Write(float value)
		{
			try
			{
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a float to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of an <see cref="Int"/>.
		/// </summary>
		/// <param name="value">Int</param>
		public override void Write(int value)
		{
			try
			{
                // Integers are written in decimal digits with a leading minus sign when negative,
                // for example -42.
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write an int to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a <see cref="Long"/>.
		/// </summary>
		/// <param name="value">Long</param>
		public override void Write(long value)
		{
			try
			{
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a long to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of an <see cref="Object"/>.
		/// </summary>
		/// <param name="value">Object</param>
		public override void Write(object value)
		{
			try
			{
                // A null object writes nothing. Otherwise the inner writer writes the object's
                // ToString result, using its format provider when the object is IFormattable.
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write an object to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the string representation of a <see cref="String"/>.
		/// </summary>
		/// <param name="value">String</param>
		public override void Write(string value)
		{
			try
			{
                // A null string writes nothing and raises no error.
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a string to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a <see cref="UInt"/>.
		/// </summary>
		/// <param name="value">UInt</param>
		public override void Write(uint value)
		{
			try
			{
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write an uint to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a <see cref="ULong"/>.
		/// </summary>
		/// <param name="value">ULong</param>
		public override void Write(ulong value)
		{
			try
			{
                _streamWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a ulong to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the string representation of an <see cref="Object"/>.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg0">Object</param>
		public override void Write(string format, object arg0)
		{
			try
			{
                // The text comes from composite formatting with the writer's format provider. A
                // placeholder with no matching argument, for example {1} with only arg0, raises
                // FormatException, which is logged and rethrown here.
                _streamWriter.Write(format, arg0);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a string with object to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the string representation of an <see cref="Object Array"/>.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg">Object[]</param>
		public override void Write(string format, params object[] arg)
		{
			try
			{
                // The array itself feeds the placeholders in order. For example, format {0}-{1}
                // with the array {3, 4} writes 3-4.
                _streamWriter.Write(format, arg);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a string with object[] to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes a subarray of <see cref="Char"/> .
		/// </summary>
		/// <param name="buffer">Char[]</param>
		/// <param name="index">Int32</param>
		/// <param name="count">Int32</param>
		public override void Write(char[] buffer, int index, int count)
		{
			try
			{
                // Writes count characters starting at index. If index plus count runs past the
                // buffer, for example index 2 and count 3 on a four-character buffer, the inner
                // writer throws ArgumentException, which is logged and rethrown.
                _streamWriter.Write(buffer, index, count);
			}
			catch (Exception e)
			{
				// This message is the same as the one for Write(char[]), so the log alone does not
				// tell the two overloads apart.
				throw e.LogAndProcessException("Unable to Write a char[] to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the string representation of two <see cref="Object"/>.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg0">Object</param>
		/// <param name="arg1">Object</param>
		public override void Write(string format, object arg0, object arg1)
		{
			try
			{
                _streamWriter.Write(format, arg0, arg1);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a string with two objects to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes new line.
		/// </summary>
		public override void WriteLine()
		{
			try
			{
				// Writes only the current NewLine value.
				_streamWriter.WriteLine();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

        /// <summary>
        /// Writes the text representation of a <see cref="Boolean"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">Boolean</param>
		public override void WriteLine(bool value)
		{
			try
			{
                // Each WriteLine overload writes the value's text exactly as the matching Write
                // overload would, then NewLine, in a single call to the inner writer.
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a bool to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

        /// <summary>
        /// Writes the text representation of a <see cref="Char"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">Char</param>
		public override void WriteLine(char value)
		{
			try
			{
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a char to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

        /// <summary>
        /// Writes the text representation of a <see cref="Char"/> <see cref="Char(Array)"/> followed by a line terminator.
        /// </summary>
        /// <param name="buffer">Char[]</param>
		public override void WriteLine(char[] buffer)
		{
			try
			{
                // A null buffer writes only the line terminator.
                _streamWriter.WriteLine(buffer);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a char[] to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a <see cref="Decimal"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">Decimal</param>
		public override void WriteLine(decimal value)
		{
			try
			{
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a decimal to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a <see cref="Double"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">Double</param>
		public override void WriteLine(double value)
		{
			try
			{
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a double to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a <see cref="Float"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">Float</param>
		public override void WriteLine(float value)
		{
			try
			{
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a float to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of an <see cref="Int"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">Int</param>
		public override void WriteLine(int value)
		{
			try
			{
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an int to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a <see cref="Long"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">Long</param>
		public override void WriteLine(long value)
		{
			try
			{
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a long to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of an <see cref="Object"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">Object</param>
		public override void WriteLine(object value)
		{
			try
			{
                // A null object writes only the line terminator.
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an object to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a <see cref="String"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">String</param>
		public override void WriteLine(string value)
		{
			try
			{
                // A null string writes only the line terminator.
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a string to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a <see cref="UInt"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">UInt</param>
		public override void WriteLine(uint value)
		{
			try
			{
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an uint to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a <see cref="ULong"/> followed by a line terminator.
        /// </summary>
        /// <param name="value">ULong</param>
		public override void WriteLine(ulong value)
		{
			try
			{
                _streamWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an ulong to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the string representation of an object followed by a line terminator.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg0">Object</param>
		public override void WriteLine(string format, object arg0)
		{
			try
			{
                // Writes the formatted text and then NewLine. For example, format {0} items with
                // arg0 set to 7 writes 7 items followed by the terminator.
                _streamWriter.WriteLine(format, arg0);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an string with object to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the string representation of an object followed by a line terminator.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg">Object[]</param>
		public override void WriteLine(string format, params object[] arg)
		{
			try
			{
                _streamWriter.WriteLine(format, arg);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an string with object[] to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a subarray of <see cref="Char"/> followed by a line terminator.
		/// </summary>
		/// <param name="buffer">Char[]</param>
		/// <param name="index">Int32</param>
		/// <param name="count">Int32</param>
		public override void WriteLine(char[] buffer, int index, int count)
		{
			try
			{
                // Writes the subarray and then NewLine, with the same index and count rules as
                // Write(char[], int, int). Its message matches the one for WriteLine(char[]).
                _streamWriter.WriteLine(buffer, index, count);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a char[] to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the string representation of a two objects followed by a line terminator.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg0">Object</param>
		/// <param name="arg1">Object</param>
		public override void WriteLine(string format, object arg0, object arg1)
		{
			try
			{
                // Both arguments are formatted with the writer's format provider. A placeholder
                // above {1} raises FormatException, which is logged and rethrown.
                _streamWriter.WriteLine(format, arg0, arg1);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an string with two objects to StreamWriter for '{0}'", _streamWriter.GetType().ToString());
			}
		}
	}
}
