using System;
using System.Xml;
namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// A document order tree fragment with respect to its container node.
    /// </summary>
    public class XmlDocumentFragment : XmlNode
    {
        internal XmlDocumentFragment()
        { }
        internal XmlDocumentFragment(System.Xml.XmlDocumentFragment documentFragment)
        {
            _xmlnode = documentFragment;
        }
        #region Methods

        /// <summary>
        /// Creates a duplicate of this node.
        /// </summary>
        /// <param name="deep">
        /// true to recursively clone the subtree under the specified node; false to clone only the node itself.
        /// </param>
        /// <returns>
        /// The cloned node.
        /// </returns>
        public override XmlNode CloneNode(bool deep)
        {
            return RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }

        /// <summary>
        /// Saves all the children of the node to the specified XmlWriter.
        /// </summary>
        /// <param name="w">
        /// The XmlWriter object to which you want to save.
        /// </param>
        public override void WriteContentTo(XmlWriter w)
        {
            try
            {
                if (w == null) { throw new ArgumentNullException("w"); }

                _xmlnode.WriteContentTo(w._writer);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        /// <summary>
        /// Saves the node to the specified XmlWriter.
        /// </summary>
        /// <param name="w">
        /// The XmlWriter to which you want to save.
        /// </param>
        public override void WriteTo(XmlWriter w)
        {
            try
            {
                if (w == null) { throw new ArgumentNullException("w"); }

                _xmlnode.WriteTo(w._writer);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        #endregion

            #region  Properties

        /// <summary>
        /// Gets or sets the markup representing the children of the current node.
        /// </summary>
        /// <returns>
        /// The markup of the children of the current node.
        /// </returns>
        public override string InnerXml
        {
            set
            {
                try
                {
                    _xmlnode.InnerXml = value;
                }
                catch (Exception ex)
                {
                    throw ex.LogAndProcessException("Unable to set InnerXml"); 
                }
            }
            get
			{ return _xmlnode.InnerXml; }
				
		}

        /// <summary>
        /// Gets the name of the current node without the namespace prefix.
        /// </summary>
        public override string LocalName
        {
            get { return _xmlnode.LocalName; }
        }

        /// <summary>
        /// Gets the qualified name of the node.
        /// </summary>		
        public override string Name
        {
            get { return _xmlnode.Name; }
        }
        
        /// <summary>
        /// Gets the type of the current node.
        /// </summary>
        public override XmlNodeType NodeType
        {
            get { return (XmlNodeType)_xmlnode.NodeType; }
        }

        /// <summary>
        /// Gets the XmlDocument to which the current node belongs.
        /// </summary>
        public override XmlDocument OwnerDocument
        {
            get
            {
                if (_xmlnode.OwnerDocument == null)
                { return null; }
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
                if (_xmlnode.ParentNode == null)
                { return null; }
                return RetrieveCorrectWrapper(_xmlnode.ParentNode);
            }
        }

		#endregion
    }
}
