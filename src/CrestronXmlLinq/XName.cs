/*
 * Wraps a library XName and exposes its local name, namespace, lookup and comparison. Names come
 * from Get, from the implicit string conversion or from XNamespace, and each of these returns a
 * new wrapper. Equality and hashing delegate to the wrapped name, so separate wrappers of the same
 * name still compare equal and hash alike.
 */
namespace Crestron.SimplSharp.CrestronXmlLinq
{
	public sealed class XName : System.IEquatable<XName>
    {
        internal System.Xml.Linq.XName _xname;
        internal XName(System.Xml.Linq.XName xname)
        {
            _xname = xname;
        }
        public static bool operator != (XName left, XName right)
        {
            return !(left == right);
        }
        public static bool operator == (XName left, XName right)
        {
            // The same reference, including both operands null, returns true at once. Exactly one
            // null returns false, so Equals is only reached with two non-null operands.
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }
            else if ((object)left == null || (object)right == null)
            {
                return false;
            }
            return left.Equals(right);
        }
        public static implicit operator XName (string expandedName)
        {
            // A null string converts to a null name and is never passed to Get.
            if (expandedName != null)
            {
                return Get(expandedName);
            }
            return null;
        }
        public string LocalName
        {
            get
            {
                return _xname.LocalName;
            }
        }
        public XNamespace Namespace
        {
            get
            {
                // Returns a new wrapper on each read, so compare results with == or Equals rather
                // than by reference.
                return new XNamespace(_xname.Namespace);
            }
        }
        public string NamespaceName
        {
            get
            {
                return _xname.NamespaceName;
            }
        }
        public override bool Equals(object obj)
        {
            return (obj is XName) && _xname.Equals(((XName)obj)._xname);
        }
        bool System.IEquatable<XName>.Equals(XName obj)
        {
            return _xname.Equals(obj._xname);
        }
        public static XName Get(string expandedName)
        {
            // The library parses an expanded name: "{urn:a}item" gives namespace urn:a and local
            // name item, and "item" alone has no namespace.
            return new XName(System.Xml.Linq.XName.Get(expandedName));
        }
        public static XName Get(string localName, string namespaceName)
        {
            return new XName(System.Xml.Linq.XName.Get(localName, namespaceName));
        }
        public override int GetHashCode()
        {
            return _xname.GetHashCode();
        }
        public override string ToString()
        {
            return _xname.ToString();
        }
    }
}
