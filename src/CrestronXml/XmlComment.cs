using System;
using System.Reflection;
namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    ///  Represents the content of an XML comment.
    /// </summary>
    public class XmlComment : XmlCharacterData
    {
        internal XmlComment()
        {
        }
        internal XmlComment(System.Xml.XmlComment node)
        {
            _xmlnode = node;
        }
        /// <summary>
        /// Initializes a new instance of a XmlComment.
        /// </summary>
        protected internal XmlComment(string comment, XmlDocument doc)
        {
            try
            {
                System.Type type = typeof(System.Xml.XmlComment);
                ConstructorInfo ctr =
                   type.GetConstructor(
                   BindingFlags.NonPublic | BindingFlags.Instance,
                   null,
                   new System.Type[] { typeof(string), typeof(System.Xml.XmlDocument) }, null);
                if (ctr != null)
                {
                    this._xmlnode = ((System.Xml.XmlComment)ctr.Invoke(new Object[] { comment, doc._xmlnode }));
                }
                else
                {
                    throw new ArgumentException("Unable to create XmlComment with the string, XmlDocument");
                }
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to create XmlComment for '{0}, {1}", comment, doc); }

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
        /// Creates a duplicate of this node. 
        /// </summary>
        public override XmlNode CloneNode(bool deep)
        {

            return XmlNode.RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }
        /// <summary>
        /// Saves all the children of the node specified to the Xml file.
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
        /// Saves the existing node to the Xml file.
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
