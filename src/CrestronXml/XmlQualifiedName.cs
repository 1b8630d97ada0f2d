/*
 * Wraps a System.Xml qualified name, made of a local name plus a namespace, and forwards its
 * properties, hashing and formatting to the framework object. Equality is by value because it
 * relies on the framework type's == operator. Two separately built names with the same name and
 * namespace therefore compare equal, unlike the reference comparison XmlNode uses.
 */
using System;
using Crestron.SimplSharp.Scripting;

namespace Crestron.SimplSharp.CrestronXml
{
    public sealed class XmlQualifiedName
    {
        public XmlQualifiedName()
        {
            _xmlQualifiedName = new System.Xml.XmlQualifiedName();
        }

        internal XmlQualifiedName(System.Xml.XmlQualifiedName xmlQualifiedName)
        {
            _xmlQualifiedName = xmlQualifiedName;
        }

        public XmlQualifiedName(string name)
        {
            _xmlQualifiedName = new System.Xml.XmlQualifiedName(name);
        }

        public XmlQualifiedName(string name, string ns)
        {
            _xmlQualifiedName = new System.Xml.XmlQualifiedName(name, ns);
        }

        /// <summary>
        /// One shared instance created at type load, so comparisons against Empty go through the
        /// value-based == and do not depend on reference identity.
        /// </summary>
        public static readonly XmlQualifiedName Empty = new XmlQualifiedName(string.Empty);

        public bool IsEmpty
        {
            get { return _xmlQualifiedName.IsEmpty; }
        }

        public string Name
        {
            get { return _xmlQualifiedName.Name; }
        }

        public string Namespace
        {
            get { return _xmlQualifiedName.Namespace; }
        }

        public override bool Equals(object other)
        {
            var xmlQualifiedName = other as XmlQualifiedName;
            // The null test uses this class's overloaded != operator, which compares the wrapped
            // names rather than the wrapper references.
            return xmlQualifiedName != null && _xmlQualifiedName.Equals(xmlQualifiedName._xmlQualifiedName);
        }

        public override int GetHashCode()
        {
            return _xmlQualifiedName.GetHashCode();
        }

        public override string ToString()
        {
            return _xmlQualifiedName.ToString();
        }

        public static string ToString(string name, string ns)
        {
            try
            {
                // These explicit null checks throw inside the try, so they are also reported
                // through LogAndProcessException.
                if (name == null) throw new ArgumentNullException("name");
                if (ns == null) throw new ArgumentNullException("ns");
                // The framework joins the two parts with a colon. For example, ("item", "urn:x")
                // gives "urn:x:item".
                return System.Xml.XmlQualifiedName.ToString(name, ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException("Unable to return the string value.");
            }
        }

        #region Overloaded operators

        public static bool operator ==(XmlQualifiedName a, XmlQualifiedName b)
        {
            var l = ReferenceEquals(a, null) ? null : a._xmlQualifiedName;
            var r = ReferenceEquals(b, null) ? null : b._xmlQualifiedName;
            // Uses System.Xml.XmlQualifiedName's overloaded ==, which compares name and namespace,
            // so new XmlQualifiedName("a", "urn:x") == new XmlQualifiedName("a", "urn:x") is true.
            // Two null wrappers are also equal.
            return l == r;
        }

        public static bool operator !=(XmlQualifiedName a, XmlQualifiedName b)
        {
            return !(a == b);
        }

        #endregion

        /// <summary>
        /// Internal so that other wrappers in the assembly can reach the framework name.
        /// </summary>
        internal System.Xml.XmlQualifiedName _xmlQualifiedName;
    }
}
