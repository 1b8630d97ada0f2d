using System;

using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.CrestronXml;

using System.Xml.Linq;

namespace Crestron.SimplSharp.CrestronXmlLinq 
{
    /// <summary>
    /// Provides the .NET Framework XDocument class wrapper for Crestron devices that make use of Crestron C#.
    /// </summary>
    /// 
    /// <example>
    /// <para>Related SIMPL objects</para>
    /// <list type="bullet">
    ///   <item>The full class wrapper is located in the CustomHelperExportLibrary</item>
    /// </list>
    /// </example>
    /// 
    /// <remarks>
    /// <para>If you have more questions please contact Crestron support.</para>
    /// </remarks>
    /// 
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.xml.linq.xdocument(v=vs.110).aspx">MSDN XDocument Class Reference</seealso>
    public class XDocument : XContainer 
    {
        internal XDocument(System.Xml.Linq.XDocument doc)
        {
            this._xobject = doc;
        }

        /// <summary>Initializes an instance of the XDocument class.</summary>
        /// <exception cref="Exception">Unable to create a XDocument obj</exception>
        public XDocument()
        {
            try
            {
                this._xobject = new System.Xml.Linq.XDocument();
            }
            catch (Exception exception)
            {
                var error = String.Format("Unable to create a XDocument obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(error, exception);
                }

                throw;
            }
        }

        /// <summary>Initializes a new instance of the XDocument class with the specified content.</summary>
        /// <exception cref="Exception">Unable to create a XDocument obj</exception>
        /// <param name="content">Object that contains the contents of the new XDocument.</param>
        public XDocument(params object[] content)
        {
            try
            {
                object[] newContent = null;
                if (content != null)
                {
                    newContent = new object[content.Length];
                    for (int i = 0; i < content.Length; ++i)
                    {
                        stripCrestron(content[i], ref newContent[i]);
                    }
                }
                this._xobject = new System.Xml.Linq.XDocument(newContent);
            }
            catch (Exception exception)
            {
                var error = String.Format("Unable to create a XDocument obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(error, exception);
                }

                throw;
            }
        }

        /// <summary>Initializes a new instance of the XDocument class from an existing XDocument object.</summary>
        /// <exception cref="Exception">Unable to create a XDocument obj</exception>
        /// <param name="other">An XDocument object that will be used as the source for initialization.</param>
        public XDocument(XDocument other)
        {
            try
            {
                if (other == null)
                {
                    throw new ArgumentException("value cannot be null", "other");
                }
                this._xobject = new System.Xml.Linq.XDocument((System.Xml.Linq.XDocument)other._xobject);
            }
            catch (Exception exception)
            {
                var error = String.Format("Unable to create a XDocument obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(error, exception);
                }

                throw;
            }
        }

        /// <summary>Initializes a new instance of the XDocument class with a specified XDeclaration and content.</summary>
        /// <exception cref="Exception">Unable to create a XDocument obj</exception>
        /// <param name="declaration">XDeclaration object that should be used.</param>
        /// <param name="content">Object that contains the contents of the new XDocument.</param>
        public XDocument(XDeclaration declaration, params object[] content)
        {
            try
            {
                object[] newContent = null;
                if (content != null)
                {
                    newContent = new object[content.Length];
                    for (int i = 0; i < content.Length; ++i)
                    {
                        stripCrestron(content[i], ref newContent[i]);
                    }
                }
                this._xobject = new System.Xml.Linq.XDocument(declaration == null ? null : declaration._xdeclaration, newContent);
            }
            catch (Exception exception)
            {
                var error = String.Format("Unable to create a XDocument obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(error, exception);
                }

                throw;
            }
        }

        /// <summary>Gets or sets the XML declaration for this document.</summary>
        /// <returns>The XML declaration for this document.</returns>
        public XDeclaration Declaration
        {
            get 
            { 
                if (((System.Xml.Linq.XDocument)_xobject).Declaration == null)
                    return null;
                return new XDeclaration(((System.Xml.Linq.XDocument)_xobject).Declaration); 
            }
            set { ((System.Xml.Linq.XDocument)this._xobject).Declaration = value == null ? null : value._xdeclaration; }
        }

        /// <summary>Gets the Document Type Declaration (DTD) for this document.</summary>
        /// <returns>The Document Type Declaration (DTD) for this document.</returns>
        public XDocumentType DocumentType
        {
            get 
            {
                if (((System.Xml.Linq.XDocument)_xobject).DocumentType == null)
                    return null;
                return new XDocumentType(((System.Xml.Linq.XDocument)_xobject).DocumentType); 
            }
        }

        /// <summary>Gets the root XElement of this XDocument.</summary>
        /// <returns>The root XElement of this XDocument.</returns>
        public XElement Root
        {
            get 
            {
                if (((System.Xml.Linq.XDocument)_xobject).Root == null)
                    return null;
                return new XElement(((System.Xml.Linq.XDocument)_xobject).Root); 
            }
        }

