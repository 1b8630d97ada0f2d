using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Crestron.SimplSharp.CrestronXml;
using Enumerable = System.Linq.Enumerable;
using IEnumerable = System.Collections.IEnumerable;
using XmlNodeType = System.Xml.XmlNodeType;
using XmlReader = Crestron.SimplSharp.CrestronXml.XmlReader;


namespace Crestron.SimplSharp.CrestronXmlLinq
{
    /// <summary>
    /// SSMono Implementation of the XNode
    /// </summary>
    public class XNode : XObject
    {
        /// <summary>
        /// SSMono implementation of the XNode Class
        /// </summary>
        public XNode()
        {

        }


        /// <summary>
        /// SIMPL+Support attribute
        /// </summary>
        /// <example>Debug.Console(2, "Base URI: {0}", _node.BaseUri);</example>
        public override string BaseUri
        {
            get { return _xobject.BaseUri; }

        }

        /// <summary>
        /// SimplSharp Helper to produce the type of node and return into Simpl+
        /// </summary>
        /// <example>Debug.Console(2, "NodeType: {0}", _node.NodeType);</example>
        public override Crestron.SimplSharp.CrestronXml.XmlNodeType NodeType
        {
            get { return (Crestron.SimplSharp.CrestronXml.XmlNodeType)_xobject.NodeType; }

        }

        /// <summary>
        /// SIMPL+Support attribute
        /// </summary>
        /// <example>Debug.Console(2, "NextNode: {0}", _node.NextNode);</example>
        public XNode NextNode
        {
            get
            {
                var nextNode = ((System.Xml.Linq.XNode)_xobject).NextNode;
                return RetrieveCorrectWrapper(nextNode);
            }
        }

        /// <summary>
        /// SIMPL+Support attribute
        /// </summary>
        /// <example>Debug.Console(2, "PreviousNode: {0}", _node.PreviousNode);</example>
        public XNode PreviousNode
        {
            get
            {
                var previousNode = ((System.Xml.Linq.XNode)_xobject).PreviousNode;
                return RetrieveCorrectWrapper(previousNode);
            }
        }

        /// <summary>
        /// SimplSharp Helper to get the Document
        /// </summary>
        /// <example>Debug.Console(2, "Document: {0}", _node.Document);</example>
        public override XDocument Document
        {
            get
            {
                var newDocument = ((System.Xml.Linq.XNode)_xobject).Document;
                return newDocument == null ? null : new XDocument(((System.Xml.Linq.XNode)_xobject).Document);
            }

        }

        /// <summary>
        /// SimplSharp Helper to get the Parent
        /// </summary>
        /// <example>Debug.Console(2, "Parent: {0}", _node.Parent);</example>
        public override XElement Parent
        {
            get
            {
                var deepParent = ((System.Xml.Linq.XNode)_xobject).Parent;
                if (deepParent == null)
                    return null;

                return new XElement(deepParent);
            }

        }
        /// <summary>
        /// Mono/ .NET redirect of the GetType method to return the type of XNode
        /// </summary>
        /// <returns></returns>
        public new System.Type GetType()
        {
            return base.GetType();
        }

        /// <summary>
        /// Adds a single object after this node
        /// </summary>
        /// <param name="content"> content to add</param>
        public void AddAfterSelf(object content)
        {
            var o = new object();
            try
            {
                stripCrestron(content, ref o);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to add obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }

            ((System.Xml.Linq.XNode)_xobject).AddAfterSelf(o);
        }


