/*
 * Exposes System.Xml.Linq query extensions and attributes through wrapper classes. Each extension
 * method unwraps every source item by casting its shared _xobject field to the matching
 * System.Xml.Linq type. It then calls the library method of the same name and lazily rewraps each
 * result as an XElement, as an XAttribute, or as whatever XNode.RetrieveCorrectWrapper returns.
 * XAttribute keeps its library attribute in _xobject and forwards each member to it, wrapping any
 * returned element, document, name or sibling attribute in a new wrapper object. Because wrappers
 * are built per call or per enumeration, two different wrappers can refer to the same underlying
 * attribute or element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.SimplSharp.CrestronXmlLinq
{
    /// <summary>
    /// Results are deferred Select projections, so a new wrapper is built for each result item
    /// every time a returned sequence is enumerated.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The source is projected lazily, unlike the overloads that call ToList. Items added to
        /// the source before enumeration are therefore searched, and a null item fails with
        /// NullReferenceException only when the result is enumerated.
        /// </summary>
        public static IEnumerable<XElement> Ancestors<T>(this IEnumerable<T> source) where T : XNode
        {
            return System.Xml.Linq.Extensions.Ancestors(source.Select(e => (System.Xml.Linq.XNode)e._xobject))
                .Select(e => new XElement(e));
        }

        public static IEnumerable<XElement> Ancestors<T>(this IEnumerable<T> source, XName name) where T : XNode
        {
            // ToList takes a snapshot of the source when this method is called, so items added
            // later are not searched. A null name is passed on as null instead of being
            // dereferenced.
            return System.Xml.Linq.Extensions.Ancestors(source.ToList().Select(e => (System.Xml.Linq.XNode)e._xobject), name == null ? null : name._xname)
                .Select(e => new XElement(e));
        }

        /// <summary>
        /// Accepts only XElement sources because the library overload takes elements; for each
        /// element, the element itself comes before its ancestors.
        /// </summary>
        public static IEnumerable<XElement> AncestorsAndSelf(this IEnumerable<XElement> source)
        {
            return System.Xml.Linq.Extensions.AncestorsAndSelf(source.ToList().Select(e => (System.Xml.Linq.XElement)e._xobject))
                .Select(e => new XElement(e));
        }

        public static IEnumerable<XElement> AncestorsAndSelf(this IEnumerable<XElement> source, XName name)
        {
            return System.Xml.Linq.Extensions.AncestorsAndSelf(source.ToList().Select(e => (System.Xml.Linq.XElement)e._xobject), name == null ? null : name._xname)
                .Select(e => new XElement(e));
        }

        public static IEnumerable<XAttribute> Attributes(this IEnumerable<XElement> source)
        {
            // Yields the attributes of each element in source order, each in a new XAttribute that
            // shares the library attribute.
            return System.Xml.Linq.Extensions.Attributes(source.ToList().Select(e => (System.Xml.Linq.XElement)e._xobject))
                .Select(e => new XAttribute(e));
        }

        public static IEnumerable<XAttribute> Attributes(this IEnumerable<XElement> source, XName name)
        {
            return System.Xml.Linq.Extensions.Attributes(source.ToList().Select(e => (System.Xml.Linq.XElement)e._xobject), name == null ? null : name._xname)
                .Select(a => new XAttribute(a));
        }

        public static IEnumerable<XNode> DescendantNodes<T>(this IEnumerable<T> source) where T : XContainer
        {
            // Results can mix elements, text and other node kinds, so the wrapper type is chosen
            // per node by XNode.RetrieveCorrectWrapper rather than fixed.
            return System.Xml.Linq.Extensions.DescendantNodes(source.ToList().Select(e => (System.Xml.Linq.XContainer)e._xobject))
                .Select(e => XNode.RetrieveCorrectWrapper(e));
        }

        public static IEnumerable<XNode> DescendantNodesAndSelf(this IEnumerable<XElement> source)
        {
            return System.Xml.Linq.Extensions.DescendantNodesAndSelf(source.ToList().Select(e => (System.Xml.Linq.XElement)e._xobject))
                .Select(e => XNode.RetrieveCorrectWrapper(e));
        }

        public static IEnumerable<XElement> Descendants<T>(this IEnumerable<T> source) where T : XContainer
        {
            return System.Xml.Linq.Extensions.Descendants(source.ToList().Select(e => (System.Xml.Linq.XContainer)e._xobject))
                .Select(e => new XElement(e));
        }

        public static IEnumerable<XElement> Descendants<T>(this IEnumerable<T> source, XName name) where T : XContainer
        {
            return System.Xml.Linq.Extensions.Descendants(source.ToList().Select(e => (System.Xml.Linq.XContainer)e._xobject), name == null ? null : name._xname)
                .Select(e => new XElement(e));
        }

        public static IEnumerable<XElement> DescendantsAndSelf(this IEnumerable<XElement> source)
        {
            return System.Xml.Linq.Extensions.DescendantsAndSelf(source.ToList().Select(e => (System.Xml.Linq.XElement)e._xobject))
                .Select(e => new XElement(e));
        }

        public static IEnumerable<XElement> DescendantsAndSelf(this IEnumerable<XElement> source, XName name)
        {
            return System.Xml.Linq.Extensions.DescendantsAndSelf(source.ToList().Select(e => (System.Xml.Linq.XElement)e._xobject), name == null ? null : name._xname)
                .Select(e => new XElement(e));
        }
        
        public static IEnumerable<XElement> Elements<T>(this IEnumerable<T> source, XName name) where T : XContainer
        {
            // Like the overload below, this projects the source lazily; only child elements whose
            // library XName equals name._xname are yielded.
            return System.Xml.Linq.Extensions.Elements(source.Select(e => (System.Xml.Linq.XContainer)e._xobject), name == null ? null : name._xname)
                .Select(e => new XElement(e));
        }

        public static IEnumerable<XElement> Elements<T>(this IEnumerable<T> source) where T : XContainer
        {
            return System.Xml.Linq.Extensions.Elements(source.Select(e => (System.Xml.Linq.XContainer)e._xobject))
                .Select(e => new XElement(e));
        }
        
        public static IEnumerable<T> InDocumentOrder<T>(this IEnumerable<T> source) where T : XNode
        {
            // The cast to T assumes RetrieveCorrectWrapper returns a T for each node; if it
            // returns another wrapper type, enumeration throws InvalidCastException.
            return System.Xml.Linq.Extensions.InDocumentOrder(source.Select(e => (System.Xml.Linq.XNode)e._xobject))
                .Select(e => (T)XNode.RetrieveCorrectWrapper(e));
        }
        
        public static IEnumerable<XNode> Nodes<T>(this IEnumerable<T> source) where T : XContainer
        {
            return System.Xml.Linq.Extensions.Nodes(source.Select(e => (System.Xml.Linq.XContainer)e._xobject))
                .Select(e => XNode.RetrieveCorrectWrapper(e));
        }
        
        public static void Remove(this IEnumerable<XAttribute> source)
        {
            // Runs at once, because the library enumerates the projection to detach each attribute
            // from its parent element.
            System.Xml.Linq.Extensions.Remove(source.Select(e => (System.Xml.Linq.XAttribute)e._xobject));
        }

        public static void Remove<T>(this IEnumerable<T> source) where T : XNode
        {
            // Runs at once, like the attribute overload, detaching each node of the source from
            // its parent.
            System.Xml.Linq.Extensions.Remove(source.Select(e => (System.Xml.Linq.XNode)e._xobject));
        }

    }

    /// <summary>
    /// Every member casts the inherited _xobject back to System.Xml.Linq.XAttribute, so that field
    /// must hold only that type.
    /// </summary>
    public class XAttribute : XObject
    {
        /// <summary>
        /// Shares attr rather than copying it, so edits through this wrapper change the attribute
        /// inside its tree.
        /// </summary>
        internal XAttribute(System.Xml.Linq.XAttribute attr)
        {
            this._xobject = attr;
        }

        /// <summary>
        /// Builds a new unparented library attribute with the same name and value as other, so
        /// later edits here do not reach other.
        /// </summary>
        public XAttribute(XAttribute other)
        {
            try
            {
                if (other == null)
                {
                    // ArgumentException, not ArgumentNullException, is raised here, and it then
                    // goes through the catch below like any library failure.
                    throw new ArgumentException("value cannot be null", "other");
                }
                this._xobject = new System.Xml.Linq.XAttribute((System.Xml.Linq.XAttribute)other._xobject);
            }
            catch (Exception exception)
            {
                // Format with no arguments returns the message unchanged.
                string message = string.Format("Unable to create an XAttribute obj", new object[0]);
                // Logging depends on IsShowExtraEnabled, but the exception is always rethrown with
                // throw;, which keeps its original stack trace.
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(message, exception);
                }
                throw;
            }
        }

        public XAttribute(XName name, object value)
        {
            try
            {
                if (name == null)
                {
                    throw new ArgumentException("value cannot be null", "name");
                }
                if (value == null)
                {
                    throw new ArgumentException("value cannot be null", "value");
                }
                // The library turns value into text, so the integer 5, for example, is stored as
                // the string 5.
                this._xobject =  new System.Xml.Linq.XAttribute(name._xname, value);
            }
            catch (Exception exception)
            {
                string message = string.Format("Unable to create an XAttribute obj", new object[0]);
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(message, exception);
                }
                throw;
            }
        }

        public override string BaseUri
        {
            get
            {
                return ((System.Xml.Linq.XAttribute)this._xobject).BaseUri;
            }
        }

        public override XDocument Document
        {
            get
            {
                if (((System.Xml.Linq.XAttribute)this._xobject).Document == null)
                {
                    return null;
                }
                // Each read makes a new XDocument wrapper; null is returned when the attribute is
                // not in a document, such as an attribute with no parent.
                return new XDocument(((System.Xml.Linq.XAttribute)this._xobject).Document);
            }
        }

        public static IEnumerable<XAttribute> EmptySequence
        {
            get
            {
                // Gives callers an empty sequence instead of null.
                return Enumerable.Empty<XAttribute>();
            }
        }

        public bool IsNamespaceDeclaration
        {
            get
            {
                return ((System.Xml.Linq.XAttribute)this._xobject).IsNamespaceDeclaration;
            }
        }

        public string Name
        {
            get
            {
                // XName.ToString puts any namespace in braces, so attribute id in namespace urn:a
                // reads {urn:a}id; the XName property gives the name as an object.
                return ((System.Xml.Linq.XAttribute)this._xobject).Name.ToString();
            }
        }

        public XName XName
        {
            get
            {
                return new XName(((System.Xml.Linq.XAttribute)this._xobject).Name);
            }
        }

        public XAttribute NextAttribute
        {
            get
            {
                if (((System.Xml.Linq.XAttribute)this._xobject).NextAttribute == null)
                {
                    return null;
                }
                // Each read builds a new wrapper; null means this is the last attribute of its
                // element or has no parent.
                return new XAttribute(((System.Xml.Linq.XAttribute)this._xobject).NextAttribute);
            }
        }

        public override Crestron.SimplSharp.CrestronXml.XmlNodeType NodeType
        {
            get
            {
                // Cast by numeric value, so each member of the Crestron XmlNodeType enum must
                // share its number with System.Xml.XmlNodeType.
                return (Crestron.SimplSharp.CrestronXml.XmlNodeType)((System.Xml.Linq.XAttribute)this._xobject).NodeType;
            }
        }

		public override XElement Parent
        {
            get
            {
                if (((System.Xml.Linq.XAttribute)this._xobject).Parent == null)
                {
                    return null;
                }
                // Returns null for an unparented attribute, otherwise a new XElement wrapper
                // around the owning element.
                return new XElement(((System.Xml.Linq.XAttribute)this._xobject).Parent);
            }
        }

        public XAttribute PreviousAttribute
        {
            get
            {
                if (((System.Xml.Linq.XAttribute)this._xobject).PreviousAttribute == null)
                {
                    return null;
                }
                // Each read builds a new wrapper; null means this is the first attribute of its
                // element or has no parent.
                return new XAttribute(((System.Xml.Linq.XAttribute)this._xobject).PreviousAttribute);
            }
        }

        public string Value
        {
            get
            {
                return ((System.Xml.Linq.XAttribute)this._xobject).Value;
            }
            // The library setter rejects null with ArgumentNullException; Remove is the way to
            // drop the attribute.
            set
            {
                ((System.Xml.Linq.XAttribute)this._xobject).Value = value;
            }
        }

        public new Type GetType()
        {
            // Hides object.GetType, but base.GetType still reports the runtime wrapper type.
            return base.GetType();
        }

        /// <summary>
        /// The library throws InvalidOperationException when the attribute has no parent element.
        /// </summary>
        public void Remove()
        {
            ((System.Xml.Linq.XAttribute)this._xobject).Remove();
        }

        /// <summary>
        /// Converts value to text the same way the constructor does; a null value throws
        /// ArgumentNullException.
        /// </summary>
        public void SetValue(object value)
        {
            ((System.Xml.Linq.XAttribute)this._xobject).SetValue(value);
        }

        public override string ToString()
        {
            // Returns the attribute in markup form, so name id with value 5 gives id="5".
            return ((System.Xml.Linq.XAttribute)this._xobject).ToString();
        }
    }
}
