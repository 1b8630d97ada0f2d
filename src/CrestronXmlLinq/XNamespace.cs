/*
 * Wraps a library XNamespace for building and comparing qualified names. Namespaces come from Get,
 * from the implicit string conversion or from the None, Xml and Xmlns properties, and each of
 * these returns a new wrapper. Equality and hashing go through the wrapped namespace, so separate
 * wrappers of one namespace compare equal.
 */
namespace Crestron.SimplSharp.CrestronXmlLinq
{
	public sealed class XNamespace
	{
		internal System.Xml.Linq.XNamespace _xNamespace;

		internal XNamespace(System.Xml.Linq.XNamespace xNamespace)
		{
			_xNamespace = xNamespace;
		}
		public static bool operator != (XNamespace left, XNamespace right)
		{
			return !(left == right);
		}
		public static XName operator + (XNamespace ns, string localName)
		{
			// The library combines the namespace with the local name, so a namespace of urn:a plus
			// "item" yields a name equal to XName.Get("item", "urn:a").
			return new XName(ns._xNamespace + localName);
		}
		public static bool operator == (XNamespace left, XNamespace right)
		{
			// Both operands null, or the same object, returns true. Exactly one null returns false
			// before Equals is called.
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
		public static implicit operator XNamespace (string namespaceName)
		{
			// A null string converts to a null namespace and is never passed to Get.
			if (namespaceName != null)
			{
				return Get(namespaceName);
			}
			return null;
		}
		public string NamespaceName
		{
			get
			{
				return _xNamespace.NamespaceName;
			}
		}
		public static XNamespace None
		{
			get
			{
				// Returns a new wrapper on every read, but == still holds between two reads
				// because the comparison goes through the wrapped namespace.
				return new XNamespace(System.Xml.Linq.XNamespace.None);
			}
		}
		public static XNamespace Xml
		{
			get
			{
				return new XNamespace(System.Xml.Linq.XNamespace.Xml);
			}
		}
		public static XNamespace Xmlns
		{
			get
			{
				return new XNamespace(System.Xml.Linq.XNamespace.Xmlns);
			}
		}
		public override bool Equals(object obj)
		{
			return (obj is XNamespace) && _xNamespace.Equals(((XNamespace)obj)._xNamespace);
		}
		public static XNamespace Get(string namespaceName)
		{
			return new XNamespace(System.Xml.Linq.XNamespace.Get(namespaceName));
		}
		public override int GetHashCode()
		{
			return _xNamespace.GetHashCode();
		}
		public XName GetName(string localName)
		{
			// Gives the same name as the + operator with this local name.
			return new XName(_xNamespace.GetName(localName));
		}
		public override string ToString()
		{
			return _xNamespace.ToString();
		}
	}
}
