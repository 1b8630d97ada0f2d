/*
 * Wraps a library streaming element so SDK code can build lazily written XML from an SDK name and
 * content. Each constructor checks the name, passes every content item through XNode.stripCrestron
 * and builds the library element. Any failure is logged only when extra logging is on, then
 * rethrown unchanged. Text output and equality both delegate to the wrapped element, and two
 * wrappers are equal only when they hold the very same library instance.
 */
using System.Xml.Linq;

namespace Crestron.SimplSharp.CrestronXmlLinq
{
    public class XStreamingElement
	{
        /// <summary>
        /// Set only by the constructors and read by every other member.
        /// </summary>
        internal System.Xml.Linq.XStreamingElement _xstreamelement;

		public XStreamingElement (XName name)
		{
			try{
				// A null name is raised as ArgumentException, so the catch below logs and rethrows
				// it like any other failure.
				if (name == null)
				{
					throw new System.ArgumentException("value cannot be null", "name");
				}
				_xstreamelement = new System.Xml.Linq.XStreamingElement(name._xname);
			}
			catch(System.Exception e){
				string str = string.Format("Unable to create a XStreamingElement obj");
				if (InitialParametersClass.IsShowExtraEnabled) {
					ErrorLog.Exception(str, e);
				}
				// A bare throw keeps the original exception type and stack trace for the caller.
				throw;
			}
		}
		public XStreamingElement (XName name, params object[] content)
		{
			try{
				if (name == null)
				{
					throw new System.ArgumentException("value cannot be null", "name");
				}
				object[] result = null;
				// A null content array stays null and is passed on as null. Otherwise each item
				// goes into the same index of a new array, and the caller's array is not written
				// to.
				if (content != null)
				{
					result = new object[content.Length];
					for (int i = 0; i < content.Length; i++)
					{
                        XNode.stripCrestron(content[i], ref result[i]);
					}
				}
				_xstreamelement = new System.Xml.Linq.XStreamingElement (name._xname, result);
			}
			catch(System.Exception e){
				string str = string.Format("Unable to create an XStreamingElement obj");
				if (InitialParametersClass.IsShowExtraEnabled) {
					ErrorLog.Exception(str, e);
				}
				throw;
			}
		}
		public XStreamingElement (XName name, object content)
		{
			try{
				if (name == null)
				{
					throw new System.ArgumentException("value cannot be null", "name");
				}
				object result = new object();
                XNode.stripCrestron(content, ref result);
				_xstreamelement = new System.Xml.Linq.XStreamingElement (name._xname, result);
			}
			catch(System.Exception e){
				string str = string.Format("Unable to create an XStreamingElement obj");
				if (InitialParametersClass.IsShowExtraEnabled) {
					ErrorLog.Exception(str, e);
				}
				throw;
			}
		}
		public override string ToString ()
		{
			return _xstreamelement.ToString ();
		}
		public string ToString (SaveOptions options)
		{
			return _xstreamelement.ToString (options);
		}
		public static bool operator == (XStreamingElement left, XStreamingElement right)
		{
			System.Xml.Linq.XStreamingElement cleftElement = object.ReferenceEquals(left, null) ? null : left._xstreamelement;
			System.Xml.Linq.XStreamingElement crightElement = object.ReferenceEquals(right, null) ? null : right._xstreamelement;
			// Compares the wrapped elements by reference: two null operands, or two wrappers
			// around one library instance, are equal, and a non-null wrapper never equals null.
			return object.ReferenceEquals(cleftElement, crightElement);
		}
		public static bool operator != (XStreamingElement obj1, XStreamingElement obj2)
		{
			return !(obj1 == obj2);
		}
		public override int GetHashCode ()
		{
			return _xstreamelement.GetHashCode ();
		}
		public override bool Equals (object obj)
		{
			return (obj is XStreamingElement) && object.ReferenceEquals (_xstreamelement, ((XStreamingElement)obj)._xstreamelement);
		}
	}
}