        /// <summary>Initializes a new instance of the XDocument class from an XmlReader.</summary>
        /// <param name="reader">An XmlReader that will be read for the content of the XDocument.</param>
        /// <returns>An XDocument that contains the contents of the specified XmlReader.</returns>
        public static XDocument Load(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentException("value cannot be null", "reader");
            }
            return new XDocument(System.Xml.Linq.XDocument.Load(reader._reader));
        }

        /// <summary>Initializes a new instance of the XDocument class from an XmlReader, optionally loading base URI and line information.</summary>
        /// <param name="reader">An XmlReader that will be read for the content of the XDocument.</param>
        /// <param name="options">A combination of enumeration values that specify loading options.</param>
        /// <returns>An XDocument that contains the contents of the specified XmlReader.</returns>
        public static XDocument Load(XmlReader reader, LoadOptions options)
        {
            if (reader == null)
            {
                throw new ArgumentException("value cannot be null", "reader");
            }
            return new XDocument(System.Xml.Linq.XDocument.Load(reader._reader, options));
        }

        /// <summary>Initializes a new instance of the XDocument class from a string containing XML.</summary>
        /// <param name="text">A string containing XML.</param>
        /// <returns>An XDocument populated from the string that contains XML.</returns>
        public static XDocument Parse(string text)
        {
            return new XDocument(System.Xml.Linq.XDocument.Parse(text));
        }

        /// <summary>Initializes a new instance of the XDocument class from a string containing XML, optionally preserving white space, setting the base URI, and retaining line information.</summary>
        /// <param name="text">A string containing XML.</param>
        /// <param name="options">A combination of enumeration values that specify whether to preserve white space, to set the base URI, and to retain line information.</param>
        /// <returns>An XDocument populated from the string that contains XML.</returns>
        public static XDocument Parse(string text, LoadOptions options)
        {
            return new XDocument(System.Xml.Linq.XDocument.Parse(text, options));
        }

        /// <summary>Outputs this XDocument's XML content to an XmlWriter.</summary>
        /// <param name="writer">An XmlWriter to which to write the XDocument's XML content.</param>
        public void Save(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentException("value cannot be null", "writer");
            }
            ((System.Xml.Linq.XDocument)_xobject).Save(writer._writer);
        }

        /// <summary>Outputs this XDocument to the specified file.</summary>
        /// <param name="fileName">A String containing the hierarchical file name of the file to write this XDocument's XML content to.</param>
        public void Save(string fileName)
        {
            FileStream.CreateDirAndCheckFile(ref fileName, System.IO.FileMode.CreateNew);
            ((System.Xml.Linq.XDocument)_xobject).Save(fileName);
        }

        /// <summary>Outputs this XDocument to the specified file, optionally formatting it.</summary>
        /// <param name="fileName">A String containing the hierarchical file name of the file to write this XDocument's XML content to.</param>
        /// <param name="options">Indicates whether instructing the XmlWriter to format (indent) the XML or not. Using SaveOptions.DisableFormatting will cause the Save method to serialize the XDocument with no extra white space.</param>
        public void Save(string fileName, SaveOptions options)
        {
            FileStream.CreateDirAndCheckFile(ref fileName, System.IO.FileMode.CreateNew);
            ((System.Xml.Linq.XDocument)_xobject).Save(fileName, options);
        }

        /// <summary>Outputs this XDocument to the specified TextWriter.</summary>
        /// <param name="textWriter">The TextWriter to which we're writing our XML text to.</param>
        public void Save(TextWriter textWriter)
        {
            if (textWriter == null)
            {
                throw new ArgumentException("value cannot be null", "textWriter");
            }
            ((System.Xml.Linq.XDocument)_xobject).Save(textWriter.InternalWriter);
        }

        /// <summary>Outputs this XDocument to the specified TextWriter, optionally formatting it.</summary>
        /// <param name="textWriter">The TextWriter to which we're writing our XML text to.</param>
        /// <param name="options">Indicates whether instructing the XmlWriter to format (indent) the XML or not. Using SaveOptions.DisableFormatting will cause the Save method to serialize the XDocument with no extra white space.</param>
        public void Save(TextWriter textWriter, SaveOptions options)
        {
            if (textWriter == null)
            {
                throw new ArgumentException("value cannot be null", "textWriter");
            }
            ((System.Xml.Linq.XDocument)_xobject).Save(textWriter.InternalWriter, options);
        }

        /// <summary>Writes this XDocument to an XmlWriter.</summary>
        /// <param name="writer">An XmlWriter into which this method will write.</param>
        public override void WriteTo(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentException("value cannot be null", "writer");
            }
            ((System.Xml.Linq.XNode)_xobject).WriteTo(writer._writer);
        }
    }
}
