using System.Collections;
using System.Xml;
namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Represents a collection of nodes that can be accessed by name or index.
    /// </summary>
    public class XmlNamedNodeMap : IEnumerable
    {
        internal System.Xml.XmlNamedNodeMap _xmlnodemap;
        internal XmlNamedNodeMap()
        { }
        internal XmlNamedNodeMap(System.Xml.XmlNamedNodeMap nodemap)
        {
            _xmlnodemap = nodemap;
        }
        #region Methods

        /// <summary>
        /// Returns an enumerator over the nodes of the XmlNamedNodeMap.
        /// </summary>
        /// <returns>
        /// IEnumerator
        /// </returns>
        public virtual IEnumerator GetEnumerator()
        {
            return new XmlNodeListEnumerator(_xmlnodemap.GetEnumerator());
        }

        /// <summary>
        /// Gets an item in the collection.
        /// </summary>
        /// <param name="name"> The name of the node.</param>
        /// <returns>
        /// The specified item.
        /// </returns>
        public virtual XmlNode GetNamedItem(string name)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnodemap.GetNamedItem(name));
        }

        /// <summary>
        /// Gets an item in the collection.
        /// </summary>
        /// <param name="localName"> The local name of the node.</param>
        /// <param name="namespaceUri"> The namespace URI of the node.</param>
        /// <returns>
        /// The specified item.
        /// </returns>
        public virtual XmlNode GetNamedItem(string localName, string namespaceUri)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnodemap.GetNamedItem(localName, namespaceUri));
        }

        /// <summary>
        /// Retrieves the node at the specified index in the XmlNamedNodeMap.
        /// </summary>
        /// <param name="index"> The index of the node.</param>
        /// <returns>
        /// The node at the specified index.
        /// </returns>
        public virtual XmlNode Item(int index)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnodemap.Item(index));
        }

        /// <summary>
        /// Removes the node with the specified name.
        /// </summary>
        /// <param name="name"> The name of the node.</param>
        /// <returns>
        /// The removed node.
        /// </returns>
        public virtual XmlNode RemoveNamedItem(string name)
        {
            return XmlNode.RetrieveCorrectWrapper( _xmlnodemap.RemoveNamedItem(name));
        }

        /// <summary>
        /// Removes the node with the specified name.
        /// </summary>
        /// <param name="localName"> The local name of the node.</param>
        /// <param name="namespaceUri"> The namespace URI of the node.</param>
        /// <returns>
        /// The removed node.
        /// </returns>
        public virtual XmlNode RemoveNamedItem(string localName, string namespaceUri)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnodemap.RemoveNamedItem(localName, namespaceUri));
        }

        /// <summary>
        /// Adds a node using its Name property.
        /// </summary>
        /// <param name="node">A XmlNode to store in this XmlNamedNodeMap.</param>
        /// <returns>If the node replaces an existing node with the same
        /// name, the old node is returned; otherwise, null.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The XmlNode to store. If a node with that name is already present
        /// in the map, it is replaced by the new one. 
        /// </para>
        /// </remarks>
        public virtual XmlNode SetNamedItem(XmlNode node)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnodemap.SetNamedItem(node._xmlnode));
        }
        #endregion

        #region Properties
       
        /// <summary>
        /// Gets the number of XmlNode objects in the XmlNamedNodeMap.
        /// </summary>
        /// <returns>
        /// The number of nodes in the collection.
        /// </returns>
        public virtual int Count
        { get { return _xmlnodemap.Count; } }
        #endregion
    }
}