        /// <summary>
        /// Adds objects after this node
        /// </summary>
        /// <param name="content">array of objects to add</param>
        /// <example>xNode.AddAfterSelf(new object[] {xNode, xElement, new XProcessingInstruction()});</example>
        public void AddAfterSelf(params object[] content)
        {
            try
            {
                object[] oArray = null;
                if (content != null)
                {
                    oArray = new object[content.Length];
                    for (int i = 0; i < content.Length; i++)
                    {
                        stripCrestron(content[i], ref oArray[i]);
                    }
                }
                ((System.Xml.Linq.XNode)_xobject).AddAfterSelf(oArray);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to insert obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Adds a single object before this node
        /// </summary>
        /// <param name="content">content to add</param>
        /// <example>xNode.AddBeforeSelf(new XElement("A"));</example>
        public void AddBeforeSelf(object content)
        {
            var o = new object();
            try
            {
                stripCrestron(content, ref o);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to add obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
            ((System.Xml.Linq.XNode)_xobject).AddBeforeSelf(o);
        }

        /// <summary>
        /// Adds objects before this node
        /// </summary>
        /// <param name="content">array of objects to add</param>
        /// <example>xNode.AddBeforeSelf(new object[] {xNode, xElement, new XProcessingInstruction()});</example>
        public void AddBeforeSelf(params object[] content)
        {
            try
            {
                object[] oArray = null;
                if (content != null)
                {
                    oArray = new object[content.Length];
                    for (int i = 0; i < content.Length; i++)
                    {
                        stripCrestron(content[i], ref oArray[i]);
                    }
                }
                ((System.Xml.Linq.XNode)_xobject).AddBeforeSelf(oArray);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to insert obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }


        /// <summary>
        /// Returns a collection of the ancestor elements of this node.
        /// </summary>
        /// <example>Debug.Console(2, "Number of Ancestors: {0}", xnode.Ancestors().Count());</example>
        public IEnumerable<XElement> Ancestors()
        {
            var list = new List<XElement>();
            var ancestors = ((System.Xml.Linq.XNode)_xobject).Ancestors();
            foreach (var ancestor in ancestors)
            {
                var elem = new XElement(ancestor);
                list.Add(elem);
            }
            return list;
        }

        /// <summary>
        /// Returns a filtered collection of the ancestor elements of this node.
        /// </summary>
        /// <param name="name">xName to search for</param>
        /// <returns></returns>
        public IEnumerable<XElement> Ancestors(XName name)
        {
            var list = new List<XElement>();
            var nName = name == null ? null : name._xname;
            var ancestors = ((System.Xml.Linq.XNode)_xobject).Ancestors(nName);
            foreach (var ancestor in ancestors)
            {
                var elem = new XElement(ancestor);
                list.Add(elem);
            }
            return list;
        }

        /// <summary>
        /// Creates an XmlReader for this node.
        /// </summary>
        /// <returns></returns>
        /// <example>
        /// <code>
        ///XmlReader _xmlReader = XElement._xelement.CreateReader();
        ///while (_xmlReader.Read())
        ///{
        ///    CrestronConsole.PrintLine("Reader.NodeType: {0}", _xmlReader.NodeType);
        ///    if (_xmlReader.EOF)
        ///    {
        ///        CrestronConsole.PrintLine("&#92;t Done!");
        ///    }
        ///}
        ///</code>
        ///</example>
        public XmlReader CreateReader()
        {
            var nReader = ((System.Xml.Linq.XNode)_xobject).CreateReader();
            return new XmlReader(nReader);
        }

        /// <summary>
        /// Returns a collection of the sibling elements after this node, in document order.
        /// </summary>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Elements After Self: {0}", xnode.ElementsAfterSelf().Count());</example>
        public IEnumerable<XElement> ElementsAfterSelf()
        {
            var list = new List<XElement>();
            var elements = ((System.Xml.Linq.XNode)_xobject).ElementsAfterSelf();
            foreach (var element in elements)
            {
                var elem = new XElement(element);
                list.Add(elem);
            }
            return list;
        }

        /// <summary>
        /// Returns a collection of the sibling elements after this node, in document order.
        /// </summary>
        /// <param name="name"> xName to search for</param>
        /// <returns></returns>
        public IEnumerable<XElement> ElementsAfterSelf(XName name)
        {
            var list = new List<XElement>();
            var nName = name == null ? null : name._xname;
            var elements = ((System.Xml.Linq.XNode)_xobject).ElementsAfterSelf(nName);
            foreach (var element in elements)
            {
                var elem = new XElement(element);
                list.Add(elem);
            }
            return list;
        }

        /// <summary>
        /// Returns a collection of the sibling elements before this node, in document order.
        /// </summary>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Elements Before Self: {0}", xnode.ElementBeforeSelf().Count());</example>
        public IEnumerable<XElement> ElementsBeforeSelf()
        {
            var list = new List<XElement>();
            var elements = ((System.Xml.Linq.XNode)_xobject).ElementsBeforeSelf();
            foreach (var element in elements)
            {
                var elem = new XElement(element);
                list.Add(elem);
            }
            return list;
        }

        /// <summary>
        /// Returns a collection of the sibling elements before this node, in document order.
        /// </summary>
        /// <param name="name">xName to search for</param>
        /// <returns></returns>
        public IEnumerable<XElement> ElementsBeforeSelf(XName name)
        {
            var list = new List<XElement>();
            var nName = name == null ? null : name._xname;
            var elements = ((System.Xml.Linq.XNode)_xobject).ElementsBeforeSelf(nName);
            foreach (var element in elements)
            {
                var elem = new XElement(element);
                list.Add(elem);
            }
            return list;
        }

        /// <summary>
        /// Determines if one node appears after another in document order.
        /// </summary>
        /// <param name="node">node to look at</param>
        /// <returns></returns>
        public bool IsAfter(XNode node)
        {
            return ((System.Xml.Linq.XNode)_xobject).IsAfter(node == null ? null : ((System.Xml.Linq.XNode)node._xobject));
        }

        /// <summary>
        /// Determines if one node appears before another in document order.
        /// </summary>
        /// <param name="node">node to look at</param>
        /// <returns></returns>
        public bool IsBefore(XNode node)
        {
            return ((System.Xml.Linq.XNode)_xobject).IsBefore(node == null ? null : ((System.Xml.Linq.XNode)node._xobject));
        }

        /// <summary>
        /// Returns a collection of the sibling nodes after this node, in document order.
        /// </summary>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Nodes After Self: {0}", xnode.NodesAfterSelf().Count());</example>
        public IEnumerable<XNode> NodesAfterSelf()
        {

            var list = new List<XNode>();
            var nodes = ((System.Xml.Linq.XNode)_xobject).NodesAfterSelf();
            foreach (var node in nodes)
            {
                list.Add(RetrieveCorrectWrapper(node));
            }
            return list;
        }

        /// <summary>
        /// Returns a collection of the sibling nodes before this node, in document order.
        /// </summary>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Nodes Before Self: {0}", xnode.NodesBeforeSelf().Count());</example>
        public IEnumerable<XNode> NodesBeforeSelf()
        {

            var list = new List<XNode>();
            var nodes = ((System.Xml.Linq.XNode)_xobject).NodesBeforeSelf();
            foreach (var node in nodes)
            {
                list.Add(RetrieveCorrectWrapper(node));
            }
            return list;
        }


        /// <summary>
        /// Removes this node from its parent.
        /// </summary>
        public void Remove()
        {
            ((System.Xml.Linq.XNode)_xobject).Remove();
        }

        /// <summary>
        /// Replaces this node with the specified content.
        /// </summary>
        /// <param name="content"> object to replace with</param>
        /// <example>xNode.ReplaceWith(new XElement("A"));</example>
        public void ReplaceWith(object content)
        {
            try
            {
                var o = new object();
                stripCrestron(content, ref o);
                ((System.Xml.Linq.XNode)_xobject).ReplaceWith(o);

            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to replace with content");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Replaces this node with the specified content.
        /// </summary>
        /// <param name="content">array of objects to replace</param>
        /// <example>xNode.ReplaceWith(new object[] {xNode, xElement, new XProcessingInstruction()});</example>
        public void ReplaceWith(params object[] content)
        {
            try
            {
                object[] oArray = null;
                if (content != null)
                {
                    oArray = new object[content.Length];
                    for (int i = 0; i < content.Length; i++)
                    {
                        stripCrestron(content[i], ref oArray[i]);
                    }
                }
                ((System.Xml.Linq.XNode)_xobject).ReplaceWith(oArray);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to replace with content");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Returns the indented XML for this node.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ((System.Xml.Linq.XNode)_xobject).ToString();
        }

        /// <summary>
        /// Returns the XML for this node, optionally disabling formatting.
        /// </summary>
        /// <param name="options"> options to be applied</param>
        /// <returns></returns>
        public string ToString(SaveOptions options)
        {
            return ((System.Xml.Linq.XNode)_xobject).ToString(options);
        }


        //all nodes have to undergo this filter to be able to send it on
        //however, since there is no easy way to have access to the XElement
        //._xelement variable, we cannot have a separate xelement filter. Thus, they all
        //go through here
        internal static bool stripCrestron(object content,
                                         ref object _content)
        {

            if (content != null)
            {
                if ((content is IEnumerable) && !(content is string))
                {
                    var enurable = content as IEnumerable;
                    _content = enurable.Cast<object>().Select(item =>
                    {
                        object converted = item;
                        if (converted != null)
                        {
                            XElement.CrestronToSystem(item.GetType(), item, ref converted);
                        }
                        return converted;
                    });
                }
                else
                {
                    XElement.CrestronToSystem(content.GetType(), content, ref _content);
                }
            }
            else
            {
                _content = null;
            }
            return true;
        }


        /// <summary>
        /// SimplSharp Helper to allow method override
        /// </summary>
        /// <param name="writer">xml writer to write to</param>
        public virtual void WriteTo(XmlWriter writer)
        {
            try
            {
                ((System.Xml.Linq.XNode)_xobject).WriteTo(writer._writer);
            }
            catch (System.Exception ex)
            {
                throw ex.LogAndProcessException("Unable to WriteTo for XmlWriter");
            }
        }


        /// <summary>
        /// Create a new XNode from a Crestron XmlReader
        /// </summary>
        /// <param name="reader">Input xml reader</param>
        /// <returns></returns>
        /// <example>XNode.ReadFrom(_reader);</example>
        public static XNode ReadFrom(XmlReader reader)
        {
            if (reader == null) throw new System.ArgumentException($"value cannot be null", "reader");
            var nNode = System.Xml.Linq.XNode.ReadFrom(reader._reader);
            return RetrieveCorrectWrapper(nNode);
        }

        /// <summary>
        /// Internal constructor that is called by derived types to create a clone of the underlying system type
        /// per new SIMPL rules to not use the underlying types.
        /// </summary>
        /// <param name="newNode"> xnode clone of the underlying system type</param>
        internal XNode(System.Xml.Linq.XNode newNode)
        {
            _xobject = newNode;
        }

        internal static XNode RetrieveCorrectWrapper(System.Xml.Linq.XNode node)
        {
            if (node == null) return null;

            switch (node.NodeType)
            {
                case XmlNodeType.Element:
                    {
                        return new XElement((System.Xml.Linq.XElement)node);
                    }
                case XmlNodeType.Document:
                    {
                        return new XDocument((System.Xml.Linq.XDocument)node);
                    }
                case XmlNodeType.DocumentType:
                    {
                        return new XDocumentType((System.Xml.Linq.XDocumentType)node);
                    }
                case XmlNodeType.Text:
                    {
                        return new XText((System.Xml.Linq.XText)node);
                    }
                case XmlNodeType.CDATA:
                    {
                        return new XCData((System.Xml.Linq.XCData)node);
                    }
                case XmlNodeType.Comment:
                    {
                        return new XComment((System.Xml.Linq.XComment)node);
                    }
                case XmlNodeType.ProcessingInstruction:
                    {
                        return new XProcessingInstruction((System.Xml.Linq.XProcessingInstruction)node);
                    }
                default:
                    {
                        return new XNode(node);
                    }
            }
        }

        /// <summary>
        /// SimplSharp Helper to compare nodes
        /// </summary>
        /// <param name="n1">first node</param>
        /// <param name="n2">second node</param>
        /// <returns></returns>
        public static bool DeepEquals(XNode n1, XNode n2)
        {
            var node1 = n1 == null ? null : ((System.Xml.Linq.XNode)n1._xobject);
            var node2 = n2 == null ? null : ((System.Xml.Linq.XNode)n2._xobject);

            return System.Xml.Linq.XNode.DeepEquals(node1, node2);
        }

        /// <summary>
        /// SimplSharp Helper to compare document order of two nodes
        /// </summary>
        /// <param name="n1">First Node</param>
        /// <param name="n2">Second Node</param>
        /// <returns></returns>
        /// <example>XNode.CompareDocumentOrder(_node1, _node2);</example>
        public static int CompareDocumentOrder(XNode n1, XNode n2)
        {
            var node1 = n1 == null ? null : ((System.Xml.Linq.XNode)n1._xobject);
            var node2 = n2 == null ? null : ((System.Xml.Linq.XNode)n2._xobject);

            return System.Xml.Linq.XNode.CompareDocumentOrder(node1, node2);
        }

        
    }
}
