/*
 * Two sealed wrappers each hold one System.Xml settings object and pass every property read and
 * write straight through to it, so the wrapper keeps no state of its own. The internal
 * constructors wrap an existing settings object without copying it, so several wrappers and the
 * calling code can share, and change, the same instance. Equality operators, Equals and
 * GetHashCode all key on the identity of that inner object rather than on the option values. Only
 * the writer wrapper offers Clone and Reset, and a failed public construction is logged and then
 * rethrown.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Crestron.SimplSharp.CrestronXml
{
    public sealed class XmlReaderSettings
    {
        /// <summary>
        /// Every property reads and writes this object; it is assigned once, by one of the two
        /// constructors.
        /// </summary>
        internal System.Xml.XmlReaderSettings _settings;

        public XmlReaderSettings()
        {
            try
            {
                _settings = new System.Xml.XmlReaderSettings();
            }
            catch (Exception e)
            {
                var errorString = string.Format("Unable to create an xmlReaderSettings obj");
                // Logging depends on this flag, but the bare throw below runs either way and keeps
                // the original stack trace.
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(errorString, e);
                }
                throw;
            }
        }

        /// <summary>
        /// Stores the given object as is, so later setter calls through this wrapper also change it
        /// for whoever else holds it.
        /// </summary>
        internal XmlReaderSettings(System.Xml.XmlReaderSettings settings)
        {
            _settings = settings;
        }

        public bool CheckCharacters
        {
            get { return _settings.CheckCharacters; }
            set { _settings.CheckCharacters = value; }
        }

        public bool CloseInput
        {
            get { return _settings.CloseInput; }
            set { _settings.CloseInput = value; }
        }

        public ConformanceLevel ConformanceLevel
        {
            get { return _settings.ConformanceLevel; }
            set { _settings.ConformanceLevel = value; }
        }

        public bool IgnoreComments
        {
            get { return _settings.IgnoreComments; }
            set { _settings.IgnoreComments = value; }
        }

        public bool IgnoreProcessingInstructions
        {
            get { return _settings.IgnoreProcessingInstructions; }
            set { _settings.IgnoreProcessingInstructions = value; }
        }

        public bool IgnoreWhitespace
        {
            get { return _settings.IgnoreWhitespace; }
            set { _settings.IgnoreWhitespace = value; }
        }

        public int LineNumberOffset
        {
            get { return _settings.LineNumberOffset; }
            set { _settings.LineNumberOffset = value; }
        }

        public int LinePositionOffset
        {
            get { return _settings.LinePositionOffset; }
            set { _settings.LinePositionOffset = value; }
        }

        public XmlNameTable NameTable
        {
            // Each read builds a new XmlNameTableImpl around the inner table, so two reads give
            // two distinct wrapper objects; the setter unwraps value._nametable, so a null value
            // throws before anything is assigned.
            get { return new XmlNameTableImpl(_settings.NameTable); }
            set { _settings.NameTable = value._nametable; }
        }

        /// <summary>
        /// Kept internal, so schema sets can only be supplied from inside this assembly.
        /// </summary>
        internal System.Xml.Schema.XmlSchemaSet Schemas
        {
            get { return _settings.Schemas; }
            set { _settings.Schemas = value; }
        }

        public XmlSchemaValidationFlags ValidationFlags
        {
            get { return _settings.ValidationFlags; }
            set { _settings.ValidationFlags = value; }
        }

        public ValidationType ValidationType
        {
            get { return _settings.ValidationType; }
            set { _settings.ValidationType = value; }
        }

        /// <summary>
        /// Write-only: code in this assembly can set the resolver but cannot read it back through
        /// this wrapper.
        /// </summary>
        internal System.Xml.XmlResolver XmlResolver { set { _settings.XmlResolver = value; } }

        /// <summary>
        /// Two wrappers are equal only when they hold the very same inner object: two
        /// default-constructed wrappers compare false even with identical options, while two
        /// wrappers built around one shared object compare true.
        /// </summary>
        public static bool operator ==(XmlReaderSettings left, XmlReaderSettings right)
        {
            var leftObj = object.ReferenceEquals(left, null) ? null : left._settings;
            var rightObj = object.ReferenceEquals(right, null) ? null : right._settings;

            return object.ReferenceEquals(leftObj, rightObj);
        }

        public static bool operator !=(XmlReaderSettings obj1, XmlReaderSettings obj2)
        {
            // Defined as the negation of == so the two operators can never disagree.
            return !(obj1 == obj2);
        }

        public override int GetHashCode()
        {
            // Hashes the inner object so that the hash stays consistent with Equals and ==.
            return _settings.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The is test is false for null and for other types, so Equals(null) returns false
            // instead of throwing.
            return (obj is XmlReaderSettings) && object.ReferenceEquals(this._settings, ((XmlReaderSettings)obj)._settings);
        }
    }

    public sealed class XmlWriterSettings
    {
        internal System.Xml.XmlWriterSettings _settings;

        public XmlWriterSettings()
        {
            try
            {
                _settings = new System.Xml.XmlWriterSettings();
            }
            catch (Exception e)
            {
                // The exception returned by LogAndProcessException is the one thrown, rather than
                // e being rethrown directly.
                throw e.LogAndProcessException("Unable to create an xmlReaderSettings obj");
            }
        }

        /// <summary>
        /// Like the reader wrapper, this shares the given object instead of copying it.
        /// </summary>
        internal XmlWriterSettings(System.Xml.XmlWriterSettings settings)
        {
            _settings = settings;
        }

        public bool CheckCharacters
        {
            get { return _settings.CheckCharacters; }
            set { _settings.CheckCharacters = value; }
        }

        public bool CloseOutput
        {
            get { return _settings.CloseOutput; }
            set { _settings.CloseOutput = value; }
        }

        public ConformanceLevel ConformanceLevel
        {
            get { return _settings.ConformanceLevel; }
            set { _settings.ConformanceLevel = value; }
        }

        public Encoding Encoding
        {
            get { return _settings.Encoding; }
            set { _settings.Encoding = value; }
        }

        public bool Indent
        {
            get { return _settings.Indent; }
            set { _settings.Indent = value; }
        }

        public string IndentChars
        {
            get { return _settings.IndentChars; }
            set { _settings.IndentChars = value; }
        }

        public string NewLineChars
        {
            get { return _settings.NewLineChars; }
            set { _settings.NewLineChars = value; }
        }

        public NewLineHandling NewLineHandling
        {
            get { return _settings.NewLineHandling; }
            set { _settings.NewLineHandling = value; }
        }

        public bool NewLineOnAttributes
        {
            get { return _settings.NewLineOnAttributes; }
            set { _settings.NewLineOnAttributes = value; }
        }

        public bool OmitXmlDeclaration
        {
            get { return _settings.OmitXmlDeclaration; }
            set { _settings.OmitXmlDeclaration = value; }
        }

        /// <summary>
        /// Read-only here; no setter is exposed.
        /// </summary>
        public XmlOutputMethod OutputMethod { get { return _settings.OutputMethod; } }

        public XmlWriterSettings Clone()
        {
            // System.Xml Clone makes a new inner object, so the result compares unequal to this
            // wrapper and later changes to either do not affect the other.
            return new XmlWriterSettings(_settings.Clone());
        }

        public void Reset()
        {
            // Restores defaults on the shared inner object, so every wrapper holding it sees the
            // reset.
            _settings.Reset();
        }

        public static bool operator ==(XmlWriterSettings left, XmlWriterSettings right)
        {
            var leftObj = object.ReferenceEquals(left, null) ? null : left._settings;
            var rightObj = object.ReferenceEquals(right, null) ? null : right._settings;

            return object.ReferenceEquals(leftObj, rightObj);
        }

        public static bool operator !=(XmlWriterSettings obj1, XmlWriterSettings obj2)
        {
            return !(obj1 == obj2);
        }

        public override int GetHashCode()
        {
            return _settings.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is XmlWriterSettings) && object.ReferenceEquals(this._settings, ((XmlWriterSettings)obj)._settings);
        }
    }

}
