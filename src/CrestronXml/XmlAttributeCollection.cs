using System;
using System.Collections;
using System.Xml;
namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// A collection of XmlAttribute objects that can be accessed by name or index.
    /// </summary>
    public class XmlAttributeCollection : XmlNamedNodeMap, ICollection
    {
        internal XmlAttributeCollection()
        { }
        internal XmlAttributeCollection(System.Xml.XmlAttributeCollection nodeAttributeCollection)
            :base (nodeAttributeCollection)
        {}
        #region Methods

        /// <summary>
        /// Adds the specified node to the end of this XmlAttributeCollection.
        /// </summary>
        /// <param name="node">The XmlAttribute to add.</param>
        /// <returns>
        /// The node added.
        /// </returns>
        public XmlAttribute Append(XmlAttribute node)
        {
            try
            {
                if (node == null)
                {
                    throw new System.NullReferenceException("node");
                }
                System.Xml.XmlAttribute _xmlAttr = ((System.Xml.XmlAttributeCollection)_xmlnodemap).Append((System.Xml.XmlAttribute)node._xmlnode);
                if (_xmlAttr == null)
                    return null;

                return new XmlAttribute(_xmlAttr);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to append node");
            }
        }

        /// <summary>
        /// Copies the entire XmlAttributeCollection to a compatible one-dimensional Array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the values copied from the XmlAttributeCollection.</param>
        /// <param name="index">The index in array where copying begins.</param>
        public void CopyTo(XmlAttribute[] array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (index < 0 || index >= array.Length)
            {
                throw new ArgumentOutOfRangeException("array");
            }
            System.Xml.XmlAttribute[] tmpArray = new System.Xml.XmlAttribute[array.Length];
            ((System.Xml.XmlAttributeCollection)_xmlnodemap).CopyTo(tmpArray, index);
            for (int i = index; i < index + Count; i++)
            {
                if (tmpArray[i] != null)
                {
                    array[i] = new XmlAttribute(tmpArray[i]);
                }
                else
                {
                    array[i] = null;
                }
            }
        }
        /// <summary>
        /// Inserts the specified node immediately after the specified reference node.
        /// </summary>
        /// <param name="newNode">The XmlAttribute node to insert</param>
        /// <param name="refNode">The XmlAttribute node to insert after</param>
        /// <returns>The node being inserted.</returns>
        public XmlAttribute InsertAfter(XmlAttribute newNode, XmlAttribute refNode)
        {
            try
            {

                System.Xml.XmlAttribute xmlNewNode = newNode != null ? (System.Xml.XmlAttribute)newNode._xmlnode : null;
                System.Xml.XmlAttribute xmlRefNode = refNode != null ? (System.Xml.XmlAttribute)refNode._xmlnode : null;

                System.Xml.XmlAttribute _xmlAttr = ((System.Xml.XmlAttributeCollection)_xmlnodemap).InsertAfter(xmlNewNode, xmlRefNode);
                if (_xmlAttr == null)
                    return null;

                return new XmlAttribute(_xmlAttr);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to insert node");
            }
        }

        /// <summary>
        /// Inserts the specified node immediately before the specified reference node.
        /// </summary>
        /// <param name="newNode">The XmlAttribute node to insert</param>
        /// <param name="refNode">The XmlAttribute node to insert before</param>
        /// <returns>The node being inserted.</returns>
        public XmlAttribute InsertBefore(XmlAttribute newNode, XmlAttribute refNode)
        {
            try
            {
                System.Xml.XmlAttribute xmlNewNode = newNode != null ? (System.Xml.XmlAttribute)newNode._xmlnode : null;
                System.Xml.XmlAttribute xmlRefNode = refNode != null ? (System.Xml.XmlAttribute)refNode._xmlnode : null;

                System.Xml.XmlAttribute _xmlAttr = ((System.Xml.XmlAttributeCollection)_xmlnodemap).InsertBefore(xmlNewNode, xmlRefNode);
                if (_xmlAttr == null)
                    return null;

                return new XmlAttribute(_xmlAttr);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to insert node");
            }
        }

        /// <summary>
        /// Adds the specified node to the beginning of the XmlAttributeCollection.
        /// </summary>
        /// <param name="node">The XmlAttribute to add.</param>
        /// <returns>The node added.</returns>
        public XmlAttribute Prepend(XmlAttribute node)
        {
            try
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }
                System.Xml.XmlAttribute _xmlAttr = ((System.Xml.XmlAttributeCollection)_xmlnodemap).Prepend((System.Xml.XmlAttribute)node._xmlnode);
                if (_xmlAttr == null)
                    return null;

                return new XmlAttribute(_xmlAttr);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to prepend node");
                
            }
        }

        /// <summary>
        /// Removes the specified XmlAttribute node.
        /// </summary>
        /// <param name="node">The XmlAttribute node to remove.</param>
        /// <returns>The node removed, or null if node is null.</returns>
        public XmlAttribute Remove(XmlAttribute node)
        { 
            try
            {
                if (node == null) { return null; }
                return new XmlAttribute(((System.Xml.XmlAttributeCollection)_xmlnodemap).Remove((System.Xml.XmlAttribute)node._xmlnode));
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to remove node");
                
            }

        }
        
        /// <summary>
        /// Removes all XmlAttribute nodes
        /// </summary>
        public void RemoveAll()
        {
            ((System.Xml.XmlAttributeCollection)_xmlnodemap).RemoveAll();
        }

        /// <summary>
        /// Removes the XmlAttribute at the specified index.
        /// </summary>
        /// <param name="i">
        /// The index of the node to remove.
        /// </param>
        /// <returns>The node removed.</returns>
        public XmlAttribute RemoveAt(int i)
        {
            return new XmlAttribute(((System.Xml.XmlAttributeCollection)_xmlnodemap).RemoveAt(i));
        }
      
         /// <summary>
        /// Adds a node using its Name property.
        /// </summary>
        /// <param name="node">A XmlNode to store in this XmlNamedNodeMap.</param>
        /// <returns>If the node replaces an existing node with the same
        /// name, the old node is returned; otherwise, the added node.</returns>
        /// <remarks>
        /// <para>
        /// The XmlNode to store. If a node with that name is already present
        /// in the map, it is replaced by the new one. 
        /// </para>
        /// </remarks>
		public override XmlNode SetNamedItem(XmlNode node)
		{

            try
            {
                if (node == null)
                {
                    throw new System.NullReferenceException("node");
                }
                return XmlNode.RetrieveCorrectWrapper(_xmlnodemap.SetNamedItem(node._xmlnode));
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to set named item");
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the XmlAttribute at the specified index.
        /// </summary>
		public XmlAttribute this[int i]
		{
			get
			{
				return new XmlAttribute((System.Xml.XmlAttribute)_xmlnodemap.Item(i));
			}
		}

        /// <summary>
        /// Gets the XmlAttribute with the specified Name.
        /// </summary>
		public XmlAttribute this[string name]
		{
			get
			{
				return (XmlAttribute)XmlNode.RetrieveCorrectWrapper(_xmlnodemap.GetNamedItem(name));
			}
		}

        /// <summary>
        /// Gets the XmlAttribute with the specified LocalName and NamespaceURI.
        /// </summary>
		public XmlAttribute this[string localName, string namespaceUri]
		{
			get
			{
				return (XmlAttribute)XmlNode.RetrieveCorrectWrapper(_xmlnodemap.GetNamedItem(localName, namespaceUri));
			}
		}

        #endregion

        #region ICollection Implementation

        /// <summary>
        /// Copies the entire XmlNamedNodeMap to a compatible one-dimensional 
        /// Array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional Array that is the destination of the values
        /// copied from the XmlAttributeCollection.
        /// </param>
        /// <param name="index">
        /// The index in array where copying begins.
        /// </param>
        void ICollection.CopyTo(System.Array array, int index)
        {
            ((ICollection)_xmlnodemap).CopyTo(array, index);
        }

        /// <summary>
        /// Gets the number of XmlNode objects in the XmlNamedNodeMap.
        /// </summary>
        int ICollection.Count
        {
            get { return ((ICollection)_xmlnodemap).Count; }
        }
        
        /// <summary>
        /// Gets a value indicating whether access to the XmlNamedNodeMap 
        /// is synchronized (thread-safe).
        /// </summary>
        bool ICollection.IsSynchronized
        {
            get { return ((ICollection)_xmlnodemap).IsSynchronized; }
        }

        /// <summary>
        ///  Gets an object that can be used to synchronize access to the
        /// XmlNamedNodeMap.
        /// </summary>
        object ICollection.SyncRoot
        {
            get { return ((ICollection)_xmlnodemap).SyncRoot; }
        }
        #endregion
    }
}
