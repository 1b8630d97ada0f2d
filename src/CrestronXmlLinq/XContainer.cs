using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Crestron.SimplSharp.CrestronXml;


namespace Crestron.SimplSharp.CrestronXmlLinq
{

    /// <summary>
    /// SSMono Implementation of the XMLContainer
    /// </summary>
    public abstract class XContainer : XNode
    {

        /// <summary>
        /// Gets the first child node of this node.
        /// </summary>
        /// <example>Debug.Console(2, "First Node: {0}", xContainer.FirstNode.ToString());</example>
        public XNode FirstNode
        {
            get
            {
                return RetrieveCorrectWrapper(((System.Xml.Linq.XContainer)_xobject).FirstNode);
            }
        }

        /// <summary>
        /// Gets the last child node of this node
        /// </summary>
        /// <example>Debug.Console(2, "Last Node: {0}",xContainer.LastNode.ToString());</example>
        public XNode LastNode
        {
            get
            {
                return RetrieveCorrectWrapper(((System.Xml.Linq.XContainer)_xobject).LastNode);
            }
        }

        /// <summary>
        /// Adds the specified content as children of this System.Xml.Linq.XContainer.
        /// </summary>
        /// <param name="content"> content to be added</param>
        /// <example>xContainer.Add(new XElement, new XElement("A"));</example>
        public void Add(object content)
        {
            try
            {
                var o = new object();
                if (content != null)
                    stripCrestron(content, ref o);
                else
                    o = null;

                ((System.Xml.Linq.XContainer)_xobject).Add(o);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to add obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Adds any number of objects within an array as children of this XContainer
        /// </summary>
        /// <param name="content">array of objects to be added</param>
        /// <example>xContainer.Add(new object[] {xContainer, xElement, new XProcessingInstruction()});</example>
        public void Add(params object[] content)
        {
            try
            {
                object[] oArray = null;

                if (content != null)
                {
                    oArray = new object[content.Length];
                    for (int i = 0; i < content.Length; i++)
                        stripCrestron(content[i], ref oArray[i]);
                }

                ((System.Xml.Linq.XContainer)_xobject).Add(oArray);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to add obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Adds the specified content as first child nodes of a document or element.
        /// </summary>
        /// <param name="content">content to be added</param>
        /// <example>xContainer.AddFirst(new XNode)</example>
        public void AddFirst(object content)
        {
            try
            {
                var o = new object();
                stripCrestron(content, ref o);
                ((System.Xml.Linq.XContainer)_xobject).AddFirst(o);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to add obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }


        /// <summary>
        /// Adds an array of content as children of this XContainer
        /// </summary>
        /// <param name="content">array of content to be added</param>
        /// <example>xContainer.Add(new object[] {xContainer, xElement, new XProcessingInstruction()});</example>
        public void AddFirst(params object[] content)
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

                ((System.Xml.Linq.XContainer)_xobject).AddFirst(oArray);

            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to add obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }


        /// <summary>
        /// SimplSharp Helper to create a new XmlWriter
        /// </summary>
        /// <returns></returns>
        /// <example>XmlWriter _Writer = _xmlDoc.CreateWriter();</example>
        public XmlWriter CreateWriter()
        {
            return new XmlWriter(((System.Xml.Linq.XContainer)_xobject).CreateWriter());
        }

        /// <summary>
        /// Returns a collection of the descendant elements for this document or element
        /// </summary>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Descendants:  {0}", xContainer.Descendants());</example>
        public IEnumerable<XElement> Descendants()
        {
            var list = new List<XElement>();
            var descendants = ((System.Xml.Linq.XContainer)_xobject).Descendants();
            foreach (var descendant in descendants)
            {
                list.Add(new XElement(descendant));
            }
            return list;
        }

        /// <summary>
        ///  Returns a filtered collection of the descendant elements for this document or element, in document order. Only elements that have a matching System.Xml.Linq.XName are included in the collection.
        /// </summary>
        /// <param name="name">XName</param>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Descendants:  {0}", xContainer.Descendants(new XName("A));</example>
        public IEnumerable<XElement> Descendants(XName name)
        {
            var list = new List<XElement>();
            var descendants = ((System.Xml.Linq.XContainer)_xobject).Descendants(name == null ? null : name._xname);
            foreach (var descendant in descendants)
            {
                list.Add(new XElement(descendant));
            }
            return list;
        }

        /// <summary>
        /// Returns a collection of the descendant nodes for this document or element, in document order.
        /// </summary>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Descendant Nodes: {0}", xContainer.DescendantNodes());</example>
        public IEnumerable<XNode> DescendantNodes()
        {
            var list = new List<XNode>();
            var descendantNodes = ((System.Xml.Linq.XContainer)_xobject).DescendantNodes();
            foreach (var descendantNode in descendantNodes)
            {
                list.Add(RetrieveCorrectWrapper(descendantNode));
            }
            return list;
        }

        /// <summary>
        /// Gets the first child element of this document or element with a specified System.Xml.Linq.XName.
        /// </summary>
        /// <param name="name">XName to search for</param>
        /// <returns></returns>
        /// <example>Debug.Console(2, "First Element with Name: {0}",xContainer.Element(new XML.XName("A")));</example>
        public XElement Element(XName name)
        {
            if (name == null)
                return null;

            var nElement = ((System.Xml.Linq.XContainer)_xobject).Element(name._xname);
            if (nElement == null)
                return null;

            return new XElement(nElement);
        }

        /// <summary>
        /// Returns a collection of the child elements of this document or element.
        /// </summary>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Elements: {0}",xContainer.Elements().Count());</example>
        public IEnumerable<XElement> Elements()
        {
            var list = new List<XElement>();
            var elements = ((System.Xml.Linq.XContainer)_xobject).Elements();
            foreach (var element in elements)
            {
                var elem = new XElement(element);
                list.Add(elem);
            }
            return list;
        }

        /// <summary>
        ///  Returns a filtered collection of the child elements of this document or element. Only elements that have a matching System.Xml.Linq.XName are included in the collection.
        /// </summary>
        /// <param name="name">XName to search for</param>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Elements with Name: {0}",xContainer.Elements(new XML.XName("A)).Count());</example>
        public IEnumerable<XElement> Elements(XName name)
        {
            var list = new List<XElement>();
            var elements = ((System.Xml.Linq.XContainer)_xobject).Elements(name == null ? null : name._xname);
            foreach (var element in elements)
            {
                var elem = new XElement(element);
                list.Add(elem);
            }
            return list;
        }

        /// <summary>
        /// Returns a collection of the child nodes of this document or element, in document order.
        /// </summary>
        /// <returns></returns>
        /// <example>Debug.Console(2, "Number of Nodes: {0}",xContainer.Nodes().Count());</example>
        public IEnumerable<XNode> Nodes()
        {
            var list = new List<XNode>();
            var nodes = ((System.Xml.Linq.XContainer)_xobject).Nodes();
            foreach (var node in nodes)
            {
                list.Add(RetrieveCorrectWrapper(node));
            }
            return list;
        }

        /// <summary>
        /// Removes the child nodes from this document or element.
        /// </summary>
        /// <example>xContainer.RemoveNodes();</example>
        public void RemoveNodes()
        {
            ((System.Xml.Linq.XContainer)_xobject).RemoveNodes();
        }

        /// <summary>
        /// Replaces the child nodes of this document or element with the specified content.
        /// </summary>
        /// <param name="content">content to be added</param>
        /// <example>xContainer.ReplaceNodes(new XNode);</example>
        public void ReplaceNodes(object content)
        {
            try
            {

                var o = new object();
                stripCrestron(content, ref o);
                ((System.Xml.Linq.XContainer)_xobject).ReplaceNodes(o);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to add obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Replaces the child nodes of this document or element with the specified content.
        /// </summary>
        /// <param name="content">array of objects to replace nodes</param>
        /// <example>xContainer.ReplaceNodes(new object[] {xNode, xElement, new XProcessingInstruction()});</example>
        public void ReplaceNodes(params object[] content)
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
                ((System.Xml.Linq.XContainer)_xobject).ReplaceNodes(oArray);

            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to add obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

    }
}
