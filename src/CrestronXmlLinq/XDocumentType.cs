using System;
using System.Xml.Linq;

using Crestron.SimplSharp.CrestronXml;

namespace Crestron.SimplSharp.CrestronXmlLinq 
{
    /// <summary>
    /// Provides the .NET Framework XDocumentType class wrapper for Crestron devices that make use of Crestron C#.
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
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.xml.linq.xnode(v=vs.110).aspx">MSDN XDocumentType Class Reference</seealso>
    public class XDocumentType : XNode
    {
        /// <summary>initializes a new instance of the XDocumentType class.</summary> 
        /// <param name="name">A String that contains the qualified name of the document type declaration.</param> 
        /// <param name="publicId">A String that contains the public identifier of the external subset.</param> 
        /// <param name="systemId">A String that contains the system identifier of the external subset.</param> 
        /// <param name="internalSubset">A String that contains the internal subset.</param>
        public XDocumentType(string name, string publicId, string systemId, string internalSubset)
        {
            this._xobject = new System.Xml.Linq.XDocumentType(name, publicId, systemId, internalSubset);
        }

        /// <summary>Initializes a new instance of the XDocumentType class from an XDocumentType object.</summary>
        /// <param name="other">The XDocumentType object that will be used to initialize the new XDocumentType.</param> 
        public XDocumentType(XDocumentType other)
        {
            if (other == null)
            {
                throw new ArgumentException("value cannot be null", "other");
            }
            this._xobject = new System.Xml.Linq.XDocumentType((System.Xml.Linq.XDocumentType)other._xobject);
        }

        internal XDocumentType(System.Xml.Linq.XDocumentType wrap)
        {
            this._xobject = wrap;
        }

        /// <summary>Gets or sets the DTD internal subset for this XDocumentType node.</summary> 
        /// <returns>A String value.</returns> 
        public string InternalSubset
        {
            get
            {
                return ((System.Xml.Linq.XDocumentType)this._xobject).InternalSubset;
            }
            set
            {
                ((System.Xml.Linq.XDocumentType)this._xobject).InternalSubset = value;
            }
        }

        /// <summary> 
        /// Gets or sets the name for this XDocumentType node.
        /// </summary> 
        public string Name
        {
            get
            {
                return ((System.Xml.Linq.XDocumentType)this._xobject).Name;
            }
            set
            {
                ((System.Xml.Linq.XDocumentType)this._xobject).Name = value;
            }
        }

        /// <summary>Gets the node type for this Node.</summary> 
        /// <returns>Uses the XmlNodeType enumeration.</returns> 
        public override XmlNodeType NodeType
        {
            get
            {
                return (XmlNodeType)((System.Xml.Linq.XDocumentType)this._xobject).NodeType;
            }
        }

        /// <summary> 
        /// Gets or sets the DTD public identifier for this XDocumentType node.
        /// <returns>A String value.</returns>
        /// </summary> 
        public string PublicId
        {
            get
            {
                return ((System.Xml.Linq.XDocumentType)this._xobject).PublicId;
            }
            set
            {
                ((System.Xml.Linq.XDocumentType)this._xobject).PublicId = value;
            }
        }

        /// <summary>Gets or sets the DTD system identifier for this XDocumentType node.</summary> 
        public string SystemId
        {
            get
            {
                return ((System.Xml.Linq.XDocumentType)this._xobject).SystemId;
            }
            set
            {
                ((System.Xml.Linq.XDocumentType)this._xobject).SystemId = value;
            }
        }

        /// <summary>Writes this XNode to an XmlWriter.</summary> 
        /// <exception cref="Exception">Unable to write to the XmlWriter</exception>
        /// <param name="writer">An XmlWriter into which this method will write.</param> 
        public override void WriteTo(XmlWriter writer)
        {
            try
            {
                if (writer == null)
                {
                    throw new ArgumentNullException("writer");
                }
                var docType = (System.Xml.Linq.XDocumentType)_xobject;
                writer.WriteDocType(docType.Name, docType.PublicId, docType.SystemId, docType.InternalSubset);
            }
            catch (Exception exception)
            {
                var error = "Unable to write to the XmlWriter";

                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(error, exception);
                }

                throw;
            }
        }
    }
}
