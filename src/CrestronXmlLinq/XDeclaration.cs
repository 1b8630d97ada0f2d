/*
 * Wraps a library XML declaration, passing reads and writes of version, encoding and standalone
 * straight through to it and comparing instances by the identity of the wrapped declaration.
 */
namespace Crestron.SimplSharp.CrestronXmlLinq
{
	public class XDeclaration
	{
        internal System.Xml.Linq.XDeclaration _xdeclaration;

		public XDeclaration (string version, string encoding, string standalone)
		{
            _xdeclaration = new System.Xml.Linq.XDeclaration(version, encoding, standalone);
		}
		public XDeclaration (XDeclaration other)
		{
			// A null source is raised as ArgumentException rather than ArgumentNullException.
			if (other == null)
			{
				throw new System.ArgumentException("value cannot be null", "other");
			}
			// Builds a separate library declaration from the other's values, so a later property
			// change on one wrapper does not reach the other, and the two compare unequal.
			_xdeclaration = new System.Xml.Linq.XDeclaration (other._xdeclaration);
		}
        /// <summary>
        /// Shares the given library instance instead of copying it, so wrappers made this way over
        /// one declaration compare equal.
        /// </summary>
        internal XDeclaration(System.Xml.Linq.XDeclaration other)
		{
			_xdeclaration = other;
		}
		public override string ToString ()
		{
			return _xdeclaration.ToString ();
		}
		public string Encoding
		{
			get
			{
				return _xdeclaration.Encoding;
			}
			set
			{
				_xdeclaration.Encoding = value;
			}
		}
		public string Standalone
		{
			get
			{
				return _xdeclaration.Standalone;
			}
			set
			{
				_xdeclaration.Standalone = value;
			}
		}
		public string Version
		{
			get
			{
				return _xdeclaration.Version;
			}
			set
			{
				_xdeclaration.Version = value;
			}
		}
		public static bool operator == (XDeclaration left, XDeclaration right)
		{
			System.Xml.Linq.XDeclaration cleftDec = object.ReferenceEquals(left, null) ? null : left._xdeclaration;
			System.Xml.Linq.XDeclaration crightDec = object.ReferenceEquals(right, null) ? null : right._xdeclaration;
			// Compares identity and never field values: two declarations that both hold version
			// 1.0 and encoding utf-8 are unequal unless they share one library object.
			return object.ReferenceEquals(cleftDec, crightDec);
		}
		public static bool operator != (XDeclaration obj1, XDeclaration obj2)
		{
			return !(obj1 == obj2);
		}
		public override int GetHashCode ()
		{
			return _xdeclaration.GetHashCode ();
		}
		public override bool Equals (object obj)
		{
			return (obj is XDeclaration) && object.ReferenceEquals (_xdeclaration, ((XDeclaration)obj)._xdeclaration);
		}
	}
}
