/*
 * Wraps a System.Xml.XmlReader kept in _reader and exposes its pull-style reading API through the
 * CrestronXml and CrestronIO types. Each constructor builds that inner reader from one source: a
 * Crestron stream or text reader, an XML string, a file path or URI, a byte array, or another
 * wrapper. Wrapped settings and parser-context objects are unwrapped to their inner fields, and a
 * null wrapper is passed on as null. Properties forward straight to _reader. Most methods call the
 * same-named inner method inside try/catch and rethrow whatever LogAndProcessException returns for
 * the failure, with a message naming the operation. The static Create overloads only choose a
 * constructor.
 */
using System;
using System.Linq;
using System.Xml;
using Crestron.SimplSharp;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Holds exactly one inner reader, and every instance member reads through it. Callers move
    /// with Read or the ReadTo/MoveTo methods and then query properties for the current node.
    /// </summary>
    public class XmlReader : IDisposable
    {
        /// <summary>
        /// The inner reader that every member forwards to. It stays null after the parameterless
        /// constructor, and it is internal, so code in the same assembly can assign it or read it.
        /// </summary>
        internal System.Xml.XmlReader _reader;

		/// <summary>
		/// Wraps an already-built inner reader as it is, with no null check and no try/catch.
		/// ReadSubtree uses it to return its result.
		/// </summary>
		internal XmlReader(System.Xml.XmlReader reader)
		{
            _reader = reader;
		}
        /// <summary>
        /// The null check sits inside the try, so an ArgumentNullException is routed through
        /// LogAndProcessException like any failure in Create. The caller receives whatever
        /// exception that call returns.
        /// </summary>
        public XmlReader(Crestron.SimplSharp.CrestronIO.Stream fs)
        {
            try
            {
                if (fs == null)
                {
                    throw new ArgumentNullException("fs");
                }
                // Reads from the Crestron stream's underlying .NET stream with default settings.
                _reader = System.Xml.XmlReader.Create(fs.InternalStream);
            }
            catch (Exception e)
            {
                // The message embeds fs itself, so the log shows that object's ToString text.
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", fs);
            }
        }

        /// <summary>
        /// Same pattern as the stream constructor, reading from the Crestron text reader's
        /// underlying .NET reader.
        /// </summary>
        public XmlReader(Crestron.SimplSharp.CrestronIO.TextReader tr)
        {
            try
            {
                if (tr == null)
                {
                    throw new ArgumentNullException("tr");
                }
                _reader = System.Xml.XmlReader.Create(tr.InternalReader);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", tr);
            }
        }

        /// <summary>
        /// A null settings wrapper becomes a null XmlReaderSettings, which
        /// System.Xml.XmlReader.Create treats as default settings.
        /// </summary>
        public XmlReader(Crestron.SimplSharp.CrestronIO.Stream fs, XmlReaderSettings settings)
        {
            try
            {
                if (fs == null)
                {
                    throw new ArgumentNullException("fs");
                }
                _reader = System.Xml.XmlReader.Create(fs.InternalStream, settings == null ? null : settings._settings);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}' and settings.", fs);
            }
        }

        /// <summary>
        /// Text-reader counterpart of the stream-with-settings constructor, with the same null
        /// handling.
        /// </summary>
        public XmlReader(Crestron.SimplSharp.CrestronIO.TextReader tr, XmlReaderSettings settings)
        {
            try
            {
                if (tr == null)
                {
                    throw new ArgumentNullException("tr");
                }
                _reader = System.Xml.XmlReader.Create(tr.InternalReader, settings == null ? null : settings._settings);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}' and settings.", tr);
            }
        }

        /// <summary>
        /// Parses str as XML text, not as a path. There is no explicit null check, so a null str
        /// fails inside StringReader and is reported through the catch block.
        /// </summary>
        public XmlReader(string str)
        {
            try
            {
                _reader = System.Xml.XmlReader.Create(new System.IO.StringReader(str));
            }
            catch (Exception e)
            {
                // Logs at most the first 200 characters of the input. A 500-character string logs
                // characters 0 to 199, a string of 200 or fewer characters logs in full, and null
                // passes through as null.
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", (str != null && str.Length > 200) ? str.Substring(0, 200) : str);
            }
        }

        /// <summary>
        /// Same as the string constructor but applies the unwrapped settings. The same
        /// 200-character cap applies to the log text.
        /// </summary>
        public XmlReader(string str, XmlReaderSettings settings)
        {
            try
            {
                _reader = System.Xml.XmlReader.Create(new System.IO.StringReader(str), settings == null ? null : settings._settings);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}' and settings.", (str != null && str.Length > 200) ? str.Substring(0, 200) : str);
            }
        }

        /// <summary>
        /// The flag picks the meaning of the string: true treats it as a file path or URI, and
        /// false treats it as XML text. The catch logs the string in full, with no 200-character
        /// cap, even when it holds XML data.
        /// </summary>
        public XmlReader(string uriOrString, bool bStringIsURIOrXMLData)
        {
            try
            {
                if (bStringIsURIOrXMLData)
                {
                    // uriOrString is passed by ref, so the value opened on the next line, and the
                    // value logged on failure, is whatever this call leaves in it.
                    Crestron.SimplSharp.CrestronIO.FileStream.CreateDirAndCheckFile(ref uriOrString, System.IO.FileMode.Open);
                    _reader = System.Xml.XmlReader.Create(uriOrString);
                }
                else
                {
                    // This branch matches the single-string constructor.
                    _reader = System.Xml.XmlReader.Create(new System.IO.StringReader(uriOrString));
                }
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", uriOrString);
            }
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream, and Create detects the encoding from the bytes.
        /// </summary>
        public XmlReader(byte[] data)
        {
            try
            {
                _reader = System.Xml.XmlReader.Create(new System.IO.MemoryStream(data));
            }
            catch (Exception e)
            {
                // Calling ToString on an array yields its type name, so the log identifies the
                // kind of input but not its contents.
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", data.ToString());
            }
        }

        public XmlReader(byte[] data, XmlReaderSettings settings)
        {
            try
            {
                _reader = System.Xml.XmlReader.Create(new System.IO.MemoryStream(data), settings == null ? null : settings._settings);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}' and settings.", data.ToString());
            }
        }

		/// <summary>
		/// Layers a new reader over rd's inner reader rather than copying it. Reading through the
		/// new instance therefore advances the reader that rd wraps too.
		/// </summary>
		public XmlReader(XmlReader rd, XmlReaderSettings settings)
		{
		    try
			{
				_reader = System.Xml.XmlReader.Create(rd._reader, settings == null ? null : settings._settings);
			}
			catch (Exception e)
			{
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}' and settings.", rd.ToString());
			}
		}

		/// <summary>
		/// Leaves _reader null, and every member dereferences it.
		/// </summary>
		public XmlReader()
		{
		}
        /// <summary>
        /// Uses the stream plus optional settings and an optional parser context. A null context
        /// wrapper is passed as null, just as null settings are.
        /// </summary>
        public XmlReader(Crestron.SimplSharp.CrestronIO.Stream fs, XmlReaderSettings settings, XmlParserContext parser)
        {
            try
            {
                if (fs == null)
                {
                    throw new ArgumentNullException("fs");
                }
                _reader = System.Xml.XmlReader.Create(fs.InternalStream, settings == null ? null : settings._settings, parser == null ? null : parser._parsercontext);
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", fs);
            }
        }

        /// <summary>
        /// Text-reader counterpart of the stream, settings and context constructor.
        /// </summary>
        public XmlReader(Crestron.SimplSharp.CrestronIO.TextReader tr, XmlReaderSettings settings, XmlParserContext parser)
        {
            try
            {
                if (tr == null)
                {
                    throw new ArgumentNullException("tr");
                }
                _reader = System.Xml.XmlReader.Create(tr.InternalReader, settings == null ? null : settings._settings, parser == null ? null : parser._parsercontext);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", tr);
            }
        }

        /// <summary>
        /// Treats uri as a path or URI and runs it through CreateDirAndCheckFile by ref before
        /// opening, just as the flag constructor does when the flag is true.
        /// </summary>
        public XmlReader(string uri, XmlReaderSettings settings, XmlParserContext parser)
        {
            try
            {
                Crestron.SimplSharp.CrestronIO.FileStream.CreateDirAndCheckFile(ref uri, System.IO.FileMode.Open);
                _reader = System.Xml.XmlReader.Create(uri, settings == null ? null : settings._settings, parser == null ? null : parser._parsercontext);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", uri);
            }
        }

        /// <summary>
        /// The third argument becomes the base URI that Create uses to resolve relative references
        /// in the document. It is not opened as a source.
        /// </summary>
        public XmlReader(Crestron.SimplSharp.CrestronIO.Stream fs, XmlReaderSettings settings, string uri)
        {
            try
            {
                if (fs == null)
                {
                    throw new ArgumentNullException("fs");
                }
                _reader = System.Xml.XmlReader.Create(fs.InternalStream, settings == null ? null : settings._settings, uri);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", fs);
            }
        }

        /// <summary>
        /// Text-reader counterpart of the stream-with-base-URI constructor.
        /// </summary>
        public XmlReader(Crestron.SimplSharp.CrestronIO.TextReader tr, XmlReaderSettings settings, string uri)
        {
            try
            {
                if (tr == null)
                {
                    throw new ArgumentNullException("tr");
                }
                _reader = System.Xml.XmlReader.Create(tr.InternalReader, settings == null ? null : settings._settings, uri);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create xmlReader for '{0}'", tr);
            }
        }

		/// <summary>
		/// Property getters have no try/catch, so exceptions from the inner reader reach the caller
		/// directly and are not logged.
		/// </summary>
		public virtual int AttributeCount
		{
			get{
				return _reader.AttributeCount;
			}
		}

		public virtual string BaseURI
		{
			get{
				return _reader.BaseURI;
			}
		}

		public virtual bool CanReadBinaryContent
		{
			get{
				return _reader.CanReadBinaryContent;
			}
		}

		public virtual bool CanReadValueChunk
		{
			get{
                return _reader.CanReadValueChunk;
			}
		}

		public virtual bool CanResolveEntity
		{
			get{
                return _reader.CanResolveEntity;
			}
		}

		public virtual int Depth
		{
			get{
                return _reader.Depth;
			}
		}

		public virtual bool EOF
		{
			get{
                return _reader.EOF;
			}
		}

		public virtual bool HasAttributes
		{
			get{
                return _reader.HasAttributes;
			}
		}

		public virtual bool HasValue
		{
			get{
                return _reader.HasValue;
			}
		}

		public virtual bool IsDefault
		{
			get{
                return _reader.IsDefault;
			}
		}

		public virtual bool IsEmptyElement
		{
			get{
                return _reader.IsEmptyElement;
			}
		}

		public virtual string LocalName
		{
			get{
                return _reader.LocalName;
			}
		}

		public virtual string Name
		{
			get{
                return _reader.Name;
			}
		}

		public virtual string NamespaceURI
		{
			get{
                return _reader.NamespaceURI;
			}
		}

		/// <summary>
		/// Builds a new wrapper on every get. Two reads return distinct wrapper objects over the
		/// same inner name table.
		/// </summary>
		public virtual XmlNameTable NameTable
		{
			get{
                return new XmlNameTableImpl(_reader.NameTable);
			}
		}

		/// <summary>
		/// Converts by underlying numeric value, so this relies on the CrestronXml XmlNodeType enum
		/// numbering its members the same way as the System.Xml enum.
		/// </summary>
		public virtual XmlNodeType NodeType
		{
			get{
                return (XmlNodeType)_reader.NodeType;

			}
		}

		public virtual string Prefix
		{
			get{
                return _reader.Prefix;
			}
		}

		public virtual char QuoteChar
		{
			get{
                return _reader.QuoteChar;
			}
		}

		public virtual ReadState ReadState
		{
			get{
                return _reader.ReadState;
			}
		}

		/// <summary>
		/// Internal and unwrapped: it hands out the System.Xml schema info type directly.
		/// </summary>
		internal virtual System.Xml.Schema.IXmlSchemaInfo SchemaInfo
		{
			get{

                return _reader.SchemaInfo;
			}
		}

		/// <summary>
		/// Returns null when the inner reader carries no settings. Otherwise it builds a new
		/// wrapper on each get, so changes made to one returned wrapper are not seen through
		/// another.
		/// </summary>
		public virtual XmlReaderSettings Settings
		{
			get{
				if(_reader.Settings != null)
                    return new XmlReaderSettings(_reader.Settings);

                return null;

            }
		}

		public virtual string Value
		{
			get{
                return _reader.Value;
			}
		}

		public virtual Type ValueType
		{
			get{
                return _reader.ValueType;
			}
		}

		public virtual string XmlLang
		{
			get{
                return _reader.XmlLang;
			}
		}

		public virtual XmlSpace XmlSpace
		{
			get{
                return _reader.XmlSpace;
			}
		}

		/// <summary>
		/// Forwards directly with no logging wrapper. An exception from Close reaches the caller
		/// unlogged.
		/// </summary>
		public virtual void Close()
		{
			_reader.Close();
		}

        /// <summary>
        /// Each Create overload below only forwards to the constructor with the same parameter
        /// list, except the string overloads, which choose a constructor as noted.
        /// </summary>
        public static XmlReader Create (Crestron.SimplSharp.CrestronIO.Stream fs)
		{
            return new XmlReader(fs);
		}

        public static XmlReader Create (Crestron.SimplSharp.CrestronIO.Stream fs, XmlReaderSettings set)
		{
            return new XmlReader(fs, set);
		}


        public static XmlReader Create (Crestron.SimplSharp.CrestronIO.TextReader tr)
		{
            return new XmlReader(tr);
		}

        public static XmlReader Create (Crestron.SimplSharp.CrestronIO.TextReader tr, XmlReaderSettings set)
		{
            return new XmlReader(tr, set);
		}

        /// <summary>
        /// The third argument is null, which resolves to the (string uri, settings, parser context)
        /// constructor. str is therefore opened as a path or URI, unlike new XmlReader(str,
        /// settings), which parses str as XML text.
        /// </summary>
        public static XmlReader Create(string str, XmlReaderSettings settings)
        {
            return new XmlReader(str, settings, null);
        }

        /// <summary>
        /// Forwards to the layering constructor, so the result shares rd's underlying reader and
        /// its position.
        /// </summary>
        public static XmlReader Create(XmlReader rd, XmlReaderSettings set)
		{

            return new XmlReader(rd, set);
		}

		/// <summary>
		/// Passes true, so the string is treated as a path or URI, not as XML text.
		/// </summary>
		public static XmlReader Create (string uri)
		{
            return new XmlReader(uri, true);
		}

        /// <summary>
        /// baseUri is only used to resolve relative references; the document itself comes from fs.
        /// </summary>
        public static XmlReader Create(Crestron.SimplSharp.CrestronIO.Stream fs, XmlReaderSettings set, string baseUri)
		{

            return new XmlReader(fs, set, baseUri);
		}

        /// <summary>
        /// Stream, settings and parser context; a null context is allowed.
        /// </summary>
        public static XmlReader Create(Crestron.SimplSharp.CrestronIO.Stream fs, XmlReaderSettings set, XmlParserContext context)
		{

            return new XmlReader(fs, set, context);
		}


        public static XmlReader Create(Crestron.SimplSharp.CrestronIO.TextReader tr, XmlReaderSettings set, XmlParserContext context)
		{

            return new XmlReader(tr, set, context);
		}


        /// <summary>
        /// Opens uri as a path after the CreateDirAndCheckFile step.
        /// </summary>
        public static XmlReader Create(string uri, XmlReaderSettings set, XmlParserContext context)
		{

            return new XmlReader(uri, set, context);
		}


        public static XmlReader Create(Crestron.SimplSharp.CrestronIO.TextReader tr, XmlReaderSettings set, string uri)
		{

            return new XmlReader(tr, set, uri);
		}


		/// <summary>
		/// Skips non-content nodes such as whitespace, comments and processing instructions, and
		/// returns the resulting node type, converted by numeric value like NodeType.
		/// </summary>
		public virtual XmlNodeType MoveToContent()
		{
			try
			{
                return (XmlNodeType)_reader.MoveToContent();
			}
			catch (Exception e)
			{
                throw e.LogAndProcessException("Unable to MoveToContent");
			}
		}

		/// <summary>
		/// Returns to the element that owns the current attribute. It returns false when the reader
		/// is not on an attribute.
		/// </summary>
		public virtual bool MoveToElement()
		{
			try
			{
                return _reader.MoveToElement();
			}
			catch (Exception e)
			{
                throw e.LogAndProcessException("Unable to MoveToElement");
			}

		}

		/// <summary>
		/// Returns false after the last attribute, and the reader then stays on that attribute.
		/// </summary>
		public virtual bool MoveToNextAttribute()
		{
			try
			{
                return _reader.MoveToNextAttribute();
			}
			catch (Exception e)
			{
				throw e.LogAndProcessException("Unable to MoveToNextAttribute");
			}
		}

		/// <summary>
		/// System.Xml first calls MoveToContent here, so this call can advance the reader before it
		/// tests the name.
		/// </summary>
		public virtual bool IsStartElement(string name)
		{
            try
            {
                return _reader.IsStartElement(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to IsStartElement");
            }
        }

		/// <summary>
		/// Returns the number of bytes written into buffer starting at index. A return of 0 means
		/// the content is exhausted, so callers loop until then.
		/// </summary>
		public virtual int ReadContentAsBase64(byte[] buffer, int index, int count)
		{
            try
            {
                return _reader.ReadContentAsBase64(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsBase64");
            }
        }


		/// <summary>
		/// Same chunked contract as the Base64 reader, decoding BinHex text instead.
		/// </summary>
		public virtual int ReadContentAsBinHex(byte[] buffer, int index, int count)
		{
            try
            {
                return _reader.ReadContentAsBinHex(buffer, index, count);
			}
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsBinHex");
            }
        }


		/// <summary>
		/// The typed ReadContentAs methods read text content at the current position and convert
		/// it. Text that does not convert fails and is reported through LogAndProcessException.
		/// </summary>
		public virtual bool ReadContentAsBoolean()
		{
            try
            {
                return _reader.ReadContentAsBoolean();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsBoolean");
            }
        }


		public virtual DateTime ReadContentAsDateTime()
		{
            try
            {
                return _reader.ReadContentAsDateTime();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsDateTime");
            }
        }


		public virtual decimal ReadContentAsDecimal()
		{
            try
            {
                return _reader.ReadContentAsDecimal();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsDecimal");
            }
        }

		public virtual double ReadContentAsDouble()
		{
            try
            {
                return _reader.ReadContentAsDouble();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsDouble");
            }
        }


		public virtual float ReadContentAsFloat()
		{
            try
            {
                return _reader.ReadContentAsFloat();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsFloat");
            }
        }


		public virtual int ReadContentAsInt()
		{
            try
            {
                return _reader.ReadContentAsInt();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsInt");
            }
        }


		public virtual long ReadContentAsLong()
		{
            try
            {
                return _reader.ReadContentAsLong();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsLong");
            }
        }


		/// <summary>
		/// Returns the content as the most fitting CLR object, which is a string when no schema
		/// type is known.
		/// </summary>
		public virtual object ReadContentAsObject()
		{
            try
            {
                return _reader.ReadContentAsObject();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsObject");
            }
        }


		public virtual string ReadContentAsString()
		{
            try
            {
                return _reader.ReadContentAsString();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAsString");
            }
        }


		/// <summary>
		/// The resolver is cast explicitly to the System.Xml interface. An object that does not
		/// implement it causes an InvalidCastException, which is logged like any other failure.
		/// </summary>
		public virtual object ReadContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver)
		{
            try
            {
                return _reader.ReadContentAs(returnType, (System.Xml.IXmlNamespaceResolver)namespaceResolver);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadContentAs");
            }
        }

		/// <summary>
		/// The ReadElementContentAs family needs the reader on a start element. It consumes the
		/// whole element and leaves the reader on the node after the end tag.
		/// </summary>
		public virtual object ReadElementContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver)
		{
            try
            {
                return _reader.ReadElementContentAs(returnType, (System.Xml.IXmlNamespaceResolver)namespaceResolver);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAs");
            }
        }

		/// <summary>
		/// The name overloads also require the current element to match localName and namespaceURI,
		/// and a mismatch is reported through the catch block.
		/// </summary>
		public virtual object ReadElementContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver, string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAs(returnType, (System.Xml.IXmlNamespaceResolver)namespaceResolver, localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAs");
            }
        }


		/// <summary>
		/// Chunked like ReadContentAsBase64, but it starts from the element and finishes past its
		/// end tag once the return value reaches 0.
		/// </summary>
		public virtual int ReadElementContentAsBase64(byte[] buffer, int index, int count)
		{
            try
            {
                return _reader.ReadElementContentAsBase64(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsBase64");
            }
        }


		public virtual int ReadElementContentAsBinHex(byte[] buffer, int index, int count)
		{
            try
            {
                return _reader.ReadElementContentAsBinHex(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsBinHex");
            }
        }


		public virtual bool ReadElementContentAsBoolean()
		{
            try
            {
                return _reader.ReadElementContentAsBoolean();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsBoolean");
            }
        }


		public virtual bool ReadElementContentAsBoolean(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsBoolean(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsBoolean");
            }
        }


		public virtual DateTime ReadElementContentAsDateTime()
		{
            try
            {
                return _reader.ReadElementContentAsDateTime();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsDateTime");
            }
        }


		public virtual DateTime ReadElementContentAsDateTime(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsDateTime(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsDateTime");
            }
        }


		public virtual decimal ReadElementContentAsDecimal()
		{
            try
            {
                return _reader.ReadElementContentAsDecimal();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsDecimal");
            }
        }


		public virtual decimal ReadElementContentAsDecimal(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsDecimal(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsDouble");
            }
        }


		public virtual double ReadElementContentAsDouble()
		{
            try
            {
                return _reader.ReadElementContentAsDouble();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsDouble");
            }
        }


		public virtual double ReadElementContentAsDouble(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsDouble(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsDouble");
            }
        }


		public virtual float ReadElementContentAsFloat()
		{
            try
            {
                return _reader.ReadElementContentAsFloat();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsFloat");
            }
        }


		public virtual float ReadElementContentAsFloat(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsFloat(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsFloat");
            }
        }


		public virtual int ReadElementContentAsInt()
		{
            try
            {
                return _reader.ReadElementContentAsInt();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsInt");
            }
        }


		public virtual int ReadElementContentAsInt(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsInt(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsInt");
            }
        }


		public virtual long ReadElementContentAsLong()
		{
            try
            {
                return _reader.ReadElementContentAsLong();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsLong");
            }
        }


		public virtual long ReadElementContentAsLong(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsLong(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsLong");
            }
        }


		public virtual object ReadElementContentAsObject()
		{
            try
            {
                return _reader.ReadElementContentAsObject();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsObject");
            }
        }


		public virtual object ReadElementContentAsObject(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsObject(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsObject");
            }
        }


		public virtual string ReadElementContentAsString()
		{
            try
            {
                return _reader.ReadElementContentAsString();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsString");
            }
        }


		public virtual string ReadElementContentAsString(string localName, string namespaceURI)
		{
            try
            {
                return _reader.ReadElementContentAsString(localName, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementContentAsString");
            }
        }


		/// <summary>
		/// Reads a text-only element and returns its text. An element with child elements fails.
		/// </summary>
		public virtual string ReadElementString()
		{
            try
            {
                return _reader.ReadElementString();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementString");
            }
        }


		/// <summary>
		/// Like the parameterless form but also checks the element name, which is included in the
		/// logged message.
		/// </summary>
		public virtual string ReadElementString(string name)
		{
            try
            {
                return _reader.ReadElementString(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadElementString for '{0}'", name);
            }
        }


		/// <summary>
		/// Expects the reader to be on an end tag and moves past it.
		/// </summary>
		public virtual void ReadEndElement()
		{
            try
            {
                _reader.ReadEndElement();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadEndElement");
            }
        }


		/// <summary>
		/// Returns the markup between the current element's tags and moves the reader past the
		/// element.
		/// </summary>
		public virtual string ReadInnerXml()
		{
            try
            {
                return _reader.ReadInnerXml();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadInnerXml");
            }
        }


		/// <summary>
		/// Includes the current node's own tags, unlike ReadInnerXml.
		/// </summary>
		public virtual string ReadOuterXml()
		{
            try
            {
                return _reader.ReadOuterXml();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadOuterXml");
            }
        }


		/// <summary>
		/// Checks the element name, then moves past the start tag into the element's content.
		/// </summary>
		public virtual void ReadStartElement(string name)
		{
            try
            {
                _reader.ReadStartElement(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadStartElement for '{0}'", name);
            }
        }


		public virtual void ReadStartElement(string localname, string ns)
		{
            try
            {
                _reader.ReadStartElement(localname, ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadStartElement for '{0}' and namespace '{1}'", localname, ns);
            }
        }


		/// <summary>
		/// Moves past the current start tag without checking its name.
		/// </summary>
		public virtual void ReadStartElement ()
		{
            try
            {
                _reader.ReadStartElement();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadStartElement");
            }
        }


		/// <summary>
		/// The returned wrapper shares position with this reader. Per System.Xml rules, this reader
		/// should not be used again until the subtree reader is closed, after which this reader
		/// sits on the subtree's end tag.
		/// </summary>
		public virtual XmlReader ReadSubtree()
		{
			try
			{
                return new XmlReader(_reader.ReadSubtree());
			}
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadSubtree");
            }
        }


		/// <summary>
		/// Searches only inside the current element. It returns false when no match is found before
		/// that element ends.
		/// </summary>
		public virtual bool ReadToDescendant(string name)
		{
            try
            {
                return _reader.ReadToDescendant(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadToDescendant");
            }
        }


		public virtual bool ReadToDescendant(string name, string namespaceURI)
		{
            try
            {
                return _reader.ReadToDescendant(name, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadToDescendant");
            }
        }


		/// <summary>
		/// Searches forward through the rest of the document, not just the current subtree.
		/// </summary>
		public virtual bool ReadToFollowing (string name)
		{
            try
            {
                return _reader.ReadToFollowing(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadToFollowing for '{0}'", name);
            }
        }


		public virtual bool ReadToFollowing(string name, string namespaceURI)
		{
            try
            {
                return _reader.ReadToFollowing(name, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadToFollowing for '{0}', {1}", name, namespaceURI);
            }
        }


		/// <summary>
		/// Skips child content, and returns false when the parent element ends before a matching
		/// sibling appears.
		/// </summary>
		public virtual bool ReadToNextSibling (string name)
		{
            try
            {
                return _reader.ReadToNextSibling(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadToNextSibling for '{0}'", name);
            }
        }


		public virtual bool ReadToNextSibling(string name, string namespaceURI)
		{
            try
            {
                return _reader.ReadToNextSibling(name, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadToNextSibling for '{0}', '{1}'", name, namespaceURI);
            }
        }


		/// <summary>
		/// The basic advance step that the other navigation calls build on. It returns false at the
		/// end of input, after which EOF is true.
		/// </summary>
		public virtual bool Read()
		{
            try
            {
                return _reader.Read();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to Read");
            }
        }

		/// <summary>
		/// An index outside 0 to AttributeCount - 1 is reported through the catch block, and the
		/// index is included in the logged message.
		/// </summary>
		public virtual string GetAttribute(int i)
		{
            try
            {
                return _reader.GetAttribute(i);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to GetAttribute for '{0}'", i);
            }
        }

		/// <summary>
		/// Returns null when the current element has no attribute with that name. The indexers rely
		/// on this behaviour.
		/// </summary>
		public virtual string GetAttribute(string name)
		{
            try
            {
                return _reader.GetAttribute(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to GetAttribute for '{0}'", name);
            }
        }

		public virtual string GetAttribute(string name, string namespaceURI)
		{
            try
            {
                return _reader.GetAttribute(name, namespaceURI);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to GetAttribute for '{0}' and '{1}'", name, namespaceURI);
            }
        }

		/// <summary>
		/// With disposing true, it releases the inner reader: it looks up a non-public instance
		/// method named Dispose on the inner reader's runtime type and invokes it with the flag,
		/// falling back to Close when no such method is found. With false, it leaves the inner
		/// reader untouched.
		/// </summary>
		public virtual void Dispose(bool disposing)
		{
			if (disposing)
			{

			    try
			    {
                    // GetMethod searches by name only. Several matching overloads cause an
                    // AmbiguousMatchException, and a method whose parameters differ from a single
                    // bool fails at Invoke. Both cases land in the catch block.
                    var instanceDisposeMi = _reader.GetType().GetMethod("Dispose", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (instanceDisposeMi != null)
                    {
                        instanceDisposeMi.Invoke(_reader, new Object[] { disposing });
                    }
			        else
			        {
                        _reader.Close();
			        }
			    }
                catch (Exception e)
                {
                    // A failure here skips the SuppressFinalize call below.
                    throw e.LogAndProcessException("Unable to Dispose");
                } 
            }

			// Reached for both values of disposing, but only when the block above did not throw.
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Explicit interface implementation: a using block or an IDisposable-typed reference
        /// reaches it, and it always disposes the inner reader.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

		/// <summary>
		/// Unlike the name overloads, this one returns nothing. An out-of-range index is reported
		/// through the catch block.
		/// </summary>
		public virtual void MoveToAttribute(int i)
		{
            try
            {
                _reader.MoveToAttribute(i);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to MoveToAttribute for '{0}'", i);
            }
		}

		/// <summary>
		/// Returns false and leaves the position unchanged when the attribute is absent.
		/// </summary>
		public virtual bool MoveToAttribute(string name)
		{
            try
            {
                return _reader.MoveToAttribute(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to MoveToAttribute for '{0}'", name);
            }
		}

		public virtual bool MoveToAttribute(string name, string ns)
		{
            try
            {
                return _reader.MoveToAttribute(name, ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to MoveToAttribute for '{0}' and '{1}'", name, ns);
            }
		}

		/// <summary>
		/// Returns false when the element has no attributes.
		/// </summary>
		public virtual bool MoveToFirstAttribute()
		{
            try
            {
                return _reader.MoveToFirstAttribute();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to MoveToFirstAttribute");
            }
		}

		/// <summary>
		/// Call this after moving to an attribute. It steps through that attribute's text and
		/// entity-reference parts and returns false when none remain.
		/// </summary>
		public virtual bool ReadAttributeValue()
		{
            try
            {
                return _reader.ReadAttributeValue();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadAttributeValue");
            }
		}

		/// <summary>
		/// Returns the concatenated text content at the current position.
		/// </summary>
		public virtual string ReadString()
		{
            try
            {
                return _reader.ReadString();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadString");
            }
		}

		/// <summary>
		/// Only meaningful when the reader is on an entity reference and CanResolveEntity is true.
		/// </summary>
		public virtual void ResolveEntity()
		{
            try
            {
                _reader.ResolveEntity();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ResolveEntity");
            }
		}

		/// <summary>
		/// Moves past the current node together with all of its children.
		/// </summary>
		public virtual void Skip()
		{
            try
            {
                _reader.Skip();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to Skip");
            }
		}

		/// <summary>
		/// Resolves a prefix against the namespaces in scope at the current position. It returns
		/// null when the prefix is unbound.
		/// </summary>
		public virtual string LookupNamespace(string prefix)
		{
            try
            {
                return _reader.LookupNamespace(prefix);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to LookupNamespace for '{0}'", prefix);
            }
		}

		/// <summary>
		/// Returns the number of characters copied into buffer from index. The logged message
		/// records index and count but not the buffer.
		/// </summary>
		public virtual int ReadValueChunk(char[] buffer, int index, int count)
		{
			try
			{
				return _reader.ReadValueChunk(buffer, index, count);
			}
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to ReadValueChunk for '{0}' and '{1}'", index, count);
            }
		}

		/// <summary>
		/// Calls MoveToContent first, just as the named overloads do.
		/// </summary>
		public virtual bool IsStartElement()
		{
			try
			{
				return _reader.IsStartElement();
			}
			catch (Exception e)
			{
                throw e.LogAndProcessException("Unable to IsStartElement");
            }
		}

		public virtual bool IsStartElement(string localname, string ns)
        {
			try
			{
				return _reader.IsStartElement(localname, ns);
			}
			catch (Exception e)
			{
                throw e.LogAndProcessException("Unable to IsStartElement for '{0}' and '{1}'", localname, ns);
            }
		}


		/// <summary>
		/// The null check sits outside any try, so this static method throws ArgumentNullException
		/// directly without going through LogAndProcessException.
		/// </summary>
		public static bool IsName(string str)
		{
            if (str == null)
            {
                throw new ArgumentNullException("str", "The str value is null");
            }
            return System.Xml.XmlReader.IsName(str);
		}


		/// <summary>
		/// Same null handling as IsName. It tests the looser name-token rule, which also accepts
		/// tokens that start with a digit.
		/// </summary>
		public static bool IsNameToken(string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str", "The str value is null");
            }
            return System.Xml.XmlReader.IsNameToken(str);
		}

        /// <summary>
        /// The indexers route through GetAttribute, so they get its logging. A missing name yields
        /// null.
        /// </summary>
        public virtual string this[int i] => GetAttribute(i);

        public virtual string this[string name] => GetAttribute(name);

        public virtual string this[string name, string namespaceURI] => GetAttribute(name, namespaceURI);
    }
}
