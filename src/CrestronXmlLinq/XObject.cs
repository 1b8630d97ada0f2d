/*
 * Wraps a System.Xml.Linq.XObject held in _xobject and forwards line information and annotation
 * calls straight to it, so derived node types only supply the abstract document, parent, type and
 * URI members. Equality, inequality and hashing all look at the identity of the wrapped object and
 * not at the wrapper instance, so two wrappers created around the same underlying node behave as
 * one key or value. Every member dereferences _xobject, so a derived type must assign it before
 * any of these members are used.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using CrXml = Crestron.SimplSharp.CrestronXml;


namespace Crestron.SimplSharp.CrestronXmlLinq
{
    /// <summary>
    /// Contains the base object for XML nodes.
    /// </summary>
    public abstract class XObject : CrXml.IXmlLineInfo
    {
        /// <summary>
        /// The wrapped LINQ object that every member below reads or changes; wrapper identity is
        /// defined entirely by which object this field references.
        /// </summary>
        internal System.Xml.Linq.XObject _xobject;

        #region IXmlLineInfo Members

        public int LineNumber
        {
            // The cast is needed because the LINQ XObject implements IXmlLineInfo explicitly; when
            // no line information was loaded this reports 0, so callers should check HasLineInfo
            // first.
            get { return ((System.Xml.IXmlLineInfo)_xobject).LineNumber; }
        }

        public int LinePosition
        {
            get { return ((System.Xml.IXmlLineInfo)_xobject).LinePosition; }
        }

        #endregion


        #region  Public Methods

        /// <summary>
        /// Removes the annotations of the given type from this object.
        /// </summary>
        /// <typeparam name="T">Type of annotation to remove.</typeparam>
        public void RemoveAnnotations<T>()
            where T : class
        {
            // Only annotations that are instances of T are removed; other annotations on the same
            // node stay attached.
            _xobject.RemoveAnnotations<T>();
        }

        /// <summary>
        /// Removes the annotations of the given type from this object.
        /// </summary>
        /// <param name="type">Type of annotation to remove.</param>
        public void RemoveAnnotations(Type type)
        {
            _xobject.RemoveAnnotations(type);
        }

        /// <summary>
        /// Add an object to the annotation list of this System.Xml.Linq.XObject.
        /// </summary>
        /// <param name="annotation">An System.Object that contains the annotation to add.</param>
        public void AddAnnotation(object annotation)
        {
            // Null is rejected here before any conversion takes place, so neither stripCrestron
            // nor the underlying node ever receives it.
            if (annotation == null)
            {
                throw new System.ArgumentException("value cannot be null", "annotation");
            }
            // XNode.stripCrestron receives t by ref and can replace it, so what ends up attached
            // is whatever t holds after that call, not necessarily the annotation argument itself.
            object t = new object();

            XNode.stripCrestron(annotation, ref t);


            // Because the converted value is attached, later Annotation and Annotations lookups
            // match against the type of t, not the type of the value the caller passed in.
            _xobject.AddAnnotation(t);
        }

        /// <summary>
        /// Get the first annotation object of the specified type from this System.Xml.Linq.XObject.
        /// </summary>
        /// <typeparam name="T">The type of the annotation to retrieve.</typeparam>
        /// <returns>The first matching annotation object.</returns>
        public T Annotation<T>()
            where T : class
        {
            // Forwards to the LINQ node, which returns null when no annotation of type T is
            // attached.
            return _xobject.Annotation<T>();
        }

        /// <summary>
        /// Get the first annotation object of the specified type from this System.Xml.Linq.XObject.
        /// </summary>
        /// <param name="type">The System.Type of the annotation to retrieve.</param>
        /// <returns>The first matching annotation object.</returns>
        public object Annotation(Type type)
        {
            return _xobject.Annotation(type);
        }

        /// <summary>
        /// Gets a collection of annotations of the specified type for this System.Xml.Linq.XObject.
        /// </summary>
        /// <typeparam name="T">The type of the annotations to retrieve.</typeparam>
        /// <returns>An System.Collections.Generic.IEnumerable`1 of T of the annotations matching the specified type.</returns>
        public IEnumerable<T> Annotations<T>()
            where T: class
        {
            return _xobject.Annotations<T>();
        }

        /// <summary>
        /// Get a collection of annotations of the specified type for this System.Xml.Linq.XObject.
        /// </summary>
        /// <param name="type">The type of the annotations to retrieve.</param>
        /// <returns>An System.Collections.Generic.IEnumerable`1 of object of the annotations matching the specified type.</returns>
        public object Annotations(Type type)
        {
            // The underlying call yields an IEnumerable of object, but it is returned typed as
            // object, so callers must cast it before enumerating.
            return _xobject.Annotations(type);
        }

        /// <summary>
        /// Gets the base URI for this System.Xml.Linq.XObject.
        /// </summary>
        public abstract string BaseUri { get; }

        /// <summary>
        /// Gets the System.Xml.Linq.XDocument for this System.Xml.Linq.XObject.
        /// </summary>
        public abstract XDocument Document { get; }

        /// <summary>
        /// Gets the node type for this System.Xml.Linq.XObject.
        /// </summary>
        public abstract CrXml.XmlNodeType NodeType { get; }

        /// <summary>
        /// Gets the parent System.Xml.Linq.XElement of this System.Xml.Linq.XObject.
        /// </summary>
        public abstract XElement Parent { get; }

        /// <summary>
        /// Gets a value indicating whether this object has line information.
        /// </summary>
        /// <returns>true if line information is available; otherwise, false.</returns>
        public bool HasLineInfo()
        {
            // Uses the same explicit interface cast as LineNumber and LinePosition.
            return ((System.Xml.IXmlLineInfo)_xobject).HasLineInfo();
        }

        /// <summary>
        /// Determines whether the specified System.Object instances are equal.
        /// </summary>
        /// <param name="left">The first System.Object to compare.</param>
        /// <param name="right">The second System.Object to compare.</param>
        /// <returns>true if objA and objB are equal; otherwise, false.</returns>
        public static bool operator ==(XObject left, XObject right)
        {
            // ReferenceEquals is used instead of == here because == would call this operator again
            // and recurse; a null wrapper maps to a null wrapped object. Example: null == null
            // gives null vs null, which is true, and two different wrappers around one XElement
            // are also true.
            System.Xml.Linq.XObject leftObject = object.ReferenceEquals(left, null) ? null : left._xobject;
            System.Xml.Linq.XObject rightObject = object.ReferenceEquals(right, null) ? null : right._xobject;

            return object.ReferenceEquals(leftObject, rightObject);
        }

        /// <summary>
        /// Determines whether the specified System.Object instances are considered equal.
        /// </summary>
        /// <param name="obj1">The first System.Object to compare.</param>
        /// <param name="obj2">The second System.Object to compare.</param>
        /// <returns>false if objA = objB; otherwise, true.</returns>
        public static bool operator !=(XObject obj1, XObject obj2)
        {
            // Defined through == so both operators always agree, including the cases where one or
            // both sides are null.
            return !(obj1 == obj2);
        }

        public override int GetHashCode()
        {
            // Hashing the wrapped object keeps this consistent with Equals, so two wrappers around
            // the same node land in the same hash bucket.
            return _xobject.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Returns false for null or for any object that is not an XObject; unlike ==, calling
            // this on a wrapper that is itself null is not possible.
            return obj is XObject && object.ReferenceEquals(_xobject, ((XObject)obj)._xobject);
        }
        #endregion
    }
}
