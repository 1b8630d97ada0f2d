using System;

using Crestron.SimplSharp.CrestronXml;

using System.Xml.Linq;

namespace Crestron.SimplSharp.CrestronXmlLinq 
{
    /// <summary>
    /// Provides the .NET Framework XProcessingInstruction class wrapper for Crestron devices that make use of Crestron C#.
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
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.xml.linq.xnode(v=vs.110).aspx">MSDN XNode Class Reference</seealso>
    public class XProcessingInstruction : XNode
    {
        internal XProcessingInstruction(System.Xml.Linq.XProcessingInstruction processingInst)
        {
            this._xobject = processingInst;
        }

        /// <summary>Initializes a new instance of the XProcessingInstruction class from an existing instance of the XProcessingInstruction class.
        /// </summary>
        /// <exception cref="Exception">Unable to create XProcessingInstruction for XProcessingInstruction</exception>
        /// <param name="other">The existing XProcessingInstruction object that will be used to initialize this new instance.</param>
        public XProcessingInstruction(XProcessingInstruction other)
        {
            try
            {
                this._xobject = new System.Xml.Linq.XProcessingInstruction((System.Xml.Linq.XProcessingInstruction)other._xobject);
            }
            catch (Exception exception)
            {
                throw exception.LogAndProcessException("Unable to create XProcessingInstruction for XProcessingInstruction");
            }
        }

        /// <summary>Initializes a new instance of the XProcessingInstruction class with the specified target and data.
        /// </summary>
        /// <exception cref="Exception">Unable to create XProcessingInstruction for '{0}' and '{1}'</exception>
        /// <param name="target">A String containing the target application for the processing instruction.</param>
        /// <param name="data">A String containing the processing instruction data.</param>
        public XProcessingInstruction(string target, string data)
        {
            try
            {
                this._xobject = new System.Xml.Linq.XProcessingInstruction(target, data);
            }
            catch (Exception exception)
            {
                throw exception.LogAndProcessException("Unable to create XProcessingInstruction for '{0}' and '{1}'", target, data);
            }
        }

        /// <summary>Gets or sets the processing instruction data for this XProcessingInstruction.</summary>
        /// <returns>A String value.</returns>
        public string Data
        {
            get { return ((System.Xml.Linq.XProcessingInstruction)this._xobject).Data; }
            set { ((System.Xml.Linq.XProcessingInstruction)this._xobject).Data = value; }
        }

        /// <summary>Gets the node type for this node.</summary>
        /// <returns>The node type. For XProcessingInstruction nodes, this value is XmlNodeType.ProcessingInstruction.</returns>
        public override XmlNodeType NodeType
        {
            get { return (XmlNodeType)((System.Xml.Linq.XProcessingInstruction)_xobject).NodeType; }
        }

        /// <summary>Gets or sets the target application for this XProcessingInstruction.</summary>
        /// <returns>A String value that contains the name of the target application.</returns>
        public string Target
        {
            get { return ((System.Xml.Linq.XProcessingInstruction)this._xobject).Target; }
            set { ((System.Xml.Linq.XProcessingInstruction)this._xobject).Target = value; }
        }

        /// <summary>Writes this XProcessingInstruction to an XmlWriter.</summary>
        /// <exception cref="Exception">Unable to WriteTo for XmlWriter</exception>
        /// <param name="writer">An XmlWriter into which this method will write.</param>
        public override void WriteTo(XmlWriter writer)
        {
            try
            {
                if (writer == null)
                {
                    throw new ArgumentException("value cannot be null", "writer");
                }
                ((System.Xml.Linq.XProcessingInstruction)this._xobject).WriteTo(writer._writer);
            }
            catch (Exception exception)
            {
                throw exception.LogAndProcessException("Unable to WriteTo for XmlWriter");
            }
        }
    }
}
