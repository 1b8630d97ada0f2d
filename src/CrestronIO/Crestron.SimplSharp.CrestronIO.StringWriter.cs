/*
 * Wraps a System.IO.StringWriter that collects written text in a StringBuilder, either one it
 * creates or one the caller supplies. Every property and write call is forwarded to the inner
 * writer inside a try block. A failure is logged through LogAndProcessException with a message
 * naming the operation and the inner writer's runtime type, then rethrown. The result is read back
 * through GetStringBuilder or ToString, and both see the same accumulated text.
 */
using System;

namespace Crestron.SimplSharp.CrestronIO
{
	/// <summary>
    /// Implements a TextWriter for writing information to a string.
	/// </summary>
	public class StringWriter : TextWriter
	{
		/// <summary>
		/// Inner writer that holds the text. GetStringBuilder casts it to System.IO.StringWriter,
		/// so a writer of another type adopted through the internal constructor serves for writing
		/// but not for that call.
		/// </summary>
		internal System.IO.TextWriter _stringWriter;
		
		/// <summary>
		/// Adopts an existing framework writer directly, with no try block around it.
		/// </summary>
		internal StringWriter(System.IO.TextWriter stringWriter)
		{
			_stringWriter = stringWriter;
		}

		/// <summary>
        /// Initializes a new instance of the StringWriter class.
		/// </summary>
		public StringWriter()
		{
			try
			{
				// The framework writer creates its own empty StringBuilder and formats values with
				// the current culture.
				_stringWriter = new System.IO.StringWriter();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to create StringWriter.");
			}
		}

		/// <summary>
        /// Initializes a new instance of the StringWriter class with the specified format control.
		/// </summary>
		/// <param name="formatProvider">IFormatProvider</param>
		public StringWriter(IFormatProvider formatProvider)
		{
			try
			{
				// The provider decides how numbers and formatted arguments are rendered. For
				// example, a culture with a comma separator turns 1.5 into 1,5, and a null
				// provider falls back to the current culture.
				_stringWriter = new System.IO.StringWriter(formatProvider);
			}
			catch (Exception e)
			{
				// The fallback text <IFormatProvider> stands in for the type name when no provider
				// was passed.
				throw e.LogAndProcessException("Unable to create StringWriter for '{0}'", formatProvider != null ? formatProvider.GetType().ToString() : "<IFormatProvider>");
			}
		}

		/// <summary>
        /// Initializes a new instance of StringWriter that writes to the specified string builder.
		/// </summary>
		/// <param name="sb">StringBuilder</param>
		public StringWriter(System.Text.StringBuilder sb)
		{
			try
			{
				// Writes are appended to the caller's own StringBuilder, so text already in it
				// stays in front and the caller sees each write at once. A null builder makes the
				// framework constructor throw ArgumentNullException, which is logged and rethrown
				// below.
				_stringWriter = new System.IO.StringWriter(sb);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to create StringWriter for '{0}'", sb != null ? sb.GetType().ToString() : "<StringBuilder>");
			}
		}

		/// <summary>
        /// Initializes a new instance of StringWriter that writes to the specified string builder and has the specified format provider.
		/// </summary>
		/// <param name="sb">StringBuilder</param>
		/// <param name="formatProvider">IFormatProvider</param>
		public StringWriter(System.Text.StringBuilder sb, IFormatProvider formatProvider)
		{
			try
			{
				_stringWriter = new System.IO.StringWriter(sb, formatProvider);
			}
			catch (Exception e)
			{
				// Names the runtime type of each argument and puts a fallback text in place of
				// each one that is null.
				throw e.LogAndProcessException("Unable to create StringWriter for '{0}' and '{1}'", sb != null ? sb.GetType().ToString() : "<StringBuilder>", formatProvider != null ? formatProvider.GetType().ToString() : "<IFormatProvider>");
			}
		}

