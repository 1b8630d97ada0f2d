/*
 * Wraps System.Xml's node reader, document and two whitespace node types so that Crestron code can
 * work through its own XmlReader and XmlNode types. Each wrapper holds the .NET object in an
 * internal field (_nodereader, _reader or _xmlnode) and forwards its members to it. .NET nodes
 * coming back are turned into wrappers, either with a specific wrapper constructor or through
 * RetrieveCorrectWrapper. Wrapper arguments are unwrapped through their internal fields before
 * each call. Document change events are relayed: each event keeps its own delegate chain, and one
 * private handler on the inner document re-wraps the sender and arguments. Many calls pass
 * failures to LogAndProcessException and throw whatever it returns.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// SimplSharp wrapper that represents an XmlNodeReader class
    /// </summary>
    public class XmlNodeReader : XmlReader, IXmlNamespaceResolver
    {
        //declare the members to hold a reference to our .NET object
        internal System.Xml.XmlNodeReader _nodereader;

        //create constructors for the class (most of which call their underlying .NET objects)
        public XmlNodeReader(XmlNode node)
        {
            // The inner node is read from the argument's _xmlnode field, so a null node fails here
            // with NullReferenceException before any reader is created.
            _nodereader = new System.Xml.XmlNodeReader(node._xmlnode);
            // The same object is stored in the base _reader field, so members that accept any
            // XmlReader can reach this reader, such as XmlDocument.Load(XmlReader) and ReadNode.
            // The two fields must keep pointing at one instance.
            _reader = _nodereader;
        }

        #region Properties

        /// <summary>
        /// The properties below forward to the inner node reader unchanged, reporting whatever node
        /// the reader is positioned on. Only NameTable and NodeType convert their result.
        /// </summary>
        public override int AttributeCount
        {
            get
            {
                return _nodereader.AttributeCount;
            }
        }

        public override string BaseURI
        {
            get
            {
                return _nodereader.BaseURI;
            }
        }

        public override bool CanReadBinaryContent
        {
            get
            {
                return _nodereader.CanReadBinaryContent;
            }
        }

        public override bool CanResolveEntity
        {
            get
            {
                return _nodereader.CanResolveEntity;
            }
        }

        public override int Depth
        {
            get
            {
                return _nodereader.Depth;
            }
        }

        public override bool EOF
        {
            get
            {
                return _nodereader.EOF;
            }
        }

        public override bool HasAttributes
        {
            get
            {
                return _nodereader.HasAttributes;
            }
        }

        public override bool HasValue
        {
            get
            {
                return _nodereader.HasValue;
            }
        }

        public override bool IsDefault
        {
            get
            {
                return _nodereader.IsDefault;
            }
        }

        public override bool IsEmptyElement
        {
            get
            {
                return _nodereader.IsEmptyElement;
            }
        }

        public override string LocalName
        {
            get
            {
                return _nodereader.LocalName;
            }
        }

        public override string Name
        {
            get
            {
                return _nodereader.Name;
            }
        }

        public override string NamespaceURI
        {
            get
            {
                return _nodereader.NamespaceURI;
            }
        }

        public override XmlNameTable NameTable
        {
            get
            {
                // A new XmlNameTableImpl is built on every get. Two reads of this property
                // therefore return different wrapper objects over the same inner table, and a
                // reference comparison between them is false.
                return new XmlNameTableImpl(_nodereader.NameTable);
            }
        }

        public override Crestron.SimplSharp.CrestronXml.XmlNodeType NodeType
        {
            get
            {
                // The cast converts by numeric value, so it depends on Crestron's XmlNodeType
                // members having the same numbers as System.Xml.XmlNodeType. For example, Element
                // is 1 in System.Xml and must also be 1 here.
                return (XmlNodeType)_nodereader.NodeType;
            }
        }

        public override string Prefix
        {
            get
            {
                return _nodereader.Prefix;
            }
        }

        public override ReadState ReadState
        {
            get
            {
                return _nodereader.ReadState;
            }
        }

        /// <summary>
        /// This property is internal, so it is visible only inside this assembly. It hands back the
        /// .NET schema info interface without wrapping it.
        /// </summary>
        internal override global::System.Xml.Schema.IXmlSchemaInfo SchemaInfo
        {
            get
            {
                return _nodereader.SchemaInfo;
            }
        }

        public override string Value
        {
            get
            {
                return _nodereader.Value;
            }
        }

        public override string XmlLang
        {
            get
            {
                return _nodereader.XmlLang;
            }
        }

        public override global::System.Xml.XmlSpace XmlSpace
        {
            get
            {
                return _nodereader.XmlSpace;
            }
        }

        #endregion //Properties

        #region Methods

        public override void Close()
        {
            _nodereader.Close();
        }

        /// <summary>
        /// Only this GetAttribute overload is guarded. An index outside 0..AttributeCount-1 is
        /// rejected by the inner reader, and the caller then receives what LogAndProcessException
        /// returns, with the index formatted into the message.
        /// </summary>
        public override string GetAttribute(int attributeIndex)
        {
            try
            {
                return _nodereader.GetAttribute(attributeIndex);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to get attribute value for index '{0}'", attributeIndex);
            }
        }

        /// <summary>
        /// The name-based overloads are not guarded, so exceptions from the inner reader pass
        /// through unchanged. When no attribute matches, the System.Xml result is null.
        /// </summary>
        public override string GetAttribute(string name, string namespaceURI)
        {
            return _nodereader.GetAttribute(name, namespaceURI);
        }

        public override string GetAttribute(string name)
        {
            return _nodereader.GetAttribute(name);
        }

        public override string LookupNamespace(string prefix)
        {
            return _nodereader.LookupNamespace(prefix);
        }

        /// <summary>
        /// This moves the inner reader onto the attribute, so later reads of Name and Value
        /// describe that attribute until MoveToElement or Read is called.
        /// </summary>
        public override void MoveToAttribute(int attributeIndex)
        {
            _nodereader.MoveToAttribute(attributeIndex);
        }

        public override bool MoveToAttribute(string name, string namespaceURI)
        {
            return _nodereader.MoveToAttribute(name, namespaceURI);
        }

        public override bool MoveToAttribute(string name)
        {
            return _nodereader.MoveToAttribute(name);
        }

        /// <summary>
        /// Returns true when the reader was on an attribute and has moved back to the element that
        /// owns it. Returns false when it was already on a non-attribute node.
        /// </summary>
        public override bool MoveToElement()
        {
            return _nodereader.MoveToElement();
        }

        public override bool MoveToFirstAttribute()
        {
            return _nodereader.MoveToFirstAttribute();
        }

        public override bool MoveToNextAttribute()
        {
            return _nodereader.MoveToNextAttribute();
        }

        /// <summary>
        /// Advances the shared inner reader. Because _reader points at the same object, any code
        /// reading through the base field sees the new position too.
        /// </summary>
        public override bool Read()
        {
            return _nodereader.Read();
        }

        public override bool ReadAttributeValue()
        {
            return _nodereader.ReadAttributeValue();
        }

        /// <summary>
        /// The null check sits inside the try, so a null buffer is also passed to
        /// LogAndProcessException, and the caller receives what that returns rather than a bare
        /// ArgumentNullException. Only the inner reader checks index and count.
        /// </summary>
        public override int ReadContentAsBase64(byte[] buffer, int index, int count)
        {
            try
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }
                return _nodereader.ReadContentAsBase64(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to read the content");
            }
        }

        /// <summary>
        /// Same flow as ReadContentAsBase64, with BinHex decoding done by the inner reader. The
        /// result is the number of bytes written into buffer starting at index, and 0 once the
        /// content is exhausted.
        /// </summary>
        public override int ReadContentAsBinHex(byte[] buffer, int index, int count)
        {
            try
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }
                return _nodereader.ReadContentAsBinHex(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to read the content");
            }
        }

        /// <summary>
        /// Element variant of the Base64 read: the inner reader must be positioned on an element.
        /// Both a wrong position and a null buffer end up in LogAndProcessException.
        /// </summary>
        public override int ReadElementContentAsBase64(byte[] buffer, int index, int count)
        {
            try
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }
                return _nodereader.ReadElementContentAsBase64(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to read the content");
            }
        }

        /// <summary>
        /// Same guard pattern as the other binary readers. Repeated calls with the same buffer read
        /// further chunks until 0 is returned.
        /// </summary>
        public override int ReadElementContentAsBinHex(byte[] buffer, int index, int count)
        {
            try
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }
                return _nodereader.ReadElementContentAsBinHex(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to read the content");
            }
        }

        public override string ReadString()
        {
            return _nodereader.ReadString();
        }

        public override void ResolveEntity()
        {
            _nodereader.ResolveEntity();
        }

        /// <summary>
        /// On an element, Skip also passes over all of its children, leaving the inner reader on
        /// the next sibling-level node.
        /// </summary>
        public override void Skip()
        {
            _nodereader.Skip();
        }

        /// <summary>
        /// This is an explicit interface member, so the cast is needed to reach the inner reader's
        /// own implementation. The dictionary comes back as System.Xml produces it, without
        /// wrapping.
        /// </summary>
        global::System.Collections.Generic.IDictionary<string, string> global::System.Xml.IXmlNamespaceResolver.GetNamespacesInScope(global::System.Xml.XmlNamespaceScope scope)
        {
            return ((global::System.Xml.IXmlNamespaceResolver)_nodereader).GetNamespacesInScope(scope);
        }

        /// <summary>
        /// Forwarded the same way as GetNamespacesInScope, through a cast to System.Xml's resolver
        /// interface on the inner reader.
        /// </summary>
        string global::System.Xml.IXmlNamespaceResolver.LookupPrefix(string namespaceName)
        {
            return ((global::System.Xml.IXmlNamespaceResolver)_nodereader).LookupPrefix(namespaceName);
        }

        #endregion //Methods
    }

    /// <summary>
    /// SimplSharp wrapper that represents an XmlDocument class
    /// </summary>
    public class XmlDocument : XmlNode
    {
        /// <summary>
        /// One private delegate chain per document event, each holding the subscribers added
        /// through the wrapper. The inner document holds at most one subscription to this
        /// instance's matching private handler per event.
        /// </summary>
        private XmlNodeChangedEventHandler _nodeChanged;
        private XmlNodeChangedEventHandler _nodeChanging;
        private XmlNodeChangedEventHandler _nodeInserted;
        private XmlNodeChangedEventHandler _nodeInserting;
        private XmlNodeChangedEventHandler _nodeRemoved;
        private XmlNodeChangedEventHandler _nodeRemoving;

        /// <summary>
        /// Wraps an existing .NET document without creating a new one; OwnerDocument uses it for
        /// that. Edits made through either object change the same tree.
        /// </summary>
        internal XmlDocument(System.Xml.XmlDocument doc)
        {
            _xmlnode = doc;
        }

        //create constructors for the class (most of which call their underlying .NET objects)
        public XmlDocument()
        {
            // Starts from a fresh, empty inner document, so DocumentElement is null until content
            // is loaded.
            _xmlnode = new System.Xml.XmlDocument();
        }

        public XmlDocument(XmlNameTable nt)
        {
            // The inner table from nt is passed through, so names atomized in nt are shared with
            // the new document. A null nt fails on the field access.
            _xmlnode = new System.Xml.XmlDocument(nt._nametable);
        }

        #region Properties

        public XmlElement DocumentElement
        {
            get
            {
                // A new XmlElement wrapper is built on each get. When the document has no root
                // element, null is returned, for example straight after the parameterless
                // constructor.
                System.Xml.XmlElement element = ((System.Xml.XmlDocument)_xmlnode).DocumentElement;
                if (element == null)
                {
                    return null;
                }

                return new XmlElement(element);
            }
        }

        public override string BaseURI
        {
            get
            {
                return ((System.Xml.XmlDocument)_xmlnode).BaseURI;
            }
        }

        public override string InnerXml
        {
            get
            {
                return ((System.Xml.XmlDocument)_xmlnode).InnerXml;
            }
            // Setting the value parses it and replaces the whole document content. Parse errors go
            // through LogAndProcessException; the getter is not guarded.
            set
            {
                try
                {
                    ((System.Xml.XmlDocument)_xmlnode).InnerXml = value;
                }
                catch(Exception e)
                {
                    throw e.LogAndProcessException("Unable to set the inner xml");
                }
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return ((System.Xml.XmlDocument)_xmlnode).IsReadOnly;
            }
        }

        /// <summary>
        /// For a document this is the Document value, converted by numeric value like the reader's
        /// NodeType.
        /// </summary>
        public override XmlNodeType NodeType
        {
            get
            {
                return (XmlNodeType)((System.Xml.XmlDocument)_xmlnode).NodeType;
            }
        }

        public override string Name
        {
            get { return ((System.Xml.XmlDocument)_xmlnode).Name; }
        }

        public override string LocalName
        {
            get { return ((System.Xml.XmlDocument)_xmlnode).LocalName; }
        }

        public XmlNameTable NameTable
        {
            get {
                // Returns null when the inner document has no name table. Otherwise a new
                // XmlNameTableImpl is built on every call over the same inner table.
                if (((System.Xml.XmlDocument)_xmlnode).NameTable == null)
                {
                    return null;
                }
                return new XmlNameTableImpl(((System.Xml.XmlDocument)_xmlnode).NameTable); 
            }
        }

        /// <summary>
        /// System.Xml gives a document node no owner, so the inner value is null here and null is
        /// returned. The other branch would wrap the owner through the internal constructor.
        /// </summary>
        public override XmlDocument OwnerDocument
        {
            get
            {
                if (((System.Xml.XmlDocument)_xmlnode).OwnerDocument == null)
                {
                    return null;
                }
                return new XmlDocument(((System.Xml.XmlDocument)_xmlnode).OwnerDocument);
            }
        }

        public override XmlNode ParentNode
        {
            // ParentNode is typed as a general node, so the wrapper comes from
            // RetrieveCorrectWrapper rather than a fixed wrapper type.
            get { return RetrieveCorrectWrapper(((System.Xml.XmlDocument)_xmlnode).ParentNode); }
        }

        /// <summary>
        /// The inner document reads this flag when loading and saving. Set it before Load or
        /// LoadXml if whitespace-only text should be kept as nodes.
        /// </summary>
        public bool PreserveWhitespace
        {
            get
            {
                return ((System.Xml.XmlDocument)_xmlnode).PreserveWhitespace;
            }
            set
            {
                ((System.Xml.XmlDocument)_xmlnode).PreserveWhitespace = value;
            }
        }

        public XmlImplementation Implementation 
        {
            get
            {
                // A new XmlImplementation wrapper is built on each get; null is returned when the
                // inner document has none.
                System.Xml.XmlImplementation impl = ((System.Xml.XmlDocument)_xmlnode).Implementation;
                if (impl == null)
                {
                    return null;
                }
                return new XmlImplementation(impl);
            }
        }


        #endregion //Properties

        #region Events

        public event XmlNodeChangedEventHandler NodeChanged
        {
            add
            {
                if (value != null)
                {
                    // Removing and then re-adding the inner subscription keeps exactly one
                    // subscription of NodeChangedEventHandler, however many wrapper handlers are
                    // added. Delegates over the same method and target compare equal, so the -=
                    // drops any earlier one. Example: after adding A and B, _nodeChanged is A+B
                    // and the inner event has one entry.
                    _nodeChanged += value;
                    ((System.Xml.XmlDocument)_xmlnode).NodeChanged -= new global::System.Xml.XmlNodeChangedEventHandler(NodeChangedEventHandler);
                    ((System.Xml.XmlDocument)_xmlnode).NodeChanged += new global::System.Xml.XmlNodeChangedEventHandler(NodeChangedEventHandler);
                }
            }
            remove
            {
                // Removing a handler that was never added leaves the chain unchanged, and a null
                // value is ignored. The inner subscription is dropped only when the last wrapper
                // handler goes and _nodeChanged becomes null.
                if ((_nodeChanged != null) && (value != null))
                {
                    _nodeChanged -= value;
                    if (_nodeChanged == null)
                        ((System.Xml.XmlDocument)_xmlnode).NodeChanged -= new global::System.Xml.XmlNodeChangedEventHandler(NodeChangedEventHandler);
                }
            }
        }

        private void NodeChangedEventHandler(object sender, global::System.Xml.XmlNodeChangedEventArgs e)
        {
            if (_nodeChanged != null)
            {
                // On each raise the .NET sender is re-wrapped through RetrieveCorrectWrapper and
                // the arguments in a new XmlNodeChangedEventArgs, so handlers only see wrapper
                // types.
                _nodeChanged(RetrieveCorrectWrapper((System.Xml.XmlNode)sender), new XmlNodeChangedEventArgs(e));
            }
        }

        /// <summary>
        /// Same subscription scheme as NodeChanged, paired with _nodeChanging and
        /// NodeChangingEventHandler. The inner document raises this before a node's value changes.
        /// </summary>
        public event XmlNodeChangedEventHandler NodeChanging
        {
            add
            {
                if (value != null)
                {
                    _nodeChanging += value;
                    ((System.Xml.XmlDocument)_xmlnode).NodeChanging -= new global::System.Xml.XmlNodeChangedEventHandler(NodeChangingEventHandler);
                    ((System.Xml.XmlDocument)_xmlnode).NodeChanging += new global::System.Xml.XmlNodeChangedEventHandler(NodeChangingEventHandler);
                }
            }
            remove
            {
                if ((_nodeChanging != null) && (value != null))
                {
                    _nodeChanging -= value;
                    if (_nodeChanging == null)
                        ((System.Xml.XmlDocument)_xmlnode).NodeChanging -= new global::System.Xml.XmlNodeChangedEventHandler(NodeChangingEventHandler);
                }
            }
        }

        private void NodeChangingEventHandler(object sender, global::System.Xml.XmlNodeChangedEventArgs e)
        {
            if (_nodeChanging != null)
            {
                // Relays the pre-change notification with the sender and arguments wrapped,
                // exactly as NodeChangedEventHandler does.
                _nodeChanging(RetrieveCorrectWrapper((System.Xml.XmlNode)sender), new XmlNodeChangedEventArgs(e));
            }
        }

        /// <summary>
        /// Same add and remove pattern, tied to _nodeInserted and NodeInsertedEventHandler. The
        /// inner document raises this after a node has been inserted.
        /// </summary>
        public event XmlNodeChangedEventHandler NodeInserted
        {
            add
            {
                if (value != null)
                {
                    _nodeInserted += value;
                    ((System.Xml.XmlDocument)_xmlnode).NodeInserted -= new global::System.Xml.XmlNodeChangedEventHandler(NodeInsertedEventHandler);
                    ((System.Xml.XmlDocument)_xmlnode).NodeInserted += new global::System.Xml.XmlNodeChangedEventHandler(NodeInsertedEventHandler);
                }
            }
            remove
            {
                if ((_nodeInserted != null) && (value != null))
                {
                    _nodeInserted -= value;
                    if (_nodeInserted == null)
                        ((System.Xml.XmlDocument)_xmlnode).NodeInserted -= new global::System.Xml.XmlNodeChangedEventHandler(NodeInsertedEventHandler);
                }
            }
        }

        private void NodeInsertedEventHandler(object sender, global::System.Xml.XmlNodeChangedEventArgs e)
        {
            if (_nodeInserted != null)
            {
                // The sender passed on is the wrapped inserted node, and the wrapped arguments
                // carry its new parent.
                _nodeInserted(RetrieveCorrectWrapper((System.Xml.XmlNode)sender), new XmlNodeChangedEventArgs(e));
            }
        }

        /// <summary>
        /// Uses the same pattern with _nodeInserting. The inner document raises this before the
        /// insertion takes place.
        /// </summary>
        public event XmlNodeChangedEventHandler NodeInserting
        {
            add
            {
                if (value != null)
                {
                    _nodeInserting += value;
                    ((System.Xml.XmlDocument)_xmlnode).NodeInserting -= new global::System.Xml.XmlNodeChangedEventHandler(NodeInsertingEventHandler);
                    ((System.Xml.XmlDocument)_xmlnode).NodeInserting += new global::System.Xml.XmlNodeChangedEventHandler(NodeInsertingEventHandler);
                }
            }
            remove
            {
                if ((_nodeInserting != null) && (value != null))
                {
                    _nodeInserting -= value;
                    if (_nodeInserting == null)
                        ((System.Xml.XmlDocument)_xmlnode).NodeInserting -= new global::System.Xml.XmlNodeChangedEventHandler(NodeInsertingEventHandler);
                }
            }
        }

        private void NodeInsertingEventHandler(object sender, global::System.Xml.XmlNodeChangedEventArgs e)
        {
            if (_nodeInserting != null)
            {
                _nodeInserting(RetrieveCorrectWrapper((System.Xml.XmlNode)sender), new XmlNodeChangedEventArgs(e));
            }
        }

        /// <summary>
        /// Same pattern with _nodeRemoved. The inner document raises this after a node has been
        /// taken out of its parent.
        /// </summary>
        public event XmlNodeChangedEventHandler NodeRemoved
        {
            add
            {
                if (value != null)
                {
                    _nodeRemoved += value;
                    ((System.Xml.XmlDocument)_xmlnode).NodeRemoved -= new global::System.Xml.XmlNodeChangedEventHandler(NodeRemovedEventHandler);
                    ((System.Xml.XmlDocument)_xmlnode).NodeRemoved += new global::System.Xml.XmlNodeChangedEventHandler(NodeRemovedEventHandler);
                }
            }
            remove
            {
                if ((_nodeRemoved != null) && (value != null))
                {
                    _nodeRemoved -= value;
                    if (_nodeRemoved == null)
                        ((System.Xml.XmlDocument)_xmlnode).NodeRemoved -= new global::System.Xml.XmlNodeChangedEventHandler(NodeRemovedEventHandler);
                }
            }
        }

        private void NodeRemovedEventHandler(object sender, global::System.Xml.XmlNodeChangedEventArgs e)
        {
            if (_nodeRemoved != null)
            {
                // Relays the removal with the wrapped removed node as sender.
                _nodeRemoved(RetrieveCorrectWrapper((System.Xml.XmlNode)sender), new XmlNodeChangedEventArgs(e));
            }
        }

        /// <summary>
        /// Same pattern with _nodeRemoving. The inner document raises this before the node is
        /// detached.
        /// </summary>
        public event XmlNodeChangedEventHandler NodeRemoving
        {
            add
            {
                if (value != null)
                {
                    _nodeRemoving += value;
                    ((System.Xml.XmlDocument)_xmlnode).NodeRemoving -= new global::System.Xml.XmlNodeChangedEventHandler(NodeRemovingEventHandler);
                    ((System.Xml.XmlDocument)_xmlnode).NodeRemoving += new global::System.Xml.XmlNodeChangedEventHandler(NodeRemovingEventHandler);
                }
            }
            remove
            {
                if ((_nodeRemoving != null) && (value != null))
                {
                    _nodeRemoving -= value;
                    if (_nodeRemoving == null)
                        ((System.Xml.XmlDocument)_xmlnode).NodeRemoving -= new global::System.Xml.XmlNodeChangedEventHandler(NodeRemovingEventHandler);
                }
            }
        }

        private void NodeRemovingEventHandler(object sender, global::System.Xml.XmlNodeChangedEventArgs e)
        {
            if (_nodeRemoving != null)
            {
                // Relays the pending removal to the wrapper subscribers with the sender and
                // arguments re-wrapped.
                _nodeRemoving(RetrieveCorrectWrapper((System.Xml.XmlNode)sender), new XmlNodeChangedEventArgs(e));
            }
        }

        #endregion //Events

        #region Methods

        public override XmlNode CloneNode(bool deep)
        {
            // The inner clone is a new document, wrapped according to its runtime type by
            // RetrieveCorrectWrapper. With deep false, a document clone carries no child nodes.
            return RetrieveCorrectWrapper(((System.Xml.XmlDocument)_xmlnode).CloneNode(deep));
        }

        /// <summary>
        /// System.Xml parses the node type from its string form, such as "element". An unrecognized
        /// type string fails inside the try and is routed to LogAndProcessException.
        /// </summary>
        public virtual XmlNode CreateNode(string nodeTypeString, string name, string namespaceUri)
        {
            try
            {
                return RetrieveCorrectWrapper(((System.Xml.XmlDocument)_xmlnode).CreateNode(nodeTypeString, name, namespaceUri));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create the XmlNode");
            }
        }

        public virtual XmlNode CreateNode(XmlNodeType type, string prefix, string name, string namespaceURI)
        {
            try
            {
                // The Crestron node type is cast by numeric value to System.Xml.XmlNodeType before
                // the inner call. Types that System.Xml cannot create end in
                // LogAndProcessException.
                return RetrieveCorrectWrapper(((System.Xml.XmlDocument)_xmlnode).CreateNode((System.Xml.XmlNodeType)type, prefix, name, namespaceURI));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create the XmlNode");
            }
        }

        public virtual XmlNode CreateNode(XmlNodeType type, string name, string namespaceUri)
        {
            try
            {
                return RetrieveCorrectWrapper(((System.Xml.XmlDocument)_xmlnode).CreateNode((System.Xml.XmlNodeType)type, name, namespaceUri));
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to create the XmlNode");
            }
        }

        /// <summary>
        /// The specific Create methods wrap the result in its concrete wrapper directly, because
        /// System.Xml's return type is already known. They are not guarded by try, so exceptions
        /// pass through unchanged.
        /// </summary>
        public XmlAttribute CreateAttribute(string name)
        {
            return new XmlAttribute(((System.Xml.XmlDocument)_xmlnode).CreateAttribute(name));
        }

        public XmlAttribute CreateAttribute(string qualifiedName, string namespaceURI)
        {
            return new XmlAttribute(((System.Xml.XmlDocument)_xmlnode).CreateAttribute(qualifiedName, namespaceURI));
        }

        public virtual XmlAttribute CreateAttribute(string prefix, string localName, string namespaceURI)
        {
            return new XmlAttribute(((System.Xml.XmlDocument)_xmlnode).CreateAttribute(prefix, localName, namespaceURI));
        }

        public virtual XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            // The new element belongs to this document but is not yet in the tree; it must be
            // appended somewhere to become part of the content.
            return new XmlElement(((System.Xml.XmlDocument)_xmlnode).CreateElement(prefix, localName, namespaceURI));
        }

        public virtual XmlElement CreateElement(string name)
        {
            return new XmlElement(((System.Xml.XmlDocument)_xmlnode).CreateElement(name));
        }

        public virtual XmlElement CreateElement(string qualifiedName, string namespaceUri)
        {
            return new XmlElement(((System.Xml.XmlDocument)_xmlnode).CreateElement(qualifiedName, namespaceUri));
        }

        public virtual XmlEntityReference CreateEntityReference(string name)
        {
            return new XmlEntityReference(((System.Xml.XmlDocument)_xmlnode).CreateEntityReference(name));
        }

        public virtual XmlCDataSection CreateCDataSection(string data)
        {
            return new XmlCDataSection(((System.Xml.XmlDocument)_xmlnode).CreateCDataSection(data));
        }

        public virtual XmlProcessingInstruction CreateProcessingInstruction(string target, string data)
        {
            return new XmlProcessingInstruction(((System.Xml.XmlDocument)_xmlnode).CreateProcessingInstruction(target, data));
        }

        public virtual XmlDocumentFragment CreateDocumentFragment()
        {
            return new XmlDocumentFragment(((System.Xml.XmlDocument)_xmlnode).CreateDocumentFragment());
        }

        public virtual XmlDeclaration CreateXmlDeclaration(string version, string encoding, string standalone)
        {
            // System.Xml validates the three values, and any exception it raises reaches the
            // caller unwrapped.
            return new XmlDeclaration(((System.Xml.XmlDocument)_xmlnode).CreateXmlDeclaration(version, encoding, standalone));
        }

        public virtual XmlComment CreateComment(string data)
        {
            return new XmlComment(((System.Xml.XmlDocument)_xmlnode).CreateComment(data));
        }

        public virtual XmlSignificantWhitespace CreateSignificantWhitespace(string text)
        {
            // Goes through System.Xml's public factory. The reflective constructors of the
            // whitespace wrappers below are the other way to build these node types.
            return new XmlSignificantWhitespace(((System.Xml.XmlDocument)_xmlnode).CreateSignificantWhitespace(text));
        }

        public virtual XmlWhitespace CreateWhitespace(string text)
        {
            return new XmlWhitespace(((System.Xml.XmlDocument)_xmlnode).CreateWhitespace(text));
        }

        public virtual XmlText CreateTextNode(string text)
        {
            return new XmlText(((System.Xml.XmlDocument)_xmlnode).CreateTextNode(text));
        }

        public virtual XmlNode ImportNode(XmlNode node, bool deep)
        {
            try
            {
                // The node is unwrapped inside the try, so a null node also goes to
                // LogAndProcessException. The imported copy belongs to this document but still has
                // to be inserted into the tree.
                return RetrieveCorrectWrapper(((System.Xml.XmlDocument)_xmlnode).ImportNode(node._xmlnode, deep));
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to import the XmlNode");
            }
        }

        public virtual void Load(Stream inStream)
        {
            try
            {
                // InternalStream hands the underlying .NET stream to System.Xml. This null check
                // is inside the try as well, so it too reaches the caller through
                // LogAndProcessException.
                if (inStream == null)
                {
                    throw new ArgumentNullException("inStream");
                }
                ((System.Xml.XmlDocument)_xmlnode).Load(inStream.InternalStream);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to load the XML document from the stream");
            }
        }

        public virtual void Load(TextReader txtReader)
        {
            try
            {
                // The TextReader wrapper is unwrapped through InternalReader, with the same
                // guarded null check as the Stream overload.
                if (txtReader == null)
                {
                    throw new ArgumentNullException("txtReader");
                }
                ((System.Xml.XmlDocument)_xmlnode).Load(txtReader.InternalReader);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to load the XML document from the TextReader");
            }
        }

        public virtual void Load(string filename)
        {
            try
            {
                // The filename is passed by ref, so whatever path CreateDirAndCheckFile leaves in
                // it is the path the inner Load opens, checked with FileMode.Open.
                Crestron.SimplSharp.CrestronIO.FileStream.CreateDirAndCheckFile(ref filename, System.IO.FileMode.Open);
                ((System.Xml.XmlDocument)_xmlnode).Load(filename);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to load the XML document from the URI");
            }
        }

        /// <summary>
        /// Uses the base _reader field, which XmlNodeReader fills in its constructor, so any
        /// wrapper reader that sets _reader can be loaded. A null reader fails inside the try.
        /// </summary>
        public virtual void Load(XmlReader reader)
        {
            try
            {
                ((System.Xml.XmlDocument)_xmlnode).Load(reader._reader);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to load the XML document from the XmlReader");
            }
        }

        /// <summary>
        /// The string is parsed as the whole document, replacing any existing content; malformed
        /// XML is routed through LogAndProcessException.
        /// </summary>
        public virtual void LoadXml(string xml)
        {
            try
            {
                ((System.Xml.XmlDocument)_xmlnode).LoadXml(xml);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to load XML data");
            }
        }

        public virtual XmlNode ReadNode(XmlReader reader)
        {
            // Reads one node from the reader's current position and wraps it by its runtime type.
            // The call is unguarded, so reader errors propagate as they were raised.
            return RetrieveCorrectWrapper(((System.Xml.XmlDocument)_xmlnode).ReadNode(reader._reader));
        }

        public virtual void Save(Stream outStream)
        {
            try
            {
                // The output stream is unwrapped through InternalStream, and a null stream is
                // routed like any other failure.
                if (outStream == null)
                {
                    throw new ArgumentNullException("outStream");
                }
                ((System.Xml.XmlDocument)_xmlnode).Save(outStream.InternalStream);
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to save to the specified Stream");
            }
        }

        public virtual void Save(XmlWriter w)
        {
            // Writes through the wrapper's _writer field, so a null writer fails inside the try.
            try
            {
                ((System.Xml.XmlDocument)_xmlnode).Save(w._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to save to the specified XmlWriter");
            }
        }

        public virtual void Save(string filename)
        {
            try
            {
                // Passes FileMode.OpenOrCreate where Load(string) passes Open. The filename is
                // again taken by ref before the inner Save uses it.
                Crestron.SimplSharp.CrestronIO.FileStream.CreateDirAndCheckFile(ref filename, System.IO.FileMode.OpenOrCreate);
                ((System.Xml.XmlDocument)_xmlnode).Save(filename);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to save to the specified file");
            }
        }

        public virtual void Save(TextWriter writer)
        {
            try
            {
                // The TextWriter wrapper is unwrapped through InternalWriter after the guarded
                // null check.
                if (writer == null)
                {
                    throw new ArgumentNullException("writer");
                }
                ((System.Xml.XmlDocument)_xmlnode).Save(writer.InternalWriter);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to save to the specified TextWriter");
            }
        }

        public override void WriteContentTo(XmlWriter xw)
        {
            // WriteContentTo and WriteTo both unwrap the writer through _writer inside the try, so
            // a null argument ends in LogAndProcessException.
            try
            {
                ((System.Xml.XmlDocument)_xmlnode).WriteContentTo(xw._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        public override void WriteTo(XmlWriter w)
        {
            try
            {
                ((System.Xml.XmlDocument)_xmlnode).WriteTo(w._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        public virtual XmlNodeList GetElementsByTagName(string name)
        {
            // System.Xml's matching node list is wrapped in a new XmlNodeList. The name "*"
            // matches every element.
            return new XmlNodeList(((System.Xml.XmlDocument)_xmlnode).GetElementsByTagName(name));
        }


        public virtual XmlNodeList GetElementsByTagName(string localName, string namespaceURI)
        {
            return new XmlNodeList(((System.Xml.XmlDocument)_xmlnode).GetElementsByTagName(localName, namespaceURI));
        }

        #endregion //Methods

    }

    /// <summary>
    /// Wraps a System.Xml significant-whitespace node held in _xmlnode. Its members forward to that
    /// node and re-wrap any node results.
    /// </summary>
    public class XmlSignificantWhitespace : XmlCharacterData
    {
        internal XmlSignificantWhitespace(System.Xml.XmlSignificantWhitespace whitespace)
        {
            // Wraps a node that already exists, for example one returned by
            // XmlDocument.CreateSignificantWhitespace.
            _xmlnode = whitespace;
        }

        protected internal XmlSignificantWhitespace(string strData, XmlDocument doc)
        {
            try
            {
                // The System.Xml constructor taking a string and a document is not public, so it
                // is looked up by reflection with NonPublic and Instance flags and the exact
                // parameter types.
                ConstructorInfo ctor = typeof(System.Xml.XmlSignificantWhitespace).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(System.Xml.XmlDocument) }, null);
                if (ctor != null)
                {
                    // The document is unwrapped through doc._xmlnode, so a null doc fails here.
                    // Any exception thrown by the constructor is wrapped by Invoke in a
                    // TargetInvocationException before the catch sees it.
                    _xmlnode = (System.Xml.XmlSignificantWhitespace)ctor.Invoke(new object[] { strData, doc._xmlnode });
                }
                else
                {
                    // Thrown inside the try, so a missing constructor also reaches the caller
                    // through LogAndProcessException with the same message.
                    throw new ArgumentException("Unable to create the XmlSignificantWhitespace with the specified string and XmlDocument");
                }
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to create the XmlSignificantWhitespace with the specified string and XmlDocument");
            }
        }

        public override XmlNode CloneNode(bool deep)
        {
            // The clone is re-wrapped by its runtime type. Whitespace nodes have no children, so
            // deep has no visible effect.
            return RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }

        public override void WriteContentTo(XmlWriter w)
        {
            try
            {
                // This null check runs inside the try, so the caller receives what
                // LogAndProcessException returns, not this ArgumentNullException directly.
                if (w == null)
                {
                    throw new ArgumentNullException("w", "value cannot be null");
                }
                _xmlnode.WriteContentTo(w._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        public override void WriteTo(XmlWriter w)
        {
            try
            {
                if (w == null)
                {
                    throw new ArgumentNullException("w", "value cannot be null");
                }
                // Writes the whitespace node itself through the unwrapped writer, under the same
                // null guard as WriteContentTo.
                _xmlnode.WriteTo(w._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        public override string LocalName
        {
            get
            {
                return _xmlnode.LocalName;
            }
        }

        public override string Name
        {
            get
            {
                return _xmlnode.Name;
            }
        }

        public override XmlNodeType NodeType
        {
            // Converted by numeric value, so it relies on the same enum numbering as the reader's
            // NodeType.
            get { return (XmlNodeType)_xmlnode.NodeType; }
        }

        public override XmlNode ParentNode
        {
            // The parent can be any node type, so RetrieveCorrectWrapper picks the wrapper.
            get { return RetrieveCorrectWrapper(_xmlnode.ParentNode); }
        }

        public override string Value
        {
            get
            {
                return _xmlnode.Value;
            }
            set
            {
                // The value is assigned straight to the inner node, which checks the new text.
                _xmlnode.Value = value;
            }
        }
    }


    /// <summary>
    /// Wraps a System.Xml insignificant-whitespace node. Apart from the node type it wraps, it
    /// works like XmlSignificantWhitespace.
    /// </summary>
    public class XmlWhitespace : XmlCharacterData
    {
        internal XmlWhitespace(System.Xml.XmlWhitespace whitespace)
        {
            _xmlnode = whitespace;
        }

        protected internal XmlWhitespace(string strData, XmlDocument doc)
        {
            try
            {
                // Finds the non-public (string, XmlDocument) constructor by reflection, since the
                // public route is XmlDocument.CreateWhitespace.
                ConstructorInfo ctor = typeof(System.Xml.XmlWhitespace).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(System.Xml.XmlDocument) }, null);
                if (ctor != null)
                {
                    // A null doc fails on the _xmlnode access, and constructor errors arrive
                    // wrapped by Invoke; both are routed to LogAndProcessException.
                    _xmlnode = (System.Xml.XmlWhitespace)ctor.Invoke(new object[] { strData, doc._xmlnode });
                }
                else
                {
                    // Raised inside the try, so a missing constructor reaches the caller through
                    // LogAndProcessException.
                    throw new ArgumentException("Unable to create the XmlWhitespace with the specified string and XmlDocument");
                }
            }
            catch(Exception e)
            {
                throw e.LogAndProcessException("Unable to create the XmlWhitespace with the specified string and XmlDocument");
            }
        }

        public override string LocalName
        {
            get
            {
                return _xmlnode.LocalName;
            }
        }

        public override string Name
        {
            get
            {
                return _xmlnode.Name;
            }
        }

        public override XmlNodeType NodeType
        {
            get { return (XmlNodeType)_xmlnode.NodeType; }
        }

        public override XmlNode ParentNode
        {
            // The parent is re-wrapped by its runtime type through RetrieveCorrectWrapper.
            get { return RetrieveCorrectWrapper(_xmlnode.ParentNode); }
        }

        public override string Value
        {
            get
            {
                return _xmlnode.Value;
            }
            set
            {
                // The value is assigned straight to the inner node, which checks the text it is
                // given.
                _xmlnode.Value = value;
            }
        }

        public override XmlNode CloneNode(bool deep)
        {
            // The clone is re-wrapped by its runtime type rather than built with the internal
            // constructor.
            return RetrieveCorrectWrapper(_xmlnode.CloneNode(deep));
        }

        public override void WriteContentTo(XmlWriter w)
        {
            try
            {
                // This guard sits inside the try, so a null writer is routed through
                // LogAndProcessException like any write failure.
                if (w == null)
                {
                    throw new ArgumentNullException("w", "value cannot be null");
                }
                _xmlnode.WriteContentTo(w._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        public override void WriteTo(XmlWriter w)
        {
            try
            {
                if (w == null)
                {
                    // Same guard as WriteContentTo; the whitespace node itself is written through
                    // _writer.
                    throw new ArgumentNullException("w", "value cannot be null");
                }
                _xmlnode.WriteTo(w._writer);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }
    }
}
