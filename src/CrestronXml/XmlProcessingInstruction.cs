using System;
using System.Reflection;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Represents the Processing Instruction node.

    /// </summary>
    public class XmlProcessingInstruction : XmlLinkedNode
    {
        /// <summary>
        ///  Creates a new instance of the XmlProcessingInstruction class.
        /// </summary>
        internal XmlProcessingInstruction()
        {
        }
        internal XmlProcessingInstruction(System.Xml.XmlProcessingInstruction node)
        {
            _xmlnode = node;
        }
        /// <summary>
        /// Initializes a new instance of a XmlProcessingInstruction.
        /// </summary>
        /// <param name='target'>
        /// The XML processing instruction target. 
        /// </param>
        /// <param name='data'>
        /// The XML processing instruction data. 
        /// </param>
        /// <param name='doc'>
        /// The XmlDocument that belongs to this XmlProcessingInstruction. 
        /// </param>
        /// 
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.AppendChild"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.BaseURI"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.ChildNodes"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.CloneNode"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.FirstChild"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.HasChildNodes"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.InnerText"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.InnerXml"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.InsertAfter"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.InsertBefore"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.IsReadOnly"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.Item(System.String)"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.Item(System.String,System.String)"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.LastChild"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.LocalName"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.Name"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.NamespaceURI"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.NextSibling"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.NodeType"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.OwnerDocument"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.ParentNode"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.Prefix"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.PreviousSibling"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.PrependChild"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.RemoveAll"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.RemoveChild"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.ReplaceChild"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.SelectNodes(System.String)"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.SelectNodes(System.String,Crestron.SimplSharp.CrestronXml.XmlNamespaceManager)"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.SelectSingleNode(System.String)"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.SelectSingleNode(System.String,Crestron.SimplSharp.CrestronXml.XmlNamespaceManager)"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.Value"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.WriteContentTo"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNode.WriteTo"/>
        /// <seealso cref="Crestron.SimplSharp.CrestronXml.XmlNodeType.ProcessingInstruction"/>
        protected internal XmlProcessingInstruction(string target, string data, XmlDocument doc)
        {
            try
            {
                System.Type type = typeof(System.Xml.XmlProcessingInstruction);
                ConstructorInfo ctr =
                   type.GetConstructor(
                   BindingFlags.NonPublic | BindingFlags.Instance,
                   null,
                   new System.Type[] { typeof(string), typeof(string), typeof(System.Xml.XmlDocument) }, null);
                if (ctr != null)
                {
                    this._xmlnode = ((System.Xml.XmlProcessingInstruction)ctr.Invoke(new Object[] { target, data, doc._xmlnode }));
                }
                else
                {
                    throw new ArgumentException("Unable to create XmlProcessingInstruction with the string, string, XmlDocument");
                }
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlProcessingInstruction for '{0}, {1}, {2}", target, data, doc); }

        }

        /// <summary>
        ///  Gets or sets the content of the XmlProcessingInstruction 
        /// </summary>
        public string Data
        {
            get
            {
                return ((System.Xml.XmlProcessingInstruction)_xmlnode).Data;
            }
            set
            {
                ((System.Xml.XmlProcessingInstruction)_xmlnode).Data = value;
            }
        }

        /// <summary>
        ///  Gets or sets the concatenated values of the node and all of its child nodes. 
        /// </summary>
        public override string InnerText
        {
            get
            {
                return _xmlnode.InnerText;
            }
            set
            {
                _xmlnode.InnerText = value;
            }
        }
        /// <summary>
        ///  Gets the local name of the node.
        /// </summary>
        public override string LocalName 
	{ 
		get
		{ 
		  return _xmlnode.LocalName;
		} 
	}
        /// <summary>
        ///  Gets the qualified name of the node. 
        /// </summary>
        public override string Name 
	{ 
		get
		{ 
		  return _xmlnode.Name;
		} 
	}
        /// <summary>
        ///  Gets the type of the current node.
        /// </summary>
        public override XmlNodeType NodeType 
	{ 
		get
		{ 
		  return (XmlNodeType)_xmlnode.NodeType;
		} 
	}

        /// <summary>
        ///  Gets the target of the XmlProcessingInstruction 
        /// </summary>
        public string Target
        {
            get
            {
                return ((System.Xml.XmlProcessingInstruction)_xmlnode).Target;
            }
        }
        /// <summary>
        ///  Gets the value of the node. 
        /// </summary>
        public override string Value
        {
            get
            {
                return _xmlnode.Value;
            }
        }


        /// <summary>
        ///  Creates a duplicate of this node. 
        /// </summary>
        public override XmlNode CloneNode(bool deep)
        {

            return XmlNode.RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }

        /// <summary>
        ///  Saves all the children of the node to the specified XmlWriter
        /// </summary>
        public override void WriteContentTo(XmlWriter w)
        {
            try
            {
                if (w == null)
                {
                    throw new ArgumentNullException("w", "value cannot be null");
                }

                _xmlnode.WriteContentTo(w._writer);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to write to the XmlWriter"); }
        }
        /// <summary>
        /// Saves the existing node to an XML file. 
        /// </summary>
        public override void WriteTo(XmlWriter w)
        {
            try
            {
                if (w == null)
                {
                    throw new ArgumentNullException("w", "value cannot be null");
                }

                _xmlnode.WriteTo(w._writer);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to write to the XmlWriter"); }
        }
    }
}