		/// <summary>
		/// Passes false so that during finalization the inner writer is only dropped, never
		/// disposed.
		/// </summary>
		~StringWriter()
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
				return _stringWriter;
			}
		}

		public override System.Text.Encoding Encoding
		{
			get
			{
				// A framework StringWriter reports a UTF-16 Unicode encoding, since it keeps text
				// as characters in a StringBuilder rather than as bytes.
				return _stringWriter.Encoding;
			}
		}

		/// <summary>
		/// New Line.
		/// </summary>
		public override string NewLine
		{
			get
			{
				// Every WriteLine overload appends this value. For example, setting a lone line
				// feed makes WriteLine("a") append a and one line feed.
				return _stringWriter.NewLine;
			}

			set
			{ 
				_stringWriter.NewLine = value;
			}
		}

		/// <summary>
		/// With disposing true, the inner writer is disposed, and later writes through it throw
		/// ObjectDisposedException. The builder and its text stay readable through GetStringBuilder
		/// and ToString. With disposing false, from the finalizer, the reference is only cleared.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					_stringWriter.Dispose();
				}
				catch (Exception e)
				{
					throw e.LogAndProcessException("Unable to Dispose for '{0}'", _stringWriter.GetType().ToString());
				}
			}
			else
			{
				_stringWriter = null;
			}
		}

		public override void Flush()
		{
			try
			{
				// A framework StringWriter appends straight to its builder and keeps no separate
				// buffer, so this call changes nothing for it.
				_stringWriter.Flush();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Flush StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value to the string.
		/// </summary>
		/// <param name="value">Boolean</param>
		public override void Write(bool value)
		{
			try
			{
                // Appends the value's text to the builder at once, for example True for true. Like
                // every overload below, a failure is logged with the value's type and the inner
                // writer's type, then rethrown. After Dispose the inner writer throws
                // ObjectDisposedException here.
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a bool to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value to the string.
		/// </summary>
        /// <param name="value">Char</param>
		public override void Write(char value)
		{
			try
			{
                // Appends exactly one character to the builder.
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a char to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value to the string.
		/// </summary>
        /// <param name="buffer">Char[]</param>
		public override void Write(char[] buffer)
		{
			try
			{
                // A null buffer appends nothing. Otherwise the whole array is appended in order.
                _stringWriter.Write(buffer);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a char[] to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value to the string.
		/// </summary>
        /// <param name="value">Decimal</param>
		public override void Write(decimal value)
		{
			try
			{
                // Numeric values are formatted with the provider chosen at construction, or the
                // current culture by default. For example, 2.5 appends 2,5 under a comma culture.
                // The double and float overloads follow the same rule.
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a decimal to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value to the string.
		/// </summary>
        /// <param name="value">Double</param>
		public override void Write(double value)
		{
			try
			{
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a double to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value to the string.
		/// </summary>
        /// <param name="value">Float</param>
		public override void Write(float value)
		{
			try
			{
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a float to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value to the string.
		/// </summary>
        /// <param name="value">Int</param>
		public override void Write(int value)
		{
			try
			{
                // Integers append their decimal digits, with a leading minus sign when negative,
                // for example -7.
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write an int to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a Int_Long_ULong value to the string.
		/// </summary>
		/// <param name="value">Long</param>
		public override void Write(long value)
		{
			try
			{
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a long to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of an object by calling ToString on that object.
		/// </summary>
		/// <param name="value">Object</param>
		public override void Write(object value)
		{
			try
			{
                // A null object appends nothing. Otherwise the object's ToString result is
                // appended, formatted with the writer's provider when the object is IFormattable.
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write an object to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes a string to the text string or stream.
		/// </summary>
		/// <param name="value">String</param>
		public override void Write(string value)
		{
			try
			{
                // A null string appends nothing and raises no error.
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a string to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a UInt32 value to the string.
		/// </summary>
		/// <param name="value">UInt</param>
		public override void Write(uint value)
		{
			try
			{
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write an uint to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a ULong value to the string.
		/// </summary>
		/// <param name="value">ULong</param>
		public override void Write(ulong value)
		{
			try
			{
                _stringWriter.Write(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a ulong to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes out a formatted string, using the same semantics as specified, using an Object to format.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg0">Object</param>
		public override void Write(string format, object arg0)
		{
			try
			{
                // The text comes from composite formatting with the writer's provider. For
                // example, {0:F2} with 3.14159 appends 3.14. A placeholder above {0} raises
                // FormatException, which is logged and rethrown.
                _stringWriter.Write(format, arg0);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a string with object to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes out a formatted string, using the same semantics as specified, using Objects to format.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg">Object[]</param>
		public override void Write(string format, params object[] arg)
		{
			try
			{
                // The array supplies the placeholders in order. For example, {1}/{0} with the
                // array {8, 9} appends 9/8.
                _stringWriter.Write(format, arg);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a string with object[] to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes a subarray of characters to the text string or stream.
		/// </summary>
		/// <param name="buffer">Char[]</param>
		/// <param name="index">Int32</param>
		/// <param name="count">Int32</param>
		public override void Write(char[] buffer, int index, int count)
		{
			try
			{
                // Appends count characters starting at index. A null buffer throws
                // ArgumentNullException, and a negative index or count throws
                // ArgumentOutOfRangeException. A range past the end, for example index 3 and count
                // 2 on a four-character buffer, throws ArgumentException, and each of these is
                // logged and rethrown.
                _stringWriter.Write(buffer, index, count);
			}
			catch (Exception e)
			{
				// This message is the same as the one for Write(char[]), so the log alone does not
				// tell the two overloads apart.
				throw e.LogAndProcessException("Unable to Write a char[] to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes out a formatted string, using the same semantics as specified, using Objects to format.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg0">Object</param>
		/// <param name="arg1">Object</param>
		public override void Write(string format, object arg0, object arg1)
		{
			try
			{
                // Both arguments are formatted with the writer's provider. A placeholder above {1}
                // raises FormatException.
                _stringWriter.Write(format, arg0, arg1);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to Write a string with two objects to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes a new line to the text string or stream.
		/// </summary>
		public override void WriteLine()
		{
			try
			{
				// Appends only the current NewLine value. For example, after Write("a") and then
				// WriteLine(), the builder holds a followed by the terminator.
				_stringWriter.WriteLine();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes a new line to the text string or stream.
		/// </summary>
        /// <param name="value">Boolean</param>
		public override void WriteLine(bool value)
		{
			try
			{
                // Each WriteLine overload appends the value's text exactly as the matching Write
                // overload would, then NewLine.
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a bool to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes a new line to the text string or stream.
		/// </summary>
        /// <param name="value">Char</param>
		public override void WriteLine(char value)
		{
			try
			{
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a char to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes a new line to the text string or stream.
		/// </summary>
        /// <param name="buffer">Char[]</param>
		public override void WriteLine(char[] buffer)
		{
			try
			{
                // A null buffer appends only the line terminator.
                _stringWriter.WriteLine(buffer);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a char[] to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value, followed by a line terminator, to the text string or stream.
		/// </summary>
        /// <param name="value">Decimal</param>
		public override void WriteLine(decimal value)
		{
			try
			{
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a decimal to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value, followed by a line terminator, to the text string or stream.
		/// </summary>
        /// <param name="value">Double</param>
		public override void WriteLine(double value)
		{
			try
			{
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a double to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value, followed by a line terminator, to the text string or stream.
		/// </summary>
        /// <param name="value">Float</param>
		public override void WriteLine(float value)
		{
			try
			{
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a float to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}
		/// <summary>
        /// Writes the text representation of a Boolean_Char_Double_Int32_UInt32_Array_Object_Decimal value, followed by a line terminator, to the text string or stream.
		/// </summary>
        /// <param name="value">Int</param>
		public override void WriteLine(int value)
		{
			try
			{
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an int to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a Int_Long_ULong value, followed by a line terminator, to the text string or stream.
		/// </summary>
		/// <param name="value">Long</param>
		public override void WriteLine(long value)
		{
			try
			{
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a long to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of an object by calling ToString on that object, followed by a line terminator, to the text string or stream.
		/// </summary>
		/// <param name="value">Object</param>
		public override void WriteLine(object value)
		{
			try
			{
                // A null object appends only the line terminator.
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an object to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes out a string, followed by a line terminator, to the text string or stream.
		/// </summary>
		/// <param name="value">String</param>
		public override void WriteLine(string value)
		{
			try
			{
                // A null string appends only the line terminator.
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a string to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Writes the text representation of a UInt32 value, followed by a line terminator, to the text string or stream.
		/// </summary>
		/// <param name="value">UInt</param>
		public override void WriteLine(uint value)
		{
			try
			{
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an uint to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes the text representation of a ULong value, followed by a line terminator, to the text string or stream.
		/// </summary>
		/// <param name="value">ULong</param>
		public override void WriteLine(ulong value)
		{
			try
			{
                _stringWriter.WriteLine(value);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an ulong to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes out a formatted string and a new line, using the same semantics as specified, using an Object to format.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg0">Object</param>
		public override void WriteLine(string format, object arg0)
		{
			try
			{
                // Appends the formatted text and then NewLine. For example, format {0} done with
                // arg0 set to 3 appends 3 done followed by the terminator.
                _stringWriter.WriteLine(format, arg0);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an string with object to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes out a formatted string and a new line, using the same semantics as specified, using Objects to format.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg">Object[]</param>
		public override void WriteLine(string format, params object[] arg)
		{
			try
			{
                // The array feeds the placeholders in order before NewLine is appended. A missing
                // argument for a placeholder raises FormatException.
                _stringWriter.WriteLine(format, arg);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine an string with object[] to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes a subarray of characters, followed by a line terminator, to the text string or stream.
		/// </summary>
		/// <param name="buffer">Char[]</param>
		/// <param name="index">Int32</param>
		/// <param name="count">Int32</param>
		public override void WriteLine(char[] buffer, int index, int count)
		{
			try
			{
                // Uses the same index and count rules as Write(char[], int, int), then appends
                // NewLine. Its message matches the one for WriteLine(char[]).
                _stringWriter.WriteLine(buffer, index, count);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a char[] to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
        /// Writes out a formatted string and a new line, using the same semantics as specified, using Objects to format.
		/// </summary>
		/// <param name="format">String</param>
		/// <param name="arg0">Object</param>
		/// <param name="arg1">Object</param>
		public override void WriteLine(string format, object arg0, object arg1)
		{
			try
			{
                // Both arguments are formatted with the writer's provider, then NewLine is
                // appended.
                _stringWriter.WriteLine(format, arg0, arg1);
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to WriteLine a string with two objects to StringWriter for '{0}'", _stringWriter.GetType().ToString());
			}
		}

		/// <summary>
		/// Returns the underlying StringBuilder.
		/// </summary>
		/// <returns>StringBuilder</returns>
		public virtual System.Text.StringBuilder GetStringBuilder()
		{
			// Returns the live builder itself, so text appended later through this writer or
			// directly shows up in it. Clearing it also empties what ToString returns. There is no
			// try block here, so the cast's InvalidCastException for an adopted writer of another
			// type reaches the caller unlogged.
			return ((System.IO.StringWriter)_stringWriter).GetStringBuilder();
		}

		/// <summary>
		/// Returns a string containing the characters written to the current StringWriter.
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			try
			{
				// Returns the builder's current text as a new string. Later writes do not change a
				// string that has already been returned.
				return _stringWriter.ToString();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to ToString() for '{0}'", _stringWriter.GetType().ToString());
			}
		}
	}
}
