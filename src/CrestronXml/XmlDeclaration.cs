using System;
using System.Reflection;
using System.Xml;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Represents the XML declaration node &lt; ?xml version='1.0'...?&gt;.
    /// </summary>
    public class XmlDeclaration : XmlLinkedNode
    {
        internal XmlDeclaration()
        { }
        internal XmlDeclaration(System.Xml.XmlDeclaration node)
        {
            _xmlnode = node;
        }
        /// <summary>
        /// Intentionally protected.
        /// Used by <see cref="Crestron.SimplSharp.CrestronXml.XmlDocument"/> to construct
        /// <see cref="Crestron.SimplSharp.CrestronXml.XmlDeclaration"/> node.
        /// </summary>
        protected internal XmlDeclaration(String version, String encoding, String standalone, XmlDocument doc) 
        {
            try
            {
                ConstructorInfo ctor = typeof(System.Xml.XmlDeclaration).GetConstructor(BindingFlags.Instance |
                                                                                   BindingFlags.NonPublic,
                                                                                   null,
                                                                                   new Type[] { typeof(string),typeof(string), typeof(string), typeof(System.Xml.XmlDocument) },
                                                                                   null);

                if (ctor != null)
                {
                    _xmlnode = (System.Xml.XmlDeclaration)ctor.Invoke(new object[] { version, encoding, standalone, doc._xmlnode });
                }
                else
                {
                    throw new ArgumentException("Unable to create XmlDeclaration with the string, string, string, XmlDocument");
                }
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create XmlDeclaration for '{0}, {1}, {2}, {3}", version, encoding, standalone, doc);
            }
		}

        #region Properties

		/// <summary>
        /// Gets or sets the encoding level of the XML document.
        /// </summary>
        public String Encoding
        {
            get
            {
                return ((System.Xml.XmlDeclaration)_xmlnode).Encoding;
            }
            set
            {
                ((System.Xml.XmlDeclaration)_xmlnode).Encoding = value;
            }
        }

		/// <summary>
        /// Gets or sets the concatenated values of the XmlDeclaration.
        /// </summary>
        public override String InnerText
        {
            set
            {
                try
                {
                    _xmlnode.InnerText = value;
                }
                catch (Exception ex)
                {
                    throw ex.LogAndProcessException("Unable to set InnerText");
                }
            }
            get
            { return _xmlnode.InnerText; }
        }

        /// <summary>
        /// Gets the name of the current node with the namespace prefix removed. 
        /// For <see cref="Crestron.SimplSharp.CrestronXml.XmlDeclaration"/> nodes, returns "xml".
        /// </summary>
        /// <returns>
        /// The name of the node with the namespace prefix removed. For 
        /// <see cref="Crestron.SimplSharp.CrestronXml.XmlDeclaration"/> nodes, this is the value xml.
        /// </returns>
        public override string LocalName
        {
            get { return _xmlnode.LocalName; }
        }

        /// <summary>
        /// Gets the name of the node. For <see cref="Crestron.SimplSharp.CrestronXml.XmlDeclaration"/> nodes, this is the value xml.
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
        /// Gets or sets the value of the Standalone property
        /// in between the XML declaration element.
        /// </summary>
        public String Standalone
        {
            get
            {
                return ((System.Xml.XmlDeclaration)_xmlnode).Standalone;
            }
            set
            {
                ((System.Xml.XmlDeclaration)_xmlnode).Standalone = value;
            }
        }
       
        /// <summary>
        /// Gets or sets the value of the node. For <see cref="Crestron.SimplSharp.CrestronXml.XmlDeclaration"/> nodes,
        /// this is the value of all the declarations, that is,
        /// version + encoding + standalone.
        /// </summary>
        public override string Value
        {
            get
            { return _xmlnode.Value; }
            set
            {
                _xmlnode.Value = value;
            }
        }

        /// <summary>
        /// Gets the version number of the XML document.
        /// </summary>
        public String Version
        {
            get
            {
                return ((System.Xml.XmlDeclaration)_xmlnode).Version;
            }
        }
        #endregion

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
        /// The XmlWriter to which you want to save.
        /// </param>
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
        /// <param name="w">
        /// The XmlWriter to which you want to save.
        /// </param>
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
