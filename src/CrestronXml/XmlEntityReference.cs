using System;
using System.Reflection;
using System.Xml;


namespace Crestron.SimplSharp.CrestronXml
{
	/// <summary>
	/// Represents an entity reference node.
	/// </summary>
	public class XmlEntityReference : XmlLinkedNode
	{
        internal XmlEntityReference(System.Xml.XmlEntityReference xmlEntityReference)
        {
            _xmlnode = xmlEntityReference;
        }

        /// <summary>
        /// Intentionally protected.
        /// Used by <see cref="Crestron.SimplSharp.CrestronXml.XmlDocument"/> to construct
        /// <see cref="Crestron.SimplSharp.CrestronXml.XmlEntityReference"/> node.
        /// </summary>
        protected internal XmlEntityReference(string name, XmlDocument doc)
        {
            try
            {
                ConstructorInfo ctor = typeof(System.Xml.XmlEntityReference).GetConstructor(BindingFlags.Instance |
                                                                                   BindingFlags.NonPublic,
                                                                                   null,
                                                                                   new Type[] { typeof(string), typeof(System.Xml.XmlDocument) },
                                                                                   null);

                if (ctor != null)
                {
                    _xmlnode = (System.Xml.XmlEntityReference)ctor.Invoke(new object[] { name, doc._xmlnode });
                }
                else
                {
                    throw new ArgumentException("Unable to create XmlEntityReference with the string, XmlDocument");
                }
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create XmlEntityReference for '{0}, {1}", name, doc);
            }
		}

        #region Properties

        /// <summary>
        /// Gets the base Uniform Resource Identifier (URI) of the current node.
        /// </summary>
        public override string BaseURI
        { get { return _xmlnode.BaseURI; } }

        /// <summary>
        /// Gets a value indicating whether the current node is read-only.
        /// </summary>
        public override bool IsReadOnly
        { get { return _xmlnode.IsReadOnly; } }

        /// <summary>
        /// Gets the name of the current node without the namespace prefix.
        /// </summary>
        public override string LocalName
        { get { return _xmlnode.LocalName; } }

        /// <summary>
        /// Gets the qualified name of the node, <see cref="XmlNode.LocalName"/>.
        /// </summary>
        public override string Name
        { get { return _xmlnode.Name; } }

        /// <summary>
        /// Gets the node type, which is XmlNodeType.EntityReference for an entity reference node.
        /// </summary>
        public override XmlNodeType NodeType
        { get { return (XmlNodeType)_xmlnode.NodeType; } }

        /// <summary>
        /// Gets or sets the value of the node.
        /// </summary>
        public override String Value
        {
            get
            {
                return _xmlnode.Value;
            }
            set
            {
                _xmlnode.Value = value;
            }
        }

        #endregion
        #region Methods
    
        /// <summary>
        /// Creates a duplicate of this node.
        /// </summary>
        /// <param name="deep">true to recursively clone the subtree under the specified node;
        /// false to clone only the node itself.</param>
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
        /// <param name="w">The XmlWriter to which to save the children 
        /// of the node. Must not be null.</param>
        /// <remarks>
        /// Because entity references are read-only, the expansion that comes
        ///  from the entity declarations is written.
        /// </remarks>
        public override void WriteContentTo(XmlWriter w)
        {
            try
            {
                if (w == null) { throw new ArgumentNullException("w", "value cannot be null"); }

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
        /// <remarks>
        /// The WriteTo method is similar to the WriteContentTo method except
        /// for how attributes are handled.
        /// </remarks>
        /// <param name="w">The XmlWriter to which to save 
        /// the node. Must not be null.</param>
        public override void WriteTo(XmlWriter w)
        {
            try
            {
                if (w == null) { throw new ArgumentNullException("w", "value cannot be null"); }

                _xmlnode.WriteTo(w._writer);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        #endregion
    }
}
