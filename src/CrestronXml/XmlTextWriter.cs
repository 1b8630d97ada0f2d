using System;
using System.Xml;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Provides an implementation of the XmlWriter abstract class that gives you a fast non cached forward-only means of generating streams or files containing XML data according to the W3C Extensible Markup Language (XML) 1.0 and the Namespaces in XML recommendations.
    /// </summary>
    public class XmlTextWriter : XmlWriter
    {
        internal System.Xml.XmlTextWriter _writer;
        internal CrestronIO.Stream _stream;

        /// <summary>
        /// Creates an instance of the XmlTextWriter class using the specified TextWriter.
        /// </summary>
        /// <param name="w">TextWriter to write to. It is assumed that the TextWriter is already set to the correct encoding.</param>
        public XmlTextWriter(CrestronIO.TextWriter w)
        {
          
            try
            {
                if (w == null)
                {
                    throw new ArgumentNullException("w");
                }

                _writer = new System.Xml.XmlTextWriter(w.InternalWriter);
                base._writer = _writer;
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create XmlTextWriter for 'TextWriter'");
            }
        }

        /// <summary>
        /// Creates an instance of the XmlTextWriter class using the specified stream, with the specified encoding.
        /// </summary>
        /// <param name="w">The stream to which you want to write.</param>
        /// <param name="encoding">Specifies the encoding to be used.
        /// If this is null it will default to UTF-8 and an encoding attribute will not be included in the XML declaration.
        /// When you are using a stream or a TextWriter, always pass null (Nothing in Visual Basic) to use the existing encoding.</param>
        public XmlTextWriter(CrestronIO.Stream w, System.Text.Encoding? encoding)
        {
            try
            {
                if (w == null)
                {
                    throw new ArgumentNullException("w");
                }

                _writer = new System.Xml.XmlTextWriter(w.InternalStream, encoding);
                base._writer = _writer;
                _stream = w;
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create XmlTextWriter for 'Stream' and Encoding.");
            }     
        }

        /// <summary>
        /// Creates an instance of the XmlTextWriter class using the specified file and encoding.
        /// </summary>
        /// <param name="filename">The file to which you want to write. The file is created if it does not exist. The file is truncated and overwritten if it exists.</param>
        /// <param name="encoding">Specifies the encoding to be used. </param>
        public XmlTextWriter(string filename, System.Text.Encoding encoding) : this(new CrestronIO.FileStream(filename, CrestronIO.FileMode.Create, CrestronIO.FileAccess.Write), encoding)
        {           
        }

        /// <summary>
        /// Gets the stream to which the XmlTextWriter is writing.
        /// </summary>
        public CrestronIO.Stream BaseStream
        {
            get
            {
                if (_stream != null)
                {
                    return _stream;
                }
                
                System.IO.Stream? s = _writer.BaseStream;
                if (s == null)
                    return null;

                if (s is CrestronIO.SystemStream)
                {
                    return ((s as CrestronIO.SystemStream)?._stream);
                }
                else
                {
                    return new CrestronIO.MemoryStream(s);
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether to do nice output (with indentation).
        /// </summary>
        public Formatting Formatting
        {
            get => _writer.Formatting;
            set => _writer.Formatting = value;
        }

        /// <summary>
        /// Gets or sets how many IndentChars to write for each level in the hierarchy when Formatting is set to "Formatting.Indented."
        /// </summary>
        public int Indentation
        {
            get => _writer.Indentation;
            set => _writer.Indentation = value;
        }

        /// <summary>
        /// Gets or sets which character to use for indenting when Formatting is set to "Formatting.Indented."
        /// </summary>
        public char IndentChar
        {
            get => _writer.IndentChar;
            set => _writer.IndentChar = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to do namespace support.
        /// </summary>
        public bool Namespaces
        {
            get => _writer.Namespaces;
            set => _writer.Namespaces = value;
        }

        /// <summary>
        /// Gets or sets which character to use to quote attribute values.
        /// </summary>
        public char QuoteChar
        {
            get => _writer.QuoteChar;
            set => _writer.QuoteChar = value;
        }

        /// <summary>
        /// Gets the state of the writer.
        /// </summary>
        public override WriteState WriteState => _writer.WriteState;

        /// <summary>
        /// Gets the current xml:lang scope.
        /// </summary>
        public override string XmlLang => _writer.XmlLang;

        /// <summary>
        /// Gets the current xml:space scope.
        /// </summary>
        public override XmlSpace XmlSpace => _writer.XmlSpace;

        /// <summary>
        /// Closes this stream and the underlying stream.
        /// </summary>
        public override void Close()
        {
            try
            {
                _writer.Close();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Close XmlTextWriter.");
            }
        }

        /// <summary>
        /// Flushes whatever is in the buffer to the underlying stream and also flushes the underlying stream.
        /// </summary>
        public override void Flush()
        {
            try
            {
                _writer.Flush();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Flush XmlTextWriter.");
            }
        }

        /// <summary>
        /// Returns the closest prefix defined in the current namespace scope for the namespace URI.
        /// </summary>
        /// <param name="ns">Namespace URI whose prefix you want to find.</param>
        /// <returns>The matching prefix or null if no matching namespace URI is found in the current scope.</returns>
        public override string? LookupPrefix(string ns)
        {
           
            try
            {
                return _writer.LookupPrefix(ns);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to LookupPrefix in XmlTextWriter.");
            }
        }

        /// <summary>
        /// Encodes the specified binary bytes as base64 and writes out the resulting text.
        /// </summary>
        /// <param name="buffer">Byte array to encode.</param>
        /// <param name="index">The position in the buffer indicating the start of the bytes to write.</param>
        /// <param name="count">The number of bytes to write.</param>
        public override void WriteBase64(byte[] buffer, int index, int count)
        {
            try
            {
                _writer.WriteBase64(buffer, index, count);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteBase64 to XmlTextWriter for '{0}' and '{1}'.", index, count);
            }
        }

        /// <summary>
        /// Encodes the specified binary bytes as BinHex and writes out the resulting text.
        /// </summary>
        /// <param name="buffer">Byte array to encode.</param>
        /// <param name="index">The position in the buffer indicating the start of the bytes to write.</param>
        /// <param name="count">The number of bytes to write.</param>
        public override void WriteBinHex(byte[] buffer, int index, int count)
        {
            try
            {
                _writer.WriteBinHex(buffer, index, count);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteBinHex to XmlTextWriter for '{0}' and '{1}'.", index, count);
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes out a &lt;![CDATA[...]]&gt; block containing the specified text.
        /// </summary>
        /// <param name="text">Text to place inside the CDATA block.</param>
        /// <exception cref="ArgumentException">The text would result in a non-well formed XML document.</exception>
        /// <exception cref="InvalidOperationException">This would result in a call to WriteCData when the WriteState was not Element.</exception>
        /// <exception cref="ArgumentException">The text string contains an invalid surrogate pair.</exception>
        public override void WriteCData(string? text)
        {           
            try
            {
                _writer.WriteCData(text);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteCData to XmlTextWriter for '{0}'.", text);
            }
        }

        /// <summary>
        /// Forces the generation of a character entity for the specified Unicode character value.
        /// </summary>
        /// <param name="ch">The Unicode character for which to generate a character entity.</param>
        public override void WriteCharEntity(char ch)
        {
            try
            {
                _writer.WriteCharEntity(ch);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteCharEntity to XmlTextWriter for '{0}'.", ch);
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes text one buffer at a time.
        /// </summary>
        /// <param name="buffer">Character array containing the text to write.</param>
        /// <param name="index">The position in the buffer indicating the start of the text to write.</param>
        /// <param name="count">The number of characters to write.</param>
        public override void WriteChars(char[] buffer, int index, int count)
        {
            try
            {
                _writer.WriteChars(buffer, index, count);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteChars to XmlTextWriter for '{0}' and '{1}'.", index, count);
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes out a &lt;!--...--&gt; comment containing the specified text.
        /// </summary>
        /// <param name="text">Text to place inside the comment.</param>
        public override void WriteComment(string? text)
        {
            try
            {
                _writer.WriteComment(text);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteComment to XmlTextWriter for '{0}'.", text);
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes the DOCTYPE declaration with the specified name and optional attributes.
        /// </summary>
        /// <param name="name">Name of the DOCTYPE. This must be non-empty.</param>
        /// <param name="pubid">If non-null it also writes PUBLIC "pubid" "sysid" where pubid and sysid are replaced with the value of the given arguments. </param>
        /// <param name="sysid">If sysid and pubid are both null, but subset is not, a SYSTEM identifier must be generated in lieu of the missing sysid. If sysid is null, an empty SYSTEM identifier is generated (SYSTEM ""). </param>
        /// <param name="subset">If non-null it writes [subset] where subset is replaced with the value of the given argument.</param>
        /// <exception cref="ArgumentException">The value for name would result in invalid XML.</exception>
        /// <exception cref="InvalidOperationException">This method was called outside the prolog (after the root element).</exception>
        public override void WriteDocType(string name, string? pubid, string? sysid, string? subset)
        {
            try
            {
                _writer.WriteDocType(name, pubid, sysid, subset);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteDocType to XmlTextWriter for '{0}', '{1}', '{2}' and '{3}'.", name, pubid, sysid, subset);
            }
        }

        /// <summary>
        /// Closes the previous WriteStartAttribute call.
        /// </summary>
        /// <exception cref="InvalidOperationException">The writer is not in an attribute state.</exception>
        public override void WriteEndAttribute()
        {
            try
            {
                _writer.WriteEndAttribute();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteEndAttribute to XmlTextWriter.");
            }
        }

        /// <summary>
        /// When overridden in a derived class, closes one or more open elements.
        /// </summary>
        public override void WriteEndDocument()
        {
            try
            {
                _writer.WriteEndDocument();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteEndDocument to XmlTextWriter.");
            }
        }

        /// <summary>
        /// Closes one element and pops the corresponding namespace scope.
        /// </summary>
        /// <exception cref="ArgumentException">This results in an invalid XML document.</exception>
        /// <exception cref="InvalidOperationException">This would result in an invalid well formed XML document.</exception>
        public override void WriteEndElement()
        {
            try
            {
                _writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteEndElement to XmlTextWriter.");
            }
        }


        /// <summary>
        /// Writes out an entity reference as "&amp;"+name+";".
        /// </summary>
        /// <param name="name">Name of the entity reference.</param>
        /// <exception cref="ArgumentException">The name would result in an invalid well formed XML document, such as writing out an 'xmlns' attribute.</exception>
        /// <exception cref="InvalidOperationException">The writer is in an invalid state.</exception>
        public override void WriteEntityRef(string name)
        {
            try
            {
                _writer.WriteEntityRef(name);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteEntityRef to XmlTextWriter for '{0}'.", name);
            }
        }

        /// <summary>
        /// Closes one element and pops the corresponding namespace scope.
        /// </summary>
        /// <exception cref="ArgumentException">This results in an invalid XML document.</exception>
        /// <exception cref="InvalidOperationException">This would result in an invalid well formed XML document.</exception>
        public override void WriteFullEndElement()
        {
            try
            {
                _writer.WriteFullEndElement();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteFullEndElement to XmlTextWriter.");
            }
        }


        /// <summary>
        /// When overridden in a derived class, writes out the specified name, ensuring it is a valid name according to the XML specification (http://www.w3.org/TR/1999/WD-xml-names-19990112/ ).
        /// </summary>
        /// <param name="name">Local name to write.</param>
        public override void WriteName(string name)
        {
            try
            {
                _writer.WriteName(name);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteName to XmlTextWriter for '{0}'.", name);
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes out the specified name, ensuring it is a valid NmToken according to the XML specification (http://www.w3.org/TR/1999/WD-xml-names-19990112/ ).
        /// </summary>
        /// <param name="name">Name to write.</param>
        public override void WriteNmToken(string name)
        {
            try
            {
                _writer.WriteNmToken(name);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteNmToken to XmlTextWriter for '{0}'.", name);
            }
        }


        /// <summary>
        /// When overridden in a derived class, writes out a processing instruction with a space between the name and text as follows: &lt;?name text?&gt;.
        /// </summary>
        /// <param name="name">Name of the processing instruction.</param>
        /// <param name="text">Text to include in the processing instruction.</param>
        /// <exception cref="ArgumentException">The text would result in a non-well formed XML document.</exception>
        /// <exception cref="InvalidOperationException">This would result in a call to WriteProcessingInstruction when the WriteState was not Element or Start.</exception>
        public override void WriteProcessingInstruction(string name, string text)
        {
            try
            {
                _writer.WriteProcessingInstruction(name, text);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteProcessingInstruction to XmlTextWriter for '{0}'.", name);
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes out the namespace-qualified name, looking up the prefix that is in scope for the given namespace.
        /// </summary>
        /// <param name="localName">The local name to write.</param>
        /// <param name="ns">The namespace URI for the name.</param>
        public override void WriteQualifiedName(string localName, string? ns)
        {
            try
            {
                _writer.WriteQualifiedName(localName, ns);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteQualifiedName to XmlTextWriter for '{0}'.", localName);
            }
        }

        /// <summary>
        /// Indicates that the following output should be treated as raw output.
        /// </summary>
        /// <param name="data">The string to write as raw text.</param>
        public override void WriteRaw(string data)
        {
            try
            {
                _writer.WriteRaw(data);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteRaw to XmlTextWriter.");
            }
        }

        /// <summary>
        /// Indicates that the following output should be treated as raw output.
        /// </summary>
        /// <param name="buffer">Character array to write.</param>
        /// <param name="index">The position within the buffer indicating the start of the text to write.</param>
        /// <param name="count">The number of characters to write.</param>
        public override void WriteRaw(char[] buffer, int index, int count)
        {
            try
            {
                _writer.WriteRaw(buffer, index, count);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteRaw to XmlTextWriter for '{0}' and '{1}'.", index, count);
            }
        }

        /// <summary>
        /// Writes the start of an attribute.
        /// </summary>
        /// <param name="prefix">Namespace prefix of the attribute.</param>
        /// <param name="localName">Local name of the attribute.</param>
        /// <param name="ns">Namespace URI of the attribute.</param>
        /// <exception cref="ArgumentException">This would result in a well-formed XML document and "xmlns" or starts with "xmlns:".</exception>
        public override void WriteStartAttribute(string? prefix, String? localName, string? ns)
        {
            try
            {
                _writer.WriteStartAttribute(prefix, localName, ns);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteStartAttribute to XmlTextWriter for '{0}' and '{1}'.", prefix, localName);
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes the XML declaration with the version "1.0".
        /// </summary>
        public override void WriteStartDocument()
        {
            try
            {
                _writer.WriteStartDocument();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteStartDocument to XmlTextWriter.");
            }
        }

        /// <summary>
        /// Writes the XML declaration with the version "1.0" and the standalone attribute.
        /// </summary>
        /// <param name="standalone">true to write "standalone=yes"; false to write "standalone=no".</param>
        /// <exception cref="InvalidOperationException">The XML declaration was not the first thing written to the document.</exception>
        public override void WriteStartDocument(bool standalone)
        {
            try
            {
                _writer.WriteStartDocument(standalone);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteStartDocument to XmlTextWriter.");
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes the specified start tag and associates it with the given namespace and prefix.
        /// </summary>
        /// <param name="prefix">Prefix of the element.</param>
        /// <param name="localName">Local name of the element.</param>
        /// <param name="ns">Namespace URI to associate the element with. </param>
        public override void WriteStartElement(string? prefix, string localName, string? ns)
        {
            try
            {
                _writer.WriteStartElement(prefix, localName, ns);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteStartElement to XmlTextWriter for '{0}' and '{1}'.", prefix, localName);
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes the given text content.
        /// </summary>
        /// <param name="text">Text to write.</param>
        /// <exception cref="ArgumentException">The text string contains an invalid surrogate pair.</exception>
        public override void WriteString(string text)
        {
            try
            {
                _writer.WriteString(text);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteString to XmlTextWriter.");
            }
        }

        /// <summary>
        /// Writes out the specified surrogate pair as a character entity.
        /// </summary>
        /// <param name="lowChar">Low surrogate.</param>
        /// <param name="highChar">High surrogate.</param>
        public override void WriteSurrogateCharEntity(char lowChar, char highChar)
        {
            try
            {
                _writer.WriteSurrogateCharEntity(lowChar, highChar);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteSurrogateCharEntity to XmlTextWriter.");
            }
        }

        /// <summary>
        /// When overridden in a derived class, writes out the given white space.
        /// </summary>
        /// <param name="ws">String of white space characters.</param>
        /// <exception cref="ArgumentException">The string contains non-white space characters.</exception>
        public override void WriteWhitespace(string? ws)
        {
            try
            {
                _writer.WriteWhitespace(ws);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteWhitespace to XmlTextWriter.");
            }
        }
    }
}
