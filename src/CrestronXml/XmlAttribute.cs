using System;
using System.Reflection;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    ///  Specifies attributes for elements. 
    /// </summary>
    public class XmlAttribute : XmlNode
    {
        /// <summary>
        ///  Creates a new instance of the XmlAttribute class.
        ///  </summary>
        internal XmlAttribute()
        {
        }
        internal XmlAttribute(System.Xml.XmlAttribute node)
        {
            _xmlnode = node;
        }
        /// <summary>
        /// Initializes a new instance of an XmlAttribute.
        /// </summary>
        protected internal XmlAttribute(string prefix, string localName, string namespaceUri, XmlDocument doc)
        {
            try
            {
                System.Type type = typeof(System.Xml.XmlAttribute);
                ConstructorInfo ctr =
                   type.GetConstructor(
                   BindingFlags.NonPublic | BindingFlags.Instance,
                   null,
                   new System.Type[] { typeof(string), typeof(string), typeof(string), typeof(System.Xml.XmlDocument) }, null);
                if (ctr != null)
                {
                    this._xmlnode = ((System.Xml.XmlAttribute)ctr.Invoke(new Object[] { prefix, localName, namespaceUri, doc._xmlnode }));
                }
                else
                {
                    throw new ArgumentException("Unable to create XmlAttribute with the string, string, string, XmlDocument");
                }
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlAttribute for '{0}, {1}, {2}, {3}", prefix, localName, namespaceUri, doc); }
        }

        /// <summary>
        /// Gets the base Uniform Resource Identifier (URI) of the node. 
        /// </summary>
        public override string BaseURI 
	{ 
		get
		{ 
		  return _xmlnode.BaseURI;
		} 
	}
        /// <summary>
        /// Gets or sets the concatenated values of the node and all of its child nodes. 
        /// </summary>
        public override string InnerText
        {
            set
            {
                _xmlnode.InnerText = value;
            }
        }
        /// <summary>
        /// Gets or sets the markup representing just the children of the node. 
        /// </summary>
        public override string InnerXml
        {
            set
            {
                try
                {
                    _xmlnode.InnerXml = value;
                }
                catch (Exception e) { throw e.LogAndProcessException("Unable to set InnerXml"); }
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
        ///  Gets the namespace URI of this node.
        /// </summary>
        public override string NamespaceURI 
	{ 
		get
		{ 
		  return _xmlnode.NamespaceURI;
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
        /// Gets the document to which this node belongs. 
        /// </summary>
        public override XmlDocument OwnerDocument 
		{ 
			get
			{ 
			  return new XmlDocument(_xmlnode.OwnerDocument);
			} 
		}
        /// <summary>
        ///  Gets the XmlElement to which the attribute belongs. 
        /// </summary>
        public virtual XmlElement OwnerElement 
	{ 
		get
		{ 
			return new XmlElement(((System.Xml.XmlAttribute)_xmlnode).OwnerElement);
		} 
	}
        /// <summary>
        /// Gets the parent of this node (for nodes that can have parents). 
        /// </summary>
        public override XmlNode ParentNode
        {
            get
            {
                return XmlNode.RetrieveCorrectWrapper(_xmlnode.ParentNode);
            }
        }
        /// <summary>
        /// Gets or sets the namespace prefix of this node. 
        /// </summary>
        public override string Prefix
        {
            get 
            { 
                return _xmlnode.Prefix;
            }
            set
            {
                try
                {
                    _xmlnode.Prefix = value;
                }
                catch (Exception e) { throw e.LogAndProcessException("Unable to set Prefix"); } 
            }
        }
        internal System.Xml.Schema.IXmlSchemaInfo SchemaInfo
        {
            get
            {
                return _xmlnode.SchemaInfo;

            }
        }
        /// <summary>
        /// Gets a value indicating whether the value of the attribute was explicitly set. 
        /// </summary>
        public virtual bool Specified
        {
            get
            {
                return ((System.Xml.XmlAttribute)_xmlnode).Specified;
            }
        }
        /// <summary>
        ///  Gets or sets the value of the node. 
        /// </summary>
        public override string Value
        {
            get
            {
                return _xmlnode.Value;
            }
            set
            {
                _xmlnode.Value = value;
            }
        }
        /// <summary>
        ///  Adds the specified node to then end of the list of child nodes, of this node.  
        /// </summary>
        public override XmlNode AppendChild(XmlNode newChild)
        {
            try
            {
                if (newChild == null)
                {
                    throw new ArgumentNullException("newChild", "Value cannot be null");
                }

                return XmlNode.RetrieveCorrectWrapper(_xmlnode.AppendChild(newChild._xmlnode));
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to append the new child XmlNode '{0}'", newChild); }
        }
        /// <summary>
        ///  Creates a duplicate of this node. 
        /// </summary>
        public override XmlNode CloneNode(bool deep)
        {

            return XmlNode.RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }
        /// <summary>
        /// Inserts the specified node immediately after the specified reference node.
        /// </summary>
        public override XmlNode InsertAfter(XmlNode newChild, XmlNode refChild)
        {
            try
            {
                if (newChild == null)
                {
                    throw new ArgumentNullException("newChild", "Value cannot be null");
                }
                if (refChild == null)
                {
                    throw new ArgumentNullException("refChild", "Value cannot be null");
                }

                return XmlNode.RetrieveCorrectWrapper(_xmlnode.InsertAfter(newChild._xmlnode, refChild._xmlnode));
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to insert the new XmlNode '{0}' after XmlNode '{1}'", newChild, refChild); }
        }
        /// <summary>
        ///  Inserts the specified node immediately before the specified reference node.
        /// </summary>
        public override XmlNode InsertBefore(XmlNode newChild, XmlNode refChild)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnode.InsertBefore(newChild._xmlnode, refChild._xmlnode));
        }
        /// <summary>
        ///  Adds the specified node to the beginning of the list of child nodes, for this node. 
        /// </summary>
        public override XmlNode PrependChild(XmlNode newChild)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnode.PrependChild(newChild._xmlnode));
        }
        /// <summary>
        /// Removes specified child node.
        /// </summary>
        public override XmlNode RemoveChild(XmlNode oldChild)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnode.RemoveChild(oldChild._xmlnode));
        }
        /// <summary>
        ///  Replaces the child node oldChild with newChild node. 
        /// </summary>
        public override XmlNode ReplaceChild(XmlNode newChild, XmlNode oldChild)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnode.ReplaceChild(newChild._xmlnode, oldChild._xmlnode));
        }
        /// <summary>
        ///  Saves all the children nodes, of the attribute node specified to a file.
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
        /// Saves the existing node to an XmlWriter.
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
