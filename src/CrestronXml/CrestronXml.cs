/* The code in this file provides CrestronXml object and helper methods. */

using Crestron.SimplSharp.CrestronIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Static facade whose members forward one to one to System.Xml.XmlConvert, so callers in this
    /// namespace can use XmlConvert without qualifying it. Parsing, formatting and name escaping
    /// follow the XML Schema rules of that class, not the current culture.
    /// </summary>
    public static class XmlConvert
    {
        /// <summary>
        /// Name encoding and decoding are inverse escapes: characters not allowed in an XML name
        /// become _xHHHH_ sequences, and DecodeName turns such sequences back. A value passed
        /// through EncodeName and then DecodeName comes back unchanged.
        /// </summary>
        public static string DecodeName(string name) { return System.Xml.XmlConvert.DecodeName(name); }
        public static string EncodeLocalName(string name) { return System.Xml.XmlConvert.EncodeLocalName(name); }
        public static string EncodeName(string name) { return System.Xml.XmlConvert.EncodeName(name); }
        public static string EncodeNmToken(string name) { return System.Xml.XmlConvert.EncodeNmToken(name); }
        /// <summary>
        /// The parsing methods let any FormatException or OverflowException from the underlying
        /// class pass through unwrapped. For example, ToBoolean accepts "true", "false", "1" and
        /// "0" and throws FormatException for "yes".
        /// </summary>
        public static bool ToBoolean(string s) { return System.Xml.XmlConvert.ToBoolean(s); }
        public static byte ToByte(string s) { return System.Xml.XmlConvert.ToByte(s); }
        public static char ToChar(string s) { return System.Xml.XmlConvert.ToChar(s); }
        /// <summary>
        /// The string and string-array overloads require the text to match one of the given
        /// patterns exactly. The mode overload instead decides how the parsed value is treated as
        /// local time, UTC or unspecified.
        /// </summary>
        public static DateTime ToDateTime(string s, string format) { return System.Xml.XmlConvert.ToDateTime(s, format); }
        public static DateTime ToDateTime(string s, string[] formats) { return System.Xml.XmlConvert.ToDateTime(s, formats); }
        public static DateTime ToDateTime(string s, XmlDateTimeSerializationMode dateTimeOption) { return System.Xml.XmlConvert.ToDateTime(s, dateTimeOption); }
        public static decimal ToDecimal(string s) { return System.Xml.XmlConvert.ToDecimal(s); }
        public static double ToDouble(string s) { return System.Xml.XmlConvert.ToDouble(s); }
        public static Guid ToGuid(string s) { return System.Xml.XmlConvert.ToGuid(s); }
        public static short ToInt16(string s) { return System.Xml.XmlConvert.ToInt16(s); }
        public static int ToInt32(string s) { return System.Xml.XmlConvert.ToInt32(s); }
        public static long ToInt64(string s) { return System.Xml.XmlConvert.ToInt64(s); }
        public static sbyte ToSByte(string s) { return System.Xml.XmlConvert.ToSByte(s); }
        public static float ToSingle(string s) { return System.Xml.XmlConvert.ToSingle(s); }
        /// <summary>
        /// The ToString overloads give culture-invariant text. ToString(1.5) yields "1.5" whatever
        /// the device locale, and ToString(true) yields lower-case "true".
        /// </summary>
        public static string ToString(bool value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(byte value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(char value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(decimal value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(double value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(float value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(Guid value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(int value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(long value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(sbyte value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(short value) { return System.Xml.XmlConvert.ToString(value); }
        /// <summary>
        /// A TimeSpan is written as an ISO 8601 duration, so 90 minutes gives "PT1H30M", and
        /// ToTimeSpan reads that form back.
        /// </summary>
        public static string ToString(TimeSpan value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(uint value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(ulong value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(ushort value) { return System.Xml.XmlConvert.ToString(value); }
        public static string ToString(DateTime value, string format) { return System.Xml.XmlConvert.ToString(value, format); }
        public static string ToString(DateTime value, XmlDateTimeSerializationMode dateTimeOption) { return System.Xml.XmlConvert.ToString(value, dateTimeOption); }
        public static TimeSpan ToTimeSpan(string s) { return System.Xml.XmlConvert.ToTimeSpan(s); }
        public static ushort ToUInt16(string s) { return System.Xml.XmlConvert.ToUInt16(s); }
        public static uint ToUInt32(string s) { return System.Xml.XmlConvert.ToUInt32(s); }
        public static ulong ToUInt64(string s) { return System.Xml.XmlConvert.ToUInt64(s); }
        /// <summary>
        /// Each Verify method returns its argument when it is valid. An invalid name raises
        /// System.Xml.XmlException, which is rebuilt as a new XmlException (the type named here
        /// without qualification) with the same message, inner exception, line number and position.
        /// Any other exception, such as ArgumentNullException for a null name, is rethrown
        /// unchanged by the bare catch.
        /// </summary>
        public static string VerifyName(string name) { try { return System.Xml.XmlConvert.VerifyName(name); } catch (System.Xml.XmlException e) { throw new XmlException(e.Message, e.InnerException, e.LineNumber, e.LinePosition); } catch { throw; } }
        public static string VerifyNCName(string name) { try { return System.Xml.XmlConvert.VerifyNCName(name); } catch (System.Xml.XmlException e) { throw new XmlException(e.Message, e.InnerException, e.LineNumber, e.LinePosition); } catch { throw; } }
        /// <summary>
        /// VerifyNMTOKEN and VerifyTOKEN follow the same rethrow pattern. A name token may start
        /// with a digit, so "1abc" passes VerifyNMTOKEN but fails VerifyName. VerifyTOKEN rejects
        /// text with leading or trailing spaces, tabs, line breaks or runs of two spaces.
        /// </summary>
        public static string VerifyNMTOKEN(string name) { try { return System.Xml.XmlConvert.VerifyNMTOKEN(name); } catch (System.Xml.XmlException e) { throw new XmlException(e.Message, e.InnerException, e.LineNumber, e.LinePosition); } catch { throw; } }
        public static string VerifyTOKEN(string token) { try { return System.Xml.XmlConvert.VerifyTOKEN(token); } catch (System.Xml.XmlException e) { throw new XmlException(e.Message, e.InnerException, e.LineNumber, e.LinePosition); } catch { throw; } }
    }

    /// <summary>
    /// Adapter exposing a System.Xml.XmlTextReader through this namespace's XmlReader base. Each
    /// constructor builds the inner reader and stores it in both _reader and base._reader, so
    /// members implemented here and members inherited from the base act on the same parse position.
    /// Constructor failures and most method failures are caught and passed to
    /// LogAndProcessException with a message naming the operation and its arguments; the exception
    /// it returns is thrown instead.
    /// </summary>
    public class XmlTextReader : XmlReader, IXmlLineInfo, IXmlNamespaceResolver
    {
        /// <summary>
        /// The wrapped reader. It is internal, so other code in the assembly can reach the System
        /// type directly. It is null only after the protected parameterless constructor, and every
        /// member here dereferences it.
        /// </summary>
        internal System.Xml.XmlTextReader _reader;

        /// <summary>
        /// Builds no inner reader. A derived class using this constructor must assign both _reader
        /// and base._reader itself, as the other constructors do, before any member is called.
        /// </summary>
        protected XmlTextReader()
        { }
        public XmlTextReader(Stream input)
        {
            try
            {
                // The null check sits inside the try, so a null input also leaves through
                // LogAndProcessException, as an ArgumentNullException naming "input" rather than a
                // NullReferenceException from the InternalStream access.
                if (input == null) throw new System.ArgumentNullException("input");
                _reader = new System.Xml.XmlTextReader(input.InternalStream);
                // Assigned only after the inner reader is built. If construction throws, neither
                // field is set.
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for 'Stream'"); }
        }
        /// <summary>
        /// The url is handed to FileStream.CreateDirAndCheckFile by ref, so the path that reaches
        /// the inner reader, and the one quoted in any error message, is whatever that call leaves
        /// in url. A failure there aborts construction before any reader exists.
        /// </summary>
        public XmlTextReader(string url)
        {
            try
            {
                FileStream.CreateDirAndCheckFile(ref url, System.IO.FileMode.Open);
                _reader = new System.Xml.XmlTextReader(url);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for '{0}'", url); }
        }
        public XmlTextReader(TextReader input)
        {
            try
            {
                if (input == null) throw new System.ArgumentNullException("input");
                _reader = new System.Xml.XmlTextReader(input.InternalReader);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for 'TextReader'"); }
        }
        protected XmlTextReader(XmlNameTable nt)
        {
            try
            {
                // XmlTextReader(XmlNameTable) is a protected constructor so call using reflection.
                var ctor = typeof(System.Xml.XmlTextReader).GetConstructor(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                    null,
                    new Type[] { typeof(System.Xml.XmlNameTable) },
                    null);
                // When the runtime exposes no such constructor, ctor is null and an
                // ArgumentException naming "nt" is thrown. The catch routes it through
                // LogAndProcessException like any other failure.
                if (ctor != null)
                {
                    // nt._nametable is evaluated while the argument array is built, so a null nt
                    // fails before Invoke. An exception thrown inside the reflected constructor
                    // arrives at the catch wrapped in TargetInvocationException.
                    _reader = (System.Xml.XmlTextReader)ctor.Invoke(new object[] { nt._nametable });
                    base._reader = _reader;
                }
                else throw new System.ArgumentException("Unable to create XmlTextReader with the XmlNameTable", "nt");
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for '{0}", nt); }
        }
        /// <summary>
        /// Takes the System stream through GetSystemStream rather than InternalStream. It uses the
        /// inner table of nt, so names read here are interned in the same table as other readers
        /// built on nt.
        /// </summary>
        public XmlTextReader(Stream input, XmlNameTable nt)
        {
            try
            {
                _reader = new System.Xml.XmlTextReader(input.GetSystemStream(), nt._nametable);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for 'Stream' and '{0}", nt); }
        }
        /// <summary>
        /// Here url serves as the base URI for resolving relative references, while the content
        /// comes from input. The url still passes through CreateDirAndCheckFile first.
        /// </summary>
        public XmlTextReader(string url, Stream input)
        {
            try
            {
                if (input == null) throw new System.ArgumentNullException("input");
                // The input check precedes path handling, so a null stream fails before the file
                // check runs.
                FileStream.CreateDirAndCheckFile(ref url, System.IO.FileMode.Open);
                _reader = new System.Xml.XmlTextReader(url, input.InternalStream);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for 'Stream' and '{0}'", url); }
        }

        /// <summary>
        /// Same order as the Stream variant: argument check, path handling, then building the inner
        /// reader from the wrapper's InternalReader with url as the base URI.
        /// </summary>
        public XmlTextReader(string url, TextReader input)
        {
            try
            {
                if (input == null) throw new ArgumentNullException("input");
                FileStream.CreateDirAndCheckFile(ref url, System.IO.FileMode.Open);
                _reader = new System.Xml.XmlTextReader(url, input.InternalReader);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for 'TextReader' and '{0}'", url); }
        }

        /// <summary>
        /// Reads the document at the possibly rewritten url, with names interned in the inner table
        /// of nt.
        /// </summary>
        public XmlTextReader(string url, XmlNameTable nt)
        {
            try
            {
                FileStream.CreateDirAndCheckFile(ref url, System.IO.FileMode.Open);
                _reader = new System.Xml.XmlTextReader(url, nt._nametable);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for 'XmlNameTable' and {0}", url); }
        }

        public XmlTextReader(TextReader input, XmlNameTable nt)
        {
            try
            {
                if (input == null) throw new System.ArgumentNullException("input");
                // Both arguments are checked before either is dereferenced. When both are null,
                // the exception names input, because it is tested first.
                if (nt == null) throw new System.ArgumentNullException("nt");
                _reader = new System.Xml.XmlTextReader(input.InternalReader, nt._nametable);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for 'TextReader' and {0}", nt); }
        }

        /// <summary>
        /// Parses a fragment rather than a whole document. fragType, which the library limits to
        /// Element, Attribute or Document, tells the inner reader what the stream holds, and
        /// context supplies namespace and name-table setup. A null context is rejected here, unlike
        /// in the string overload.
        /// </summary>
        public XmlTextReader(Stream xmlFragment, XmlNodeType fragType, XmlParserContext context)
        {
            try
            {
                if (xmlFragment == null) throw new System.ArgumentNullException("xmlFragment", "xmlFragment is null");
                if (context == null) throw new System.ArgumentNullException("context");
                // Enum casts keep the numeric value, so this namespace's XmlNodeType must number
                // its members exactly as System.Xml.XmlNodeType does. NodeType below relies on the
                // same match in the other direction.
                _reader = new System.Xml.XmlTextReader(xmlFragment.GetSystemStream(), (System.Xml.XmlNodeType)fragType, context._parsercontext);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader"); }
        }

        /// <summary>
        /// The error message formats input and nt through their ToString results, not their
        /// contents.
        /// </summary>
        public XmlTextReader(string url, Stream input, XmlNameTable nt)
        {
            try
            {
                FileStream.CreateDirAndCheckFile(ref url, System.IO.FileMode.Open);
                _reader = new System.Xml.XmlTextReader(url, input.GetSystemStream(), nt._nametable);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for '{0}', {1}, {2}", url, input, nt); }
        }
        /// <summary>
        /// Validates input and nt before touching url, then follows the usual order: path handling,
        /// build, assign to both fields.
        /// </summary>
        public XmlTextReader(string url, TextReader input, XmlNameTable nt)
        {
            try
            {
                if (input == null) throw new ArgumentNullException("input");
                if (nt == null) throw new ArgumentNullException("nt");
                FileStream.CreateDirAndCheckFile(ref url, System.IO.FileMode.Open);
                _reader = new System.Xml.XmlTextReader(url, input.InternalReader, nt._nametable);
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for '{0}', {1}, {2}", url, input, nt); }
        }

        /// <summary>
        /// context may be null here and is passed on as null, leaving the inner reader to use its
        /// defaults. The fragment text is quoted in any error message, so a long fragment yields a
        /// long message.
        /// </summary>
        public XmlTextReader(string xmlFragment, XmlNodeType fragType, XmlParserContext context)
        {
            try
            {
                _reader = new System.Xml.XmlTextReader(xmlFragment, (System.Xml.XmlNodeType)fragType, (context == null ? null : context._parsercontext));
                base._reader = _reader;
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlTextReader for '{0}', {1}, {2}", xmlFragment, fragType, context); }
        }

        /// <summary>
        /// The properties from here on read straight from the inner reader without try/catch. Their
        /// exceptions, including a NullReferenceException when _reader was never set, propagate as
        /// is.
        /// </summary>
        public override int AttributeCount
        {
            get { return _reader.AttributeCount; }
        }

        public override string BaseURI
        {
            get { return _reader.BaseURI; }
        }

        public override bool CanReadBinaryContent
        {
            get { return _reader.CanReadBinaryContent; }
        }

        public override bool CanReadValueChunk
        {
            get { return _reader.CanReadValueChunk; }
        }

        public override bool CanResolveEntity
        {
            get { return _reader.CanResolveEntity; }
        }

        public override int Depth
        {
            get { return _reader.Depth; }
        }

        /// <summary>
        /// Encoding, EntityHandling, LineNumber, LinePosition, Namespaces, Normalization and
        /// WhitespaceHandling carry no override, so a call made through an XmlReader reference does
        /// not dispatch to them.
        /// </summary>
        public System.Text.Encoding Encoding
        {
            get { return _reader.Encoding; }
        }

        /// <summary>
        /// The setters on EntityHandling, Namespaces, Normalization and WhitespaceHandling change
        /// how the inner reader parses from then on. The library allows Namespaces to change only
        /// before the first Read and throws InvalidOperationException afterwards.
        /// </summary>
        public EntityHandling EntityHandling
        {
            get { return _reader.EntityHandling; }
            set { _reader.EntityHandling = value; }
        }

        public override Boolean EOF
        {
            get { return _reader.EOF; }
        }

        public override bool HasValue
        {
            get { return _reader.HasValue; }
        }

        public override bool IsDefault
        {
            get { return _reader.IsDefault; }
        }

        public override bool IsEmptyElement
        {
            get { return _reader.IsEmptyElement; }
        }

        public int LineNumber
        {
            get { return _reader.LineNumber; }
        }
        public int LinePosition
        {
            get { return _reader.LinePosition; }
        }
        public override string LocalName
        {
            get { return _reader.LocalName; }
        }
        public override string Name
        {
            get { return _reader.Name; }
        }

        public bool Namespaces
        {
            get { return _reader.Namespaces; }
            set { _reader.Namespaces = value; }
        }
        public override string NamespaceURI
        {
            get { return _reader.NamespaceURI; }
        }
        public override XmlNameTable NameTable
        {
            // Each get builds a new XmlNameTableImpl around the same inner table. Two reads
            // therefore return different wrapper objects, and wrapper identity cannot show whether
            // two readers share a table.
            get { return new XmlNameTableImpl(_reader.NameTable); }
        }

        public override XmlNodeType NodeType
        {
            get { return (XmlNodeType)_reader.NodeType; }
        }

        public bool Normalization
        {
            get { return _reader.Normalization; }
            set { _reader.Normalization = value; }
        }

        public override string Prefix
        {
            get { return _reader.Prefix; }
        }

        public override char QuoteChar
        {
            get { return _reader.QuoteChar; }
        }

        public override ReadState ReadState
        {
            get { return _reader.ReadState; }
        }

        public override XmlReaderSettings Settings
        {
            // A null inner value is returned as null. Otherwise a fresh XmlReaderSettings wrapper
            // is built on every get, so changes to one instance are not seen through another.
            get { return _reader.Settings == null ? null : new XmlReaderSettings(_reader.Settings); }
        }

        public override string Value
        {
            get { return _reader.Value; }
        }
        public WhitespaceHandling WhitespaceHandling
        {
            get { return _reader.WhitespaceHandling; }
            set { _reader.WhitespaceHandling = value; }
        }

        public override string XmlLang
        {
            get { return _reader.XmlLang; }
        }

        /// <summary>
        /// Write-only and internal: code in the assembly can replace the resolver the inner reader
        /// uses for external resources. The current resolver cannot be read back through this
        /// class.
        /// </summary>
        internal System.Xml.XmlResolver XmlResolver { set { _reader.XmlResolver = value; } }

        public override XmlSpace XmlSpace
        {
            get { return _reader.XmlSpace; }
        }

        /// <summary>
        /// From here on, methods return the inner result unchanged on success and route any
        /// exception through LogAndProcessException. The messages include scalar arguments such as
        /// names, indices and counts, but never buffer contents.
        /// </summary>
        public override void Close()
        {
            try { _reader.Close(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to Close XmlTextReader."); }
        }
        /// <summary>
        /// GetAttribute(int) throws ArgumentOutOfRangeException when i is not below AttributeCount,
        /// and that exception arrives through the same handler. The string overloads return null
        /// for a missing attribute.
        /// </summary>
        public override string GetAttribute(int i)
        {
            try { return _reader.GetAttribute(i); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to GetAttribute for '{0}'", i); }
        }
        public override string GetAttribute(string name)
        {
            try { return _reader.GetAttribute(name); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to GetAttribute for '{0}'", name); }
        }
        public override string GetAttribute(string localName, string namespaceURI)
        {
            try { return _reader.GetAttribute(localName, namespaceURI); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to GetAttribute for '{0}' and '{1}'", localName, namespaceURI); }
        }

        /// <summary>
        /// Returns the inner reader's dictionary as is, keyed by prefix with namespace URIs as
        /// values.
        /// </summary>
        public IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope)
        {
            try { return _reader.GetNamespacesInScope(scope); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to GetNamespacesInScope for '{0}'", scope); }
        }

        /// <summary>
        /// Wraps the still-buffered, unparsed rest of the input in this namespace's StreamReader.
        /// After this call the inner reader is at end of file, so further Read calls return false.
        /// </summary>
        public TextReader GetRemainder()
        {
            try { return new CrestronIO.StreamReader(_reader.GetRemainder()); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to GetRemainder"); }
        }

        public bool HasLineInfo()
        {
            try { return _reader.HasLineInfo(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to HasLineInfo"); }
        }

        public override string LookupNamespace(string prefix)
        {
            try { return _reader.LookupNamespace(prefix); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to LookupNamespace for '{0}'", prefix); }
        }

        /// <summary>
        /// Explicit implementation of the System interface, reachable only through a
        /// System.Xml.IXmlNamespaceResolver reference. It has no try/catch, so its exceptions
        /// surface unprocessed.
        /// </summary>
        string System.Xml.IXmlNamespaceResolver.LookupPrefix(string namespaceName)
        {
            return ((System.Xml.IXmlNamespaceResolver)_reader).LookupPrefix(namespaceName);
        }

        /// <summary>
        /// The int overload returns nothing and throws for an index outside 0 to AttributeCount -
        /// 1. The string overloads return false and leave the position unchanged when no attribute
        /// matches.
        /// </summary>
        public override void MoveToAttribute(int i)
        {
            try { _reader.MoveToAttribute(i); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to MoveToAttribute for '{0}'", i); }
        }
        public override bool MoveToAttribute(string name)
        {
            try { return _reader.MoveToAttribute(name); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to MoveToAttribute for '{0}'", name); }
        }
        public override bool MoveToAttribute(string localName, string namespaceURI)
        {
            try { return _reader.MoveToAttribute(localName, namespaceURI); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to MoveToAttribute for '{0}' and '{1}'", localName, namespaceURI); }
        }
        public override bool MoveToElement()
        {
            try { return _reader.MoveToElement(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to MoveToElement"); }
        }
        public override bool MoveToFirstAttribute()
        {
            try { return _reader.MoveToFirstAttribute(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to MoveToFirstAttribute"); }
        }
        public override bool MoveToNextAttribute()
        {
            try { return _reader.MoveToNextAttribute(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to MoveToNextAttribute"); }
        }
        /// <summary>
        /// Advances to the next node and returns false once the input is exhausted. Malformed XML
        /// raises System.Xml.XmlException, which reaches callers only as whatever
        /// LogAndProcessException returns.
        /// </summary>
        public override bool Read()
        {
            try { return _reader.Read(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to Read"); }
        }
        public override bool ReadAttributeValue()
        {
            try { return _reader.ReadAttributeValue(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadAttributeValue"); }
        }
        /// <summary>
        /// ReadBase64, ReadBinHex and ReadChars fill the buffer from offset and return how many
        /// items were written, with 0 once the content is used up. Reading 3000 decoded bytes with
        /// len 1024 takes at least three calls whose counts total 3000, then one call returning 0.
        /// </summary>
        public int ReadBase64(Byte[] array, int offset, int len)
        {
            try { return _reader.ReadBase64(array, offset, len); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadBase64 for '{0}' and '{1}'", offset, len); }
        }

        public int ReadBinHex(Byte[] array, int offset, int len)
        {
            try { return _reader.ReadBinHex(array, offset, len); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadBinHex for '{0}' and '{1}'", offset, len); }
        }

        public int ReadChars(char[] buffer, int index, int count)
        {
            try { return _reader.ReadChars(buffer, index, count); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadChars for '{0}' and '{1}'", index, count); }
        }

        /// <summary>
        /// The ReadContentAs forms decode the current text content, and the ReadElementContentAs
        /// forms decode an element's content. Both return 0 when done and may be called repeatedly
        /// to read large content in chunks.
        /// </summary>
        public override int ReadContentAsBase64(byte[] buffer, int index, int count)
        {
            try { return _reader.ReadContentAsBase64(buffer, index, count); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadContentAsBase64 for '{0}' and '{1}'", index, count); }
        }


        public override int ReadContentAsBinHex(byte[] buffer, int index, int count)
        {
            try { return _reader.ReadContentAsBinHex(buffer, index, count); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadContentAsBinHex for '{0}' and '{1}'", index, count); }
        }


        public override int ReadElementContentAsBase64(byte[] buffer, int index, int count)
        {
            try { return _reader.ReadElementContentAsBase64(buffer, index, count); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadElementContentAsBase64 for '{0}' and '{1}'", index, count); }
        }


        public override int ReadElementContentAsBinHex(byte[] buffer, int index, int count)
        {
            try { return _reader.ReadElementContentAsBinHex(buffer, index, count); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadElementContentAsBinHex for '{0}' and '{1}'", index, count); }
        }

        /// <summary>
        /// Concatenates the text, CDATA and whitespace content of the current element or text node,
        /// and returns an empty string when there is none.
        /// </summary>
        public override string ReadString()
        {
            try { return _reader.ReadString(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ReadString"); }
        }

        /// <summary>
        /// Returns the reader to its initial state so it can read another document from the same
        /// input. The library throws InvalidOperationException if the reader was built with an
        /// XmlParserContext, which applies to both fragment constructors above.
        /// </summary>
        public void ResetState()
        {
            try { _reader.ResetState(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ResetState"); }
        }

        /// <summary>
        /// Must be called while positioned on an EntityReference node. Otherwise the inner reader
        /// throws InvalidOperationException, which goes through the handler.
        /// </summary>
        public override void ResolveEntity()
        {
            try { _reader.ResolveEntity(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to ResolveEntity"); }
        }

        /// <summary>
        /// Moves past the current node and all its children. On an element start tag, the reader
        /// lands on the node after the matching end tag.
        /// </summary>
        public override void Skip()
        {
            try { _reader.Skip(); }
            catch (Exception e) { throw e.LogAndProcessException("Unable to Skip"); }
        }
    }
}
