using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.CrestronXml;
using XmlReader = Crestron.SimplSharp.CrestronXml.XmlReader;

namespace Crestron.SimplSharp.CrestronXmlLinq
{

    /// <summary>
    /// Mono Implementation of the XText Class
    /// </summary>
    public class XText : XNode
    {
        /// <summary>
        /// Used by Mono when the XText overriden to allow multiple constructors.
        /// </summary>
        internal XText()
        {
        }

        /// <summary>
        /// Internal constructor that is called by derived types to create a clone of the underlying system type
        /// per new SIMPL rules to not use the underlying types.
        /// </summary>
        /// <param name="tx"> xtext clone of the underlying system type</param>
        internal XText(System.Xml.Linq.XText tx)
        {
            _xobject = tx;
        }

        /// <summary>
        /// Create a new XText using the supplied string.
        /// </summary>
        /// <param name="value">string to make into XText</param>
        /// <example>XText = new XText(command);</example>
        public XText(string value)
        {
            try
            {
                _xobject = new System.Xml.Linq.XText(value);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to create an xmlReaderSettings obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Create a new XText from another XText
        /// </summary>
        /// <param name="other">XText to clone</param>
        /// <example>XText = new XText(xTextOther);</example>
        public XText(XText other)
        {
            try
            {
                if (other == null)
                    throw new System.ArgumentException($"value cannot be null", nameof(other));
                _xobject = new System.Xml.Linq.XText(((System.Xml.Linq.XText)other._xobject));
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to create an xmlReaderSettings obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Node Value
        /// </summary>
        /// <example>Debug.Console(2, "Node Value: {0}", xText.Value);</example>
        public string Value
        {
            get { return ((System.Xml.Linq.XText)_xobject).Value; }
            set { ((System.Xml.Linq.XText)_xobject).Value = value; }
        }

        /// <summary>
        /// Returns a collection of annotations of the specified type for this System.Xml.Linq.XObject.
        /// </summary>
        /// <param name="type">type to search for</param>
        /// <returns></returns>
        public new IEnumerable<object> Annotations(System.Type type)
        {
            return ((System.Xml.Linq.XText)_xobject).Annotations(type);
        }

        /// <summary>
        /// SimplSharp Helper to create an XmlReader for this XText
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        /// <example>XmlReader _reader = _xTextDoc.CreateReader(fs);</example>
        public XmlReader CreateReader(FileStream fs)
        {
            return new XmlReader(fs);
        }

        /// <summary>
        /// Gets the owner XDocument of a node or attribute.
        /// </summary>
        /// <example>Debug.Console(2, "XDocument: {0}", xText.Document.ToString());</example>
        public override XDocument Document
        {
            get { return new XDocument(((System.Xml.Linq.XText)_xobject).Document); }

        }
    }
}
