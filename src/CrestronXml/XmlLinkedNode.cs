using System.Xml;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Gets the node immediately preceding or following this node.
    /// </summary>
    public class XmlLinkedNode : XmlNode
    {
        internal XmlLinkedNode()
        { }
        internal XmlLinkedNode(System.Xml.XmlLinkedNode node)
        {
            _xmlnode = node;
        }
        #region Properties

        /// <summary>
        /// Gets the node immediately following this node.
        /// </summary>
        public override XmlNode NextSibling
        {
            get { return RetrieveCorrectWrapper(_xmlnode.NextSibling); }
        }

        /// <summary>
        /// Gets the node immediately preceding this node.
        /// </summary>
        public override XmlNode PreviousSibling
        {
            get { return RetrieveCorrectWrapper(_xmlnode.PreviousSibling); }
        }
		#endregion
    }
}
