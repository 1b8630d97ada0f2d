/*
 * Wraps a System.Xml.Linq element held in the inherited _xobject field; most members cast that
 * field, forward to the matching library call and wrap any node or attribute that comes back.
 * Constructors either adopt an existing node or build a new one after unwrapping wrapper
 * arguments, with stripCrestron applied to loose object content. Queries copy their results into
 * Lists of new wrappers over the same underlying nodes. The explicit operators parse Value into
 * numbers, booleans, Guids, TimeSpans and DateTimes, and many constructors, mutators and casts
 * write failures to ErrorLog when IsShowExtraEnabled is set, then rethrow.
 */
namespace Crestron.SimplSharp.CrestronXmlLinq
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
    using Crestron.SimplSharp.CrestronXmlLinq;
    using Crestron.SimplSharp.CrestronXml;
    using Crestron.SimplSharpCustomAttributes;
    using Crestron.SimplSharp.CrestronSockets;
    using System.Xml.Linq;

    public class XElement : XContainer
    {
        /// <summary>
        /// Adopts the given node without copying it, so this wrapper and any other wrapper over the
        /// same node see each other's changes; the query methods below use this to return wrappers
        /// over live tree nodes.
        /// </summary>
        internal XElement(System.Xml.Linq.XElement el)
        {
            _xobject = el;
        }

        /// <summary>
        /// Makes a deep copy through the library's copy constructor, so the new element has no
        /// parent and later edits to either element do not affect the other. The null check sits
        /// inside the try block, so its ArgumentException is logged too before being rethrown.
        /// </summary>
        public XElement(XElement other)
        {
            try
            {

            if (other == null)
            {
                throw new System.ArgumentException("value cannot be null", "other");
            }
		
			_xobject = new System.Xml.Linq.XElement ((System.Xml.Linq.XElement)other._xobject);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to create an XElement obj");
                // Logging never replaces the exception: the bare throw below rethrows the original
                // exception with its stack trace, whether or not anything was logged.
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
            
        }

        /// <summary>
        /// Builds an element with the given name and no content; the null check runs before
        /// name._xname would be dereferenced.
        /// </summary>
        public XElement(XName name)
        {
            try
            {

            if (name == null)
            {
                throw new System.ArgumentException("value cannot be null", "name");
            }

			_xobject = new System.Xml.Linq.XElement (name._xname);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to create an XElement obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }

        /// <summary>
        /// Builds an ordinary element from the streaming element's content, read through its
        /// _xstreamelement field.
        /// </summary>
        public XElement(XStreamingElement other)
        {
            try
            {

			if(other == null) {
				throw new System.ArgumentException ("value cannot be null", "other");
			}

			_xobject = new System.Xml.Linq.XElement (other._xstreamelement);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to create an XElement obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }

        public XElement(XName name, XComment content) 
        {
            try
            {
            if (name == null)
            {
                throw new System.ArgumentException("value cannot be null", "name");
            }

			// A null comment becomes null content, which the library ignores, so the result is an
			// element with only its name.
			_xobject = new System.Xml.Linq.XElement (name._xname, (null == content) ? null : content._xobject);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to create an XElement obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }

        }

        /// <summary>
        /// Unwraps each child into a parallel array of library elements, keeping null slots null so
        /// the library skips them; a null array is forwarded as null and gives an element with no
        /// children. Children that already have a parent are cloned by the library rather than
        /// moved.
        /// </summary>
        public XElement(XName name, params XElement[] content)
        {
            try
            {
            if (name == null)
            {
                throw new System.ArgumentException("value cannot be null", "name");
            }

			System.Xml.Linq.XElement[] newXcontent = null;

			if (content != null) {
				newXcontent = new System.Xml.Linq.XElement[content.Length];

				for(int i=0; i<content.Length; i++) {
					// For content {a, null, b} the array becomes {a._xobject, null, b._xobject},
					// and the new element gets two children, a then b.
					newXcontent[i] = (null == content[i]) ? null : (System.Xml.Linq.XElement)content[i]._xobject;
				}
			}
			_xobject = new System.Xml.Linq.XElement (name._xname, newXcontent);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to create an XElement obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }

        /// <summary>
        /// Same unwrapping as the params array overload, but over a List; i advances once per item
        /// in enumeration order, so every slot of the Count-sized array is filled.
        /// </summary>
        public XElement(XName name, List<XElement> content)
        {
            try
            {

            if (name == null)
            {
                throw new System.ArgumentException("value cannot be null", "name");
            }

			System.Xml.Linq.XElement[] newXcontent = null;

			if (content != null) {
				newXcontent = new System.Xml.Linq.XElement[content.Count];
                    int i = 0;
                    foreach (XElement xe in content)
                    {
                        newXcontent[i++] = (null == xe) ? null : (System.Xml.Linq.XElement)xe._xobject;
                    }
			}
			_xobject = new System.Xml.Linq.XElement (name._xname, newXcontent);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to create an XElement obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }

        /// <summary>
        /// Calls whose content is not a single XComment or a run of XElement land here, since those
        /// overloads are more specific when they fit. Each item goes by ref to stripCrestron, which
        /// fills the matching slot of a new array, leaving the caller's array as it was.
        /// </summary>
        public XElement(XName name, params object[] content)
        {
            try
            {
			if (name == null)
			{
				throw new System.ArgumentException("value cannot be null", "name");
			}

			object[] newContent = null;

			if (content != null) {
				newContent = new object[content.Length];

				for (int i = 0; i < content.Length; i++) {
					stripCrestron(content [i], ref newContent[i]);
				}
			}

			_xobject = new System.Xml.Linq.XElement (name._xname, newContent);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to create an XElement obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }


		/// <summary>
		/// Maps a wrapper from this namespace to the library object it holds and leaves other
		/// values as they are; it always returns true. A type whose full name contains
		/// CrestronXmlLinq counts as a wrapper: XStreamingElement and XDeclaration give up their
		/// own fields, and any other XObject gives _xobject. A string, whose full name is
		/// System.String, comes back unchanged. ty must not be null, since FullName is read first.
		/// </summary>
		internal static bool CrestronToSystem(System.Type ty, object content, ref object _content)
		{
			if (ty.FullName.Contains ("CrestronXmlLinq")) {
				switch(ty.Name) {
				case "XStreamingElement":
					// ty has to be the runtime type of content for these as casts to succeed;
					// otherwise the cast gives null and reading the field throws
					// NullReferenceException.
					_content = (content as XStreamingElement)._xstreamelement;
					break;
				case "XDeclaration":
					_content = (content as XDeclaration)._xdeclaration;
					break;
				default:
					if (content is XObject) {
						_content = (content as XObject)._xobject;
					} else {
						_content = content;
					}
					break;
				}
			} else {
				_content = content;
			}
			return true;
		}

		/// <summary>
		/// Builds a new wrapper on every read, so two reads return different wrapper objects over
		/// the same attribute and cannot be compared by reference; null when the element has no
		/// attributes.
		/// </summary>
		public XAttribute FirstAttribute { 
			get {
				if(null == ((System.Xml.Linq.XElement)_xobject).FirstAttribute) {
					return null;
				}
				return new XAttribute (((System.Xml.Linq.XElement)_xobject).FirstAttribute);
			} }

		public bool HasAttributes { 
			get { return ((System.Xml.Linq.XElement)_xobject).HasAttributes; } 
		}

        /// <summary>
        /// Counts only child elements; text, comments and attributes alone leave it false.
        /// </summary>
        public bool HasElements
        {
			get { return ((System.Xml.Linq.XElement)_xobject).HasElements; }
        }

        /// <summary>
        /// True only for an element with no content in short form, as in &lt;a/&gt;;
        /// &lt;a&gt;&lt;/a&gt; has empty content but reports false.
        /// </summary>
        public bool IsEmpty 
        {
            get { return ((System.Xml.Linq.XElement)_xobject).IsEmpty; }
        }

        /// <summary>
        /// Same per-read wrapper creation and null result as FirstAttribute.
        /// </summary>
        public XAttribute LastAttribute
        {
			get {
				if(null == ((System.Xml.Linq.XElement)_xobject).LastAttribute) {
					return null;
				}
				return new XAttribute (((System.Xml.Linq.XElement)_xobject).LastAttribute);
			}
        }

		/// <summary>
		/// The getter returns the library's expanded form, {namespace}local for a namespaced name,
		/// and the setter relies on the implicit string-to-XName conversion, which parses that same
		/// form and throws on an invalid name.
		/// </summary>
		public string Name {
			get {
					return ((System.Xml.Linq.XElement)_xobject).Name.ToString ();
				} 
			set {
					((System.Xml.Linq.XElement)_xobject).Name = value;
				} 
		}

		/// <summary>
		/// The setter reads value._xname directly, so assigning null throws NullReferenceException
		/// rather than ArgumentException.
		/// </summary>
		public XName XName
		{
			get {
				return new XName(((System.Xml.Linq.XElement)_xobject).Name);
			}
			set {
				((System.Xml.Linq.XElement)_xobject).Name = value._xname;
			}
		}

		/// <summary>
		/// The cast goes by underlying numeric value, so it keeps its meaning only while both
		/// enumerations number their members alike.
		/// </summary>
		public override XmlNodeType NodeType {
			get { return (XmlNodeType)((System.Xml.Linq.XElement)_xobject).NodeType; }
		}

        /// <summary>
        /// The getter joins the text of all descendant text nodes, so
        /// &lt;a&gt;x&lt;b&gt;y&lt;/b&gt;&lt;/a&gt; gives xy; the setter replaces every child node
        /// with a single text node.
        /// </summary>
        public string Value { 
			get { return ((System.Xml.Linq.XElement)_xobject).Value; } 
			set { ((System.Xml.Linq.XElement)_xobject).Value = value; } 
		}

        /// <summary>
        /// Copies the library's lazy sequence into a List at call time, starting with this element
        /// and moving up through its parents; later tree changes do not alter the list, though each
        /// wrapper still points at the live node.
        /// </summary>
        public IEnumerable<XElement> AncestorsAndSelf()
        {
            List<XElement> rslt = new List<XElement> ();
            IEnumerable<System.Xml.Linq.XElement> ancestors = ((System.Xml.Linq.XElement)_xobject).AncestorsAndSelf();
            XElement element;
            foreach (System.Xml.Linq.XElement ancestor in ancestors) {
                element = new XElement (ancestor);
                rslt.Add (element);
            }
            return rslt;
        }

        /// <summary>
        /// A null name is forwarded to the library as null rather than rejected here.
        /// </summary>
        public IEnumerable<XElement> AncestorsAndSelf(XName name) 
        {
            List<XElement> rslt = new List<XElement> ();
			IEnumerable<System.Xml.Linq.XElement> ancestors = ((System.Xml.Linq.XElement)_xobject).AncestorsAndSelf((null == name)? null : name._xname);
			XElement element;
			foreach (System.Xml.Linq.XElement ancestor in ancestors) {
				element = new XElement (ancestor);
				rslt.Add (element);
			}
			return rslt;
        }

        /// <summary>
        /// Returns null when no attribute has that name, so callers must check before reading a
        /// value.
        /// </summary>
        public XAttribute Attribute(XName name) 
        {
			System.Xml.Linq.XAttribute attribute = ((System.Xml.Linq.XElement)_xobject).Attribute((null == name) ? null : name._xname);

			if (null == attribute) {
				return null;
			}

			return new XAttribute(attribute);
        }

		/// <summary>
		/// Each wrapper is first built with a placeholder name and a single-space value, then its
		/// _xobject is pointed at the existing attribute, so the result refers to the attribute on
		/// this element. Any attribute whose wrapper construction throws is left out of the list
		/// without notice.
		/// </summary>
		public IEnumerable<XAttribute> Attributes() 
        {
            List<XAttribute> rslt = new List<XAttribute>();
            IEnumerable<System.Xml.Linq.XAttribute> rsltx = ((System.Xml.Linq.XElement)_xobject).Attributes ();
            XAttribute attr;
            foreach (System.Xml.Linq.XAttribute erslt in rsltx) {
                try {
                    attr = new XAttribute (new XName (erslt.Name), " ");
                    attr._xobject = erslt;
                    rslt.Add (attr);
                } catch { }
            }
            return rslt;
        }

        /// <summary>
        /// Filters by name in the library, then wraps each match the same way as Attributes().
        /// </summary>
        public IEnumerable<XAttribute> Attributes(XName name) 
        {
            List<XAttribute> rslt = new List<XAttribute>();
			IEnumerable<System.Xml.Linq.XAttribute> rsltx = ((System.Xml.Linq.XElement)_xobject).Attributes((null == name) ? null : name._xname);
			XAttribute attr;
			foreach (System.Xml.Linq.XAttribute erslt in rsltx) {
                try
                {
                    attr = new XAttribute(new XName(erslt.Name), " ");
                    attr._xobject = erslt;
                    rslt.Add (attr);
                }
                catch { }
			}
            return rslt;
        }

        /// <summary>
        /// Walks this node and all descendant nodes in document order, self first; the sequence
        /// mixes elements, text, comments and other node kinds, so XNode.RetrieveCorrectWrapper
        /// chooses the wrapper for each.
        /// </summary>
        public IEnumerable<XNode> DescendantNodesAndSelf()
        {
            List<XNode> rslt = new List<XNode>();

            IEnumerable<System.Xml.Linq.XNode> rsltx = ((System.Xml.Linq.XElement)_xobject).DescendantNodesAndSelf ();

			foreach (System.Xml.Linq.XNode erslt in rsltx) {
                rslt.Add(XNode.RetrieveCorrectWrapper(erslt));
			}

            return rslt;            
        }

        /// <summary>
        /// Self first, then descendant elements in document order, each wrapped without copying.
        /// </summary>
        public IEnumerable<XElement> DescendantsAndSelf() 
        {

			List<XElement> rslt = new List<XElement>();

			IEnumerable<System.Xml.Linq.XElement> rsltx = ((System.Xml.Linq.XElement)_xobject).DescendantsAndSelf ();

			foreach (System.Xml.Linq.XElement erslt in rsltx) {
				rslt.Add (new XElement (erslt));
			}

			return rslt;
		}

        public IEnumerable<XElement> DescendantsAndSelf(XName name) 
        {

			List<XElement> rslt = new List<XElement>();

			IEnumerable<System.Xml.Linq.XElement> rsltx = ((System.Xml.Linq.XElement)_xobject).DescendantsAndSelf ((null == name) ? null : name._xname);

			foreach (System.Xml.Linq.XElement erslt in rsltx) {
				rslt.Add (new XElement (erslt));
			}

			return rslt;
        }

        /// <summary>
        /// Reads one element from the reader's current position through reader._reader; a null
        /// reader is rejected before that field is read.
        /// </summary>
        public static XElement Load(XmlReader reader)
        {

			if(reader == null) {
				throw new System.ArgumentException ("value cannot be null", "reader");
			}

			return new XElement (System.Xml.Linq.XElement.Load (reader._reader));

        }

		/// <summary>
		/// LoadOptions go straight to the library, for example to keep insignificant whitespace or
		/// record line information.
		/// </summary>
		public static XElement Load(XmlReader reader, LoadOptions options)
		{

			if (reader == null) {
				throw new System.ArgumentException ("value cannot be null", "reader");
			}

			return new XElement (System.Xml.Linq.XElement.Load (reader._reader, options));
		}

        /// <summary>
        /// The text must hold exactly one root element; malformed XML raises the library's
        /// XmlException, which this method neither logs nor wraps.
        /// </summary>
        public static XElement Parse(string text) 
        {
			return new XElement(System.Xml.Linq.XElement.Parse(text));
        }

        public static XElement Parse(string text, LoadOptions options)
        {
			return new XElement(System.Xml.Linq.XElement.Parse(text, options));
        }

        /// <summary>
        /// Removes both attributes and child nodes, keeping only the name.
        /// </summary>
        public void RemoveAll() 
        {
			((System.Xml.Linq.XElement)_xobject).RemoveAll ();
        }

		public void RemoveAttributes()
		{
			((System.Xml.Linq.XElement)_xobject).RemoveAttributes ();
		}

        /// <summary>
        /// Replaces all attributes and child nodes with the single converted content value, logging
        /// and rethrowing on failure.
        /// </summary>
        public void ReplaceAll(object content)
        {
            try
            {
                // The placeholder object only meets the rule that a ref argument must be
                // definitely assigned; what the library receives is the value after stripCrestron.
                object newContent = new object();

                stripCrestron(content, ref newContent);

				((System.Xml.Linq.XElement)_xobject).ReplaceAll (newContent);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to replace with content");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }

		/// <summary>
		/// Converts each item into a new array in the same order; a null array is forwarded as
		/// null, which the library treats as no content, so the element is just cleared.
		/// </summary>
		public void ReplaceAll(params object[] content)
		{
            try
            {
                object[] newContent = null;

                if (content != null)
                {
                    newContent = new object[content.Length];

                    for (int i = 0; i < content.Length; i++)
                    {
                        stripCrestron(content[i], ref newContent[i]);
                    }
                }

                ((System.Xml.Linq.XElement)_xobject).ReplaceAll(newContent);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to replace with content");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

        /// <summary>
        /// A null writer is rejected with ArgumentException before writer._writer is read.
        /// </summary>
        public void Save(XmlWriter writer) 
        {

			if(writer == null) {
				throw new System.ArgumentException ("value cannot be null", "writer");
			}

			((System.Xml.Linq.XElement)_xobject).Save (writer._writer);
        }

        /// <summary>
        /// Unlike SetElementValue, a null name is not rejected here but forwarded as null. The
        /// library adds or changes the attribute, or removes it when the converted value is null.
        /// </summary>
        public void SetAttributeValue(XName name, object value)
        {

			object newValue = new object ();
			stripCrestron (value, ref newValue);

			((System.Xml.Linq.XElement)_xobject).SetAttributeValue ((null == name)? null : name._xname, newValue);
        }

        /// <summary>
        /// Sets the value of the first child element with this name, adding one if there is none; a
        /// null converted value removes that child.
        /// </summary>
        public void SetElementValue(XName name, object value)
        {
			if(name == null) {
				throw new System.ArgumentException ("value cannot be null", "name");
			}

			object newValue = new object ();
			stripCrestron (value, ref newValue);

			((System.Xml.Linq.XElement)_xobject).SetElementValue (name._xname, newValue);
        }

        /// <summary>
        /// Null is rejected up front, so unlike the two methods above this one cannot remove
        /// anything.
        /// </summary>
        public void SetValue(object value)
        {
			if (value == null) {
				throw new System.ArgumentException ("value cannot be null", "value");
			}

			object newValue = new object ();
			stripCrestron (value, ref newValue);

			((System.Xml.Linq.XElement)_xobject).SetValue (newValue);
        }

        /// <summary>
        /// SaveOptions.DisableFormatting gives the markup without added indentation or line breaks.
        /// </summary>
        public string ToString(SaveOptions options)
        {
			return ((System.Xml.Linq.XElement)_xobject).ToString (options);
        }

        /// <summary>
        /// Writes the element into the writer at its current position; the null check mirrors Save.
        /// </summary>
        public override void WriteTo(XmlWriter writer)
        {

			if(writer == null) {
				throw new System.ArgumentException ("value cannot be null", "writer");
			}

			((System.Xml.Linq.XElement)_xobject).WriteTo (writer._writer);
        }

        /// <summary>
        /// With no default xmlns declaration in scope the library gives XNamespace.None, which is
        /// still wrapped, so the result is never null.
        /// </summary>
        public XNamespace GetDefaultNamespace()
        {
            return new XNamespace(((System.Xml.Linq.XElement)_xobject).GetDefaultNamespace());
        }

        /// <summary>
        /// Returns null when the prefix is not declared on this element or any ancestor.
        /// </summary>
        public XNamespace GetNamespaceOfPrefix(string prefix)
        {
			System.Xml.Linq.XNamespace ns = ((System.Xml.Linq.XElement)_xobject).GetNamespaceOfPrefix (prefix);

			if (null == ns) {
				return null;
			}

			return new XNamespace(ns);
        }

        /// <summary>
        /// The library returns null when no in-scope prefix maps to the namespace; a null ns is
        /// rejected before ns._xNamespace is read.
        /// </summary>
        public string GetPrefixOfNamespace(XNamespace ns) 
        {

			if (ns == null) {
				throw new System.ArgumentException ("value cannot be null", "ns");
			}

			return ((System.Xml.Linq.XElement)_xobject).GetPrefixOfNamespace (ns._xNamespace);
        }

        /// <summary>
        /// Removes the current attributes, then adds the converted content, logging and rethrowing
        /// on failure as ReplaceAll does.
        /// </summary>
        public void ReplaceAttributes(object content)
        {
            try
            {
                object newContent = new object();

                stripCrestron(content, ref newContent);

                ((System.Xml.Linq.XElement)_xobject).ReplaceAttributes(newContent);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to replace attributes");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }

        /// <summary>
        /// Same per-item conversion as the params overload of ReplaceAll, with a null array
        /// forwarded as null.
        /// </summary>
        public void ReplaceAttributes(params object[] content)
        {
            try
            {
                object[] newContent = null;

                if (content != null)
                {
                    newContent = new object[content.Length];

                    for (int i = 0; i < content.Length; i++)
                    {
                        stripCrestron(content[i], ref newContent[i]);
                    }
                }

                ((System.Xml.Linq.XElement)_xobject).ReplaceAttributes(newContent);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to replace attributes");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }

        /// <summary>
        /// Gives an empty sequence rather than null.
        /// </summary>
        public static IEnumerable<XElement> EmptySequence 
        {
            get
            {
                return System.Linq.Enumerable.Empty<XElement>();
            }
        }

		/// <summary>
		/// The non-nullable casts throw ArgumentNullException for a null element; the nullable ones
		/// return null instead. Both parse Value with the culture-independent XmlConvert rules of
		/// XML Schema, so 1.5 parses but 1,5 throws FormatException.
		/// </summary>
		public static explicit operator decimal(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToDecimal (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// Only a null element yields null; an element whose text is empty or not a number still
		/// throws rather than giving null.
		/// </summary>
		public static explicit operator decimal? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((decimal?)null);
			    }

			    return System.Xml.XmlConvert.ToDecimal (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// DateTime.Parse with the invariant culture and RoundtripKind turns a trailing Z into a
		/// UTC value, converts an explicit offset to local time, and leaves a value with neither as
		/// Unspecified.
		/// </summary>
		public static explicit operator DateTime(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return DateTime.Parse (element.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator DateTime? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((DateTime?)null);
			    }

			    return DateTime.Parse (element.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

        /// <summary>
        /// XmlConvert expects an ISO 8601 duration, so PT1H30M gives 1 hour 30 minutes, while the
        /// hh:mm:ss form written by TimeSpan.ToString throws FormatException.
        /// </summary>
        public static explicit operator TimeSpan(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToTimeSpan (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator TimeSpan? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((TimeSpan?)null);
			    }

			    return System.Xml.XmlConvert.ToTimeSpan (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// Besides decimal numbers XmlConvert accepts INF, -INF and NaN here, and the same holds
		/// for the double casts.
		/// </summary>
		public static explicit operator float(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToSingle (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator float? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((float?)null);
			    }

			    return System.Xml.XmlConvert.ToSingle (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator double(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToDouble (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator double? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((double?)null);
			    }

			    return System.Xml.XmlConvert.ToDouble (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// The text goes through the Guid string parser, so any form it accepts works, and anything
		/// else throws FormatException.
		/// </summary>
		public static explicit operator Guid(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToGuid (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator Guid? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((Guid?)null);
			    }

			    return System.Xml.XmlConvert.ToGuid (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// Values outside the Int32 range raise OverflowException, so 2147483648 fails here but
		/// parses with the long cast.
		/// </summary>
		public static explicit operator int(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToInt32 (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator int? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((int?)null);
			    }

			    return System.Xml.XmlConvert.ToInt32 (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// XmlConvert accepts only true, false, 1 and 0 after trimming whitespace; True or yes
		/// throw FormatException.
		/// </summary>
		public static explicit operator bool(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToBoolean (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator bool? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((bool?)null);
			    }

			    return System.Xml.XmlConvert.ToBoolean (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// Unlike the other non-nullable casts, a null element gives null rather than an exception,
		/// and the text is returned without parsing, an empty string for an element with no text.
		/// </summary>
		public static explicit operator string(XElement element) 
		{
            try
            {
			    if (element == null) {
				    return null;
			    }

			    return element.Value;
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// A leading minus sign, as in -1, raises OverflowException because uint has no negative
		/// range.
		/// </summary>
		public static explicit operator uint(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToUInt32 (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator uint? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((uint?)null);
			    }

			    return System.Xml.XmlConvert.ToUInt32 (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// Accepts values up to 18446744073709551615; anything larger throws OverflowException.
		/// </summary>
		public static explicit operator ulong(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToUInt64 (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		public static explicit operator ulong? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((ulong?)null);
			    }

			    return System.Xml.XmlConvert.ToUInt64 (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// XmlConvert allows a sign and surrounding whitespace but no thousands separators, so
		/// 1,000 throws FormatException.
		/// </summary>
		public static explicit operator long(XElement element) 
		{
            try
            {
			    if (element == null) {
				    throw new System.ArgumentNullException ("element");
			    }

			    return System.Xml.XmlConvert.ToInt64 (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}

		/// <summary>
		/// Returns null only for a null element, like every nullable cast in this class.
		/// </summary>
		public static explicit operator long? (XElement element)
		{
            try
            {
			    if (element == null) {
				    return ((long?)null);
			    }

			    return System.Xml.XmlConvert.ToInt64 (element.Value);
            }
            catch (System.Exception ex)
            {
                string log = String.Format("Unable to cast the XElement");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
		}
    }
}
