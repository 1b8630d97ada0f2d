/*
 * Wraps System.Xml nodes so script callers work with SDK node types instead of the framework ones,
 * with each wrapper holding the real node in _xmlnode. Any method that returns a node passes the
 * framework result through RetrieveCorrectWrapper. That helper builds a new wrapper of the
 * matching subtype on every call, so the same underlying node can sit behind many wrapper objects.
 * For this reason the equality members compare the wrapped nodes rather than the wrappers. Members
 * inside try blocks send failures through LogAndProcessException and throw its result; all other
 * members let framework exceptions propagate unchanged.
 */
using System;
using System.Collections;
using System.Xml;
using Crestron.SimplSharp.Scripting;

namespace Crestron.SimplSharp.CrestronXml
{
    public class XmlNode : ICloneable, IEnumerable
    {
        /// <summary>
        /// Leaves _xmlnode unset, so whatever uses this constructor must assign the field before
        /// calling any member, since every member dereferences it.
        /// </summary>
        internal XmlNode()
        {
 
        }

        internal XmlNode(System.Xml.XmlNode node)
        {
            _xmlnode = node;
        }

        public virtual XmlNode AppendChild(XmlNode newChild)
        {
            // A null newChild fails on the newChild._xmlnode dereference inside this try, so it
            // too is thrown through LogAndProcessException.
            try
            {
                return RetrieveCorrectWrapper(_xmlnode.AppendChild(newChild._xmlnode));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to append node '{0}'", newChild);
            }
        }

        /// <summary>
        /// Has no try block, so a failure from the framework clone reaches the caller without going
        /// through LogAndProcessException.
        /// </summary>
        public virtual XmlNode Clone()
        {
            return RetrieveCorrectWrapper(_xmlnode.Clone());
        }

        public virtual XmlNode CloneNode(bool deep)
        {
            return RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the wrapped node's children through XmlNodeListEnumerator rather than
            // handing out the framework enumerator directly.
            return new XmlNodeListEnumerator(_xmlnode.GetEnumerator());
        }

        public virtual string GetNamespaceOfPrefix(string prefix)
        {
            return _xmlnode.GetNamespaceOfPrefix(prefix);
        }

        public virtual string GetPrefixOfNamespace(string namespaceURI)
        {
            return _xmlnode.GetPrefixOfNamespace(namespaceURI);
        }

        public virtual XmlNode InsertAfter(XmlNode newChild, XmlNode refChild)
        {
            try
            {
                // Both arguments are unwrapped here. A null refChild therefore fails on the
                // dereference inside the try and is never passed on to System.Xml.
                return RetrieveCorrectWrapper(_xmlnode.InsertAfter(newChild._xmlnode, refChild._xmlnode));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to insert node");
            }
        }

        public virtual XmlNode InsertBefore(XmlNode newChild, XmlNode refChild)
        {
            try
            {
                return RetrieveCorrectWrapper(_xmlnode.InsertBefore(newChild._xmlnode, refChild._xmlnode));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to insert node");
            }
        }

        public virtual void Normalize()
        {
            _xmlnode.Normalize();
        }

        public virtual XmlNode PrependChild(XmlNode newChild)
        {
            try
            {
                return RetrieveCorrectWrapper(_xmlnode.PrependChild(newChild._xmlnode));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to prepend node");
            }
        }

        public virtual void RemoveAll()
        {
            _xmlnode.RemoveAll();
        }

        public virtual XmlNode RemoveChild(XmlNode oldChild)
        {
            try
            {
                return RetrieveCorrectWrapper(_xmlnode.RemoveChild(oldChild._xmlnode));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to remove node");
            }
        }

        public virtual XmlNode ReplaceChild(XmlNode newChild, XmlNode oldChild)
        {
            try
            {
                return RetrieveCorrectWrapper(_xmlnode.ReplaceChild(newChild._xmlnode, oldChild._xmlnode));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to replace node");
            }
        }

        public XmlNode SelectSingleNode(string xpath)
        {
            try
            {
                // The framework returns null when nothing matches, and RetrieveCorrectWrapper
                // passes that null through to the caller.
                return RetrieveCorrectWrapper(_xmlnode.SelectSingleNode(xpath));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to select node");
            }
        }

