/*
 * Wraps a System.IO.StringReader built over the given string. Each read is forwarded to it, and
 * any failure is logged and rethrown with the operation and the inner reader's runtime type. All
 * reads share the inner reader's position, so Peek, Read, ReadLine and ReadToEnd each continue
 * from where the previous call stopped.
 */
using System;

namespace Crestron.SimplSharp.CrestronIO
{
	/// <summary>
    /// Implements a TextReader that reads from a string.
	/// </summary>
	public class StringReader : TextReader
	{
		/// <summary>
		/// Inner reader that holds the string and the current position. It is typed as TextReader
		/// so the internal constructor can adopt any framework reader.
		/// </summary>
		internal System.IO.TextReader _stringReader;

		internal StringReader(System.IO.TextReader stringReader)
		{
			_stringReader = stringReader;
		}

		/// <summary>
        /// Initializes a new instance with the string to read from.
		/// </summary>
		/// <param name="s">String</param>
		public StringReader(string s)
		{
			try
			{
				_stringReader = new System.IO.StringReader(s);
			}
			catch (Exception e)
			{
				// A null string makes the framework constructor throw ArgumentNullException. The
				// message then shows the text <string> in place of a type name.
				throw e.LogAndProcessException("Unable to create StringReader for '{0}'", s != null ? s.GetType().ToString() : "<string>");
			}
		}

		/// <summary>
		/// Passes false so that during finalization the inner reader is only dropped, never
		/// disposed.
		/// </summary>
		~StringReader ()
		{
			Dispose (false);
		}

		internal override object InternalObject
		{
			get
			{
				return _stringReader;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					_stringReader.Dispose();
				}
				catch (Exception e)
				{
					throw e.LogAndProcessException("Unable to Dispose for '{0}'", _stringReader.GetType().ToString());
				}
			}
			else
			{
				_stringReader = null;
			}
		}

		/// <summary>
		/// Reads the next character without changing the state of the reader or the character source. Returns the next available character without actually reading it from the input stream.
		/// </summary>
		/// <returns>Char</returns>
		public override int Peek()
		{
			try
			{
				// Returns the next character as an int without moving the position, or -1 once the
				// string is exhausted.
				return _stringReader.Peek();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Peek StringReader for '{0}'", _stringReader.GetType().ToString());
			}
		}

		/// <summary>
		/// Reads the next character from the input string and advances the character position by one character.
		/// </summary>
		/// <returns>Char </returns>
		public override int Read()
		{
			try
			{
				return _stringReader.Read();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Read StringReader for '{0}'", _stringReader.GetType().ToString());
			}
		}

		/// <summary>
		/// Reads a maximum of count characters from the current string and writes the data to buffer, beginning at index.
		/// </summary>
		/// <param name="buffer">Char[]</param>
		/// <param name="index">Int32</param>
		/// <param name="count">Int32</param>
		/// <returns></returns>
		public override int Read(char[] buffer, int index, int count)
		{
			try
			{
				// Returns how many characters were copied, which falls below count near the end
				// and is 0 once the string is exhausted. For example, with 3 characters left and
				// count 5, the result is 3.
				return _stringReader.Read(buffer, index, count) ;
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Read StringReader to a buffer for '{0}'", _stringReader.GetType().ToString());
			}
		}

		/// <summary>
        /// Reads a maximum of count characters from the current reader, and writes the data to buffer, beginning at index.
		/// </summary>
		/// <param name="buffer">Char[]</param>
		/// <param name="index">Int32</param>
		/// <param name="count">Int32</param>
		/// <returns></returns>
		public override int ReadBlock(char[] buffer, int index, int count)
		{
			try
			{
				return _stringReader.ReadBlock(buffer, index, count);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to ReadBlock StringReader to a buffer for '{0}'", _stringReader.GetType().ToString());
			}
		}

		/// <summary>
        /// Reads a line of characters from the current string and returns the data as a String.
		/// </summary>
		/// <returns>String</returns>
		public override string ReadLine()
		{
			try
			{
				// Returns the text up to the next carriage return, line feed, or CR LF pair,
				// without the terminator, and returns null once nothing is left.
				return _stringReader.ReadLine() ;
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to ReadLine StringReader for '{0}'", _stringReader.GetType().ToString());
			}
		}

		/// <summary>
        /// Reads all characters from the current position to the end of the TextReader and returns them as a String.
		/// </summary>
		/// <returns>String</returns>
		public override string ReadToEnd()
		{
			try
			{
				// Returns all remaining text and moves the position to the end, so a later Read
				// returns -1.
				return _stringReader.ReadToEnd() ;
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to ReadToEnd StringReader for '{0}'", _stringReader.GetType().ToString());
			}
		}
	}
}
