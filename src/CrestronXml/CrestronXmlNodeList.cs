using System.Collections;
using System.Xml;


namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Represents an ordered collection of nodes.
    /// </summary>
    public class XmlNodeList : IEnumerable
    {
        internal System.Xml.XmlNodeList _xmlnodelist;
        internal XmlNodeList(System.Xml.XmlNodeList list)
        {
            _xmlnodelist = list;
        }

        /// <summary>
        /// Initializes a new instance of a XmlNodeList.
        /// </summary>
        protected XmlNodeList()
        {
        }


        /// <summary>
        ///  Gets the XmlNode for the item specified by the index.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("ItemOf")]
        public virtual XmlNode this[int i]
        {
            get
            {
                return XmlNode.RetrieveCorrectWrapper(_xmlnodelist[i]);
            }

        }
        /// <summary>
        /// Gets the number of nodes in the XmlNodeList. 
        /// </summary>
        public int Count
        {
            get
            {
                return _xmlnodelist.Count;
            }
        }

        /// <summary>
        /// Retrieves the node with the specified index in the collection.
        /// </summary>
        public XmlNode Item(int index)
        {
            return XmlNode.RetrieveCorrectWrapper(_xmlnodelist.Item(index));
        }
        /// <summary>
        /// Retrieves an IEnumerator object that can iterate through the nodes.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new XmlNodeListEnumerator(_xmlnodelist.GetEnumerator());
        }


    }

    internal class XmlNodeListEnumerator : IEnumerator
    {
        IEnumerator _enumerator;

        public XmlNodeListEnumerator(IEnumerator e)
        {
            this._enumerator = e;
        }




        public object Current
        {
            get
            {
                return XmlNode.RetrieveCorrectWrapper((System.Xml.XmlNode)_enumerator.Current);
            }
        }

        public bool MoveNext()
        {
            return _enumerator.MoveNext();
        }

        public void Reset()
        {
            _enumerator.Reset();
        }
    }
}
