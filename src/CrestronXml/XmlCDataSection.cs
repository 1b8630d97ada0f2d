using System;
using System.Reflection;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Represents a CDATA section.
    /// </summary>
    public class XmlCDataSection : XmlCharacterData
    {
        internal XmlCDataSection()
        {
        }
        internal XmlCDataSection(System.Xml.XmlCDataSection node)
        {
            _xmlnode =node;
        }
        /// <summary>
        /// Initializes a new instance of a XmlCDataSection.
        /// </summary>
        protected internal XmlCDataSection(string data, XmlDocument doc)
        {
            try
            {
                System.Type type=typeof(System.Xml.XmlCDataSection);
                ConstructorInfo ctr=
                   type.GetConstructor(
                   BindingFlags.NonPublic | BindingFlags.Instance, 
                   null,
                   new System.Type[] { typeof(string),typeof(System.Xml.XmlDocument) }, null);
                if (ctr != null) 
                {
                    this._xmlnode = ((System.Xml.XmlCDataSection)ctr.Invoke(new Object[] { data,doc._xmlnode }));
                }
                else 
                {
                    throw new ArgumentException("Unable to create XmlCDataSection with the string, XmlDocument");
                }
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlCDataSection for '{0}, {1}", data, doc); }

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
        /// Gets the qualified name of the node. 
        /// </summary>
        public override string Name 
	{ 
		get
		{ 
		  return _xmlnode.Name;
		} 
	}
        /// <summary>
        /// Gets the type of the current node. 
        /// </summary>
        public override XmlNodeType NodeType 
	{ 
		get
		{ 
		  return (XmlNodeType)_xmlnode.NodeType;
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
        /// Creates a duplicate of this node. 
        /// </summary>
        public override XmlNode CloneNode(bool deep)
        {

            return XmlNode.RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }


        /// <summary>
        /// Saves all the children of the node to the specified XmlWriter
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