        public XmlNode SelectSingleNode(string xpath, XmlNamespaceManager nsmgr)
        {
            try
            {
                // Unlike SelectNodes, a null nsmgr is not mapped to null here. It fails on the
                // dereference and is reported as "Unable to select node".
                return RetrieveCorrectWrapper(_xmlnode.SelectSingleNode(xpath, nsmgr._nsManager));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to select node");
            }
        }

        public virtual bool Supports(string feature, string version)
        {
            return _xmlnode.Supports(feature, version);
        }

        public virtual void WriteContentTo(XmlWriter w)
        {
            try
            {
                // Writes through the framework writer held inside the SDK XmlWriter, and a null w
                // fails inside the try.
                _xmlnode.WriteContentTo(w._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        public virtual void WriteTo(XmlWriter w)
        {
            try
            {
                _xmlnode.WriteTo(w._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        /// <summary>
        /// The explicit ICloneable implementation routes to the public Clone, so both return a deep
        /// copy in its own matching wrapper.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #region Internal methods for re-wrapping

        /// <summary>
        /// Chooses the wrapper subtype from NodeType. For example, an element node becomes an
        /// XmlElement and a comment becomes an XmlComment. Node types not listed, such as
        /// DocumentType, fall back to a plain XmlNode, and a null input returns null.
        /// </summary>
        internal static XmlNode RetrieveCorrectWrapper(System.Xml.XmlNode node)
        {
            if (node == null) return null;

            switch (node.NodeType)
            {
                case System.Xml.XmlNodeType.Document: return new XmlDocument((System.Xml.XmlDocument) node);
                case System.Xml.XmlNodeType.Element: return new XmlElement((System.Xml.XmlElement) node);
                case System.Xml.XmlNodeType.ProcessingInstruction: return new XmlProcessingInstruction((System.Xml.XmlProcessingInstruction) node);
                case System.Xml.XmlNodeType.CDATA: return new XmlCDataSection((System.Xml.XmlCDataSection) node);
                case System.Xml.XmlNodeType.Attribute: return new XmlAttribute((System.Xml.XmlAttribute) node);
                case System.Xml.XmlNodeType.Comment: return new XmlComment((System.Xml.XmlComment) node);
                case System.Xml.XmlNodeType.XmlDeclaration: return new XmlDeclaration((System.Xml.XmlDeclaration) node);
                case System.Xml.XmlNodeType.DocumentFragment: return new XmlDocumentFragment((System.Xml.XmlDocumentFragment) node);
                case System.Xml.XmlNodeType.EntityReference: return new XmlEntityReference((System.Xml.XmlEntityReference) node);
                case System.Xml.XmlNodeType.SignificantWhitespace: return new XmlSignificantWhitespace((System.Xml.XmlSignificantWhitespace) node);
                case System.Xml.XmlNodeType.Whitespace: return new XmlWhitespace((System.Xml.XmlWhitespace) node);
                case System.Xml.XmlNodeType.Text: return new XmlText((System.Xml.XmlText) node);
            }

            return new XmlNode(node);
        }

        #endregion


        /// <summary>
        /// Not wrapped in try, so an invalid XPath expression throws the framework exception
        /// directly.
        /// </summary>
        public XmlNodeList SelectNodes(string xpath)
        {
            return new XmlNodeList(_xmlnode.SelectNodes(xpath));
        }

        public XmlNodeList SelectNodes(string xpath, XmlNamespaceManager nsManager)
        {
            // A null nsManager is allowed here and passed on as a null framework manager.
            var manager = nsManager == null ? null : nsManager._nsManager;
            return new XmlNodeList(_xmlnode.SelectNodes(xpath, manager));
        }

        #region Gets/Sets

        public virtual XmlAttributeCollection Attributes
        {
            get
            {
                // The framework returns null for nodes that carry no attribute collection, and
                // that null is passed through instead of an empty wrapper.
                var values = _xmlnode.Attributes;
                if (values == null) return null;

                return new XmlAttributeCollection(values);
            }
        }

        public virtual string BaseURI
        {
            get { return _xmlnode.BaseURI; }
        }

        public virtual XmlNode FirstChild
        {
            // Each read builds a new wrapper, so two reads of FirstChild give distinct objects
            // that still compare equal through == and Equals.
            get { return _xmlnode.FirstChild == null ? null : RetrieveCorrectWrapper(_xmlnode.FirstChild); }
        }

        public virtual bool HasChildNodes
        {
            get { return _xmlnode.HasChildNodes; }
        }

        public virtual string InnerText
        {
            get { return _xmlnode.InnerText; }
            set { _xmlnode.InnerText = value; }
        }

        public virtual string InnerXml
        {
            get { return _xmlnode.InnerXml; }
            set { _xmlnode.InnerXml = value; }
        }

        public virtual bool IsReadOnly
        {
            get { return _xmlnode.IsReadOnly; }
        }

        public virtual XmlNode LastChild
        {
            get { return _xmlnode.LastChild == null ? null : RetrieveCorrectWrapper(_xmlnode.LastChild);}
        }

        public virtual string LocalName
        {
            get { return _xmlnode.LocalName; }
        }

        public virtual string Name
        {
            get { return _xmlnode.Name; }
        }

        public virtual string NamespaceURI
        {
            get { return _xmlnode.NamespaceURI; }
        }

        public virtual XmlNode NextSibling
        {
            get { return _xmlnode.NextSibling == null ? null : RetrieveCorrectWrapper(_xmlnode.NextSibling); }
        }

        public virtual XmlNodeType NodeType
        {
            get { return (XmlNodeType)_xmlnode.NodeType; }
        }

        public virtual string OuterXml
        {
            get { return _xmlnode.OuterXml; }
        }

        public virtual XmlDocument OwnerDocument
        {
            // Always wraps the owner as XmlDocument directly, without going through
            // RetrieveCorrectWrapper.
            get { return _xmlnode.OwnerDocument == null ? null : new XmlDocument(_xmlnode.OwnerDocument); }
        }

        public virtual XmlNode ParentNode
        {
            get { return _xmlnode.ParentNode == null ? null : RetrieveCorrectWrapper(_xmlnode.ParentNode); }
        }

        public virtual string Prefix
        {
            get { return _xmlnode.Prefix; }
            set
            {
                try
                {
                    // Exceptions from the framework setter, such as on node types that reject a
                    // prefix, are routed through LogAndProcessException.
                    _xmlnode.Prefix = value;
                }
                catch (Exception e)
                {
                    throw e.LogAndProcessException("Unable to set Prefix");
                }
            }
        }

        public virtual XmlNode PreviousSibling
        {
            get { return _xmlnode.PreviousSibling == null ? null : RetrieveCorrectWrapper(_xmlnode.PreviousSibling); }
        }

        public virtual string Value
        {
            get { return _xmlnode.Value; }
            set 
            { 
                try
                {
                    // Setting Value on node types whose framework setter throws ends up here, and
                    // the result of LogAndProcessException is thrown instead.
                    _xmlnode.Value = value;
                }
                catch (Exception e)
                {
                    throw e.LogAndProcessException("Unable to set new value");
                }
            }
        }

        public virtual XmlNodeList ChildNodes
        {
            get { return new XmlNodeList(_xmlnode.ChildNodes); }
        }

        public virtual XmlElement this[string name]
        {
            get
            {
                // The framework indexer returns the first child element with this name, or null
                // when there is none, and that null is returned unwrapped.
                var element = _xmlnode[name];
                if (element == null) return null;

                return new XmlElement(element);
            }
        }

        public virtual XmlElement this[string localname, string ns]
        {
            get
            {
                // Same lookup, matching on both local name and namespace URI.
                var element = _xmlnode[localname, ns];
                if (element == null) return null;

                return new XmlElement(element);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Compares the wrapped framework nodes by reference. Two separate wrappers around one node
        /// are equal, and two null wrappers are equal. A null wrapper also equals a wrapper whose
        /// _xmlnode is unset, because both sides reduce to null.
        /// </summary>
        public static bool operator ==(XmlNode left, XmlNode right)
        {
            var lhs = ReferenceEquals(left, null) ? null : left._xmlnode;
            var rhs = ReferenceEquals(right, null) ? null : right._xmlnode;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator !=(XmlNode obj1, XmlNode obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Delegates to the wrapped node so that wrappers equal under Equals share a hash code. It
        /// throws if _xmlnode is unset.
        /// </summary>
        public override int GetHashCode()
        {
            return _xmlnode.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A null or non-XmlNode argument fails the type test and gives false before any field
            // is read.
            return (obj is XmlNode) &&
                   ReferenceEquals(_xmlnode, ((XmlNode) obj)._xmlnode);
        }

        #endregion

        /// <summary>
        /// Internal so that other wrappers in the assembly can unwrap arguments, as the
        /// child-manipulation methods do with newChild._xmlnode.
        /// </summary>
        internal System.Xml.XmlNode _xmlnode;
    }
}
