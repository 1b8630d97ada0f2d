using System;
using System.Reflection;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Represents an element.
    /// </summary>
    public class XmlElement : XmlLinkedNode
    {
        internal XmlElement()
        {
        }
        internal XmlElement(System.Xml.XmlElement node)
        {
            _xmlnode = node;
        }
        /// <summary>
        /// Initializes a new instance of a XmlElement.
        /// </summary>
        protected internal XmlElement(string prefix, string localName, string namespaceUri,
            XmlDocument doc)
        {
            try
            {
                System.Type type = typeof(System.Xml.XmlElement);
                ConstructorInfo ctr =
                   type.GetConstructor(
                   BindingFlags.NonPublic | BindingFlags.Instance,
                   null,
                   new System.Type[] { typeof(string), typeof(string), typeof(string), typeof(System.Xml.XmlDocument) }, null);
                if (ctr != null)
                {
                    this._xmlnode = ((System.Xml.XmlElement)ctr.Invoke(new Object[] { prefix, localName, namespaceUri, doc._xmlnode }));
                }
                else
                {
                    throw new ArgumentException("Unable to create XmlElement with the string, string, string, XmlDocument");
                }
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlElement for '{0}, {1}, {2}, {3}", prefix, localName, namespaceUri, doc); }

        }

        /// <summary>
        ///  Gets the attributes for this node. 
        /// </summary>
        public override XmlAttributeCollection Attributes
        {
            get
            {
                System.Xml.XmlAttributeCollection col = _xmlnode.Attributes;
                if (col == null) return null;

                return new XmlAttributeCollection(col);
            }
        }
        /// <summary>
        ///  Returns a value indicating whether this node has any attributes. 
        /// </summary>
        public virtual bool HasAttributes
        {
            get
            {
                return ((System.Xml.XmlElement)_xmlnode).HasAttributes;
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
        ///  Gets or sets the markup representing just the children of the current node. 
        /// </summary>
        public override string InnerXml
        {
            get
            {
                return _xmlnode.InnerXml;
            }
            set
            {
                _xmlnode.InnerXml = value;
            }
        }
        /// <summary>
        /// Gets or sets a value that indicates whether the element is empty. 
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return ((System.Xml.XmlElement)_xmlnode).IsEmpty;
            }
            set
            {
                ((System.Xml.XmlElement)_xmlnode).IsEmpty = value;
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
        /// Gets the node immediately following this node. 
        /// </summary>
        public override XmlNode NextSibling
        {
            get
            {
                return XmlNode.RetrieveCorrectWrapper(_xmlnode.NextSibling);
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
        /// Gets the XmlDocument to which this node belongs. 
        /// </summary>
        public override XmlDocument OwnerDocument 
		{ 
			get
			{ 
			    return new XmlDocument(_xmlnode.OwnerDocument);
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
                _xmlnode.Prefix = value;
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
        ///  Creates a duplicate of this node.
        /// </summary>
        public override XmlNode CloneNode(bool deep)
        {

            return XmlNode.RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }
        /// <summary>
        ///  Returns the value of the specified attribute.
        /// </summary>
        public virtual string GetAttribute(string name)
        {
            return ((System.Xml.XmlElement)_xmlnode).GetAttribute(name);
        }

        /// <summary>
        ///  Returns the value of the attribute with the specified LocalName and NamespaceURI.
        /// </summary>
        public virtual string GetAttribute(string localName, string namespaceUri)
        {
            return ((System.Xml.XmlElement)_xmlnode).GetAttribute(localName, namespaceUri);
        }

        /// <summary>
        /// Returns the specified attribute in the form of an XmlAttribute node.
        /// </summary>
        public virtual XmlAttribute GetAttributeNode(string name)
        {
            System.Xml.XmlAttribute attr = ((System.Xml.XmlElement)_xmlnode).GetAttributeNode(name);
            if (attr == null)
            {
                return null;
            }

            return new XmlAttribute(attr);
        }

        /// <summary>
        /// Returns the XmlAttribute with the specified LocalName and NamespaceURI.
        /// </summary>
        public virtual XmlAttribute GetAttributeNode(string localName,string namespaceUri)
        {
            System.Xml.XmlAttribute attr = ((System.Xml.XmlElement)_xmlnode).GetAttributeNode(localName, namespaceUri);
            if (attr == null)
            {
                return null;
            }

            return new XmlAttribute(attr);
        }
        /// <summary>
        /// Determines whether the current node has the specified attribute. 
        /// </summary>
        public virtual bool HasAttribute(string name)
        {
            return ((System.Xml.XmlElement)_xmlnode).HasAttribute(name);
        }
        /// <summary>
        /// Returns a value indicating whether the current node has the specified attribute.
        /// </summary>
        public virtual bool HasAttribute(string localName, string namespaceUri)
        {
            return ((System.Xml.XmlElement)_xmlnode).HasAttribute(localName, namespaceUri);
        }
        /// <summary>
        ///  Removes all specified children nodes.
        /// </summary>
        public override void RemoveAll()
        {
            _xmlnode.RemoveAll();
        }
        /// <summary>
        /// Removes all specified attributes. 
        /// </summary>
        public virtual void RemoveAllAttributes()
        {
            ((System.Xml.XmlElement)_xmlnode).RemoveAllAttributes();
        }
        /// <summary>
        /// Removes the specified attribute.
        /// </summary>
        public virtual void RemoveAttribute(string name)
        {
            try
            {
                ((System.Xml.XmlElement)_xmlnode).RemoveAttribute(name);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to remove attribute " + name); }
        }
        /// <summary>
        /// Removes the specified attribute.
        /// </summary>
        public virtual void RemoveAttribute(string localName, string namespaceUri)
        {
            try
            {
                ((System.Xml.XmlElement)_xmlnode).RemoveAttribute(localName, namespaceUri);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to remove attribute"); }

        }
        /// <summary>
        /// Removes the attribute node at the specified index.
        /// </summary>
        public virtual XmlNode RemoveAttributeAt(int i)
        {
            return XmlNode.RetrieveCorrectWrapper(((System.Xml.XmlElement)_xmlnode).RemoveAttributeAt(i));
        }
        /// <summary>
        /// Removes the specified XmlAttribute.
        /// </summary>
        public virtual XmlAttribute RemoveAttributeNode(XmlAttribute oldAttr)
        {
            if (oldAttr == null)
            {
                return null;
            }

            System.Xml.XmlAttribute removed = ((System.Xml.XmlElement)_xmlnode).RemoveAttributeNode((System.Xml.XmlAttribute)oldAttr._xmlnode);
            return removed == null ? null : new XmlAttribute(removed);
        }
        /// <summary>
        /// Removes the XmlAttribute with the specified LocalName and NamespaceURI.

        /// </summary>
        public virtual XmlAttribute RemoveAttributeNode(string localName, string namespaceUri)
        {
            try
            {
                System.Xml.XmlAttribute removed = ((System.Xml.XmlElement)_xmlnode).RemoveAttributeNode(localName, namespaceUri);
                return removed == null ? null : new XmlAttribute(removed);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to remove attribute"); }
        }

        /// <summary>
        /// Sets the value of the specified attribute.
        /// </summary>
        public virtual void SetAttribute(string name, string value)
        {
            try
            {
                ((System.Xml.XmlElement)_xmlnode).SetAttribute(name, value);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to set the attribute"); }
        }
        /// <summary>
        /// Sets the value of the attribute with the specified LocalName and NamespaceURI.
        /// </summary>
        public virtual string SetAttribute(string localName, string namespaceUri,string value)
        {
            try
            {
                return ((System.Xml.XmlElement)_xmlnode).SetAttribute(localName, namespaceUri, value);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to set the attribute"); }
        }
        /// <summary>
        /// Adds the specified XmlAttribute
        /// </summary>
        public virtual XmlAttribute SetAttributeNode(XmlAttribute newAttr)
        {
            try
            {
                if (newAttr == null)
                {
                    throw new ArgumentNullException("newAttr", "Argument cannot be null");
                }

                return new XmlAttribute(((System.Xml.XmlElement)_xmlnode).SetAttributeNode((System.Xml.XmlAttribute)newAttr._xmlnode));
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to set the attribute"); }

        }
        /// <summary>
        /// Adds the specified XmlAttribute.
        /// </summary>
        public virtual XmlAttribute SetAttributeNode(string localName,string namespaceUri)
        {
            try
            {
                return new XmlAttribute(((System.Xml.XmlElement)_xmlnode).SetAttributeNode(localName, namespaceUri));
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to set the attribute"); }
        }

        /// <summary>
        ///  Saves all the children of the node to the specified XmlWriter.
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

        /// <summary>
        /// Returns an XmlNodeList containing a list of all descendant elements that match the specified name. 
        /// </summary>
        public virtual XmlNodeList GetElementsByTagName(string name)
        {
            return new XmlNodeList(((System.Xml.XmlElement)_xmlnode).GetElementsByTagName(name));
        }
        /// <summary>
        ///  Returns an XmlNodeList containing the list of all descendant elements that match the specified LocalName and NamespaceURI. 
        /// </summary>
        public virtual XmlNodeList GetElementsByTagName(string localName, string namespaceURI)
        {
            return new XmlNodeList(((System.Xml.XmlElement)_xmlnode).GetElementsByTagName(localName, namespaceURI));
        }
    }
}
