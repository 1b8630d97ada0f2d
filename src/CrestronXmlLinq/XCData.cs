using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using Crestron.SimplSharp.CrestronXml;

namespace Crestron.SimplSharp.CrestronXmlLinq
{
    /// <summary>
    /// Helper class to wrap the system XCdata object
    /// </summary>
    public class XCData : XText
    {
        /// <summary>
        /// Create a new XCData from a string
        /// </summary>
        /// <param name="value">String to convert to XCData</param>
        public XCData(string value)
        {
            try
            {
                _xobject = new System.Xml.Linq.XCData(value);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to create an XCData obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Internal constructor that is called by derived types to create a clone of the underlying system type
        /// per new SIMPL rules to not use the underlying types.
        /// </summary>
        /// <param name="dat"> xcdata clone of the underlying system type</param>
        internal XCData(System.Xml.Linq.XCData dat)
        {
            _xobject = dat;
        }

        /// <summary>
        /// Create a new XCData from another XCData
        /// SIMPL will ignore this constructor because it is overloaded
        /// </summary>
        /// <param name="other">Other XCData to copy</param>
        public XCData(XCData other)
        {
            try
            {
                if (other == null)
                    throw new System.ArgumentException($"value cannot be null", nameof(other));

                _xobject = new System.Xml.Linq.XCData((System.Xml.Linq.XCData)other._xobject);
            }
            catch (System.Exception e)
            {
                var error = string.Format("Unable to create an XCData obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(error, e);
                throw;
            }
        }

        /// <summary>
        /// Value of the XCData
        /// </summary>
        public new string Value
        {
            get { return ((System.Xml.Linq.XCData)_xobject).Value; }
            set { ((System.Xml.Linq.XCData)_xobject).Value = value; }
        }
        /// <summary>
        /// Returns a collection of annotations of the specified type for this System.Xml.Linq.XObject.
        /// </summary>
        /// <param name="annotation">annotation of the specified type for this System.Xml.Linq.XObject.</param>
        /// <example>xCData.AddAnnotation(System.Xml.XmlReader);</example>
        public void AddAnnotation(object annotation)
        {
            ((System.Xml.Linq.XCData)_xobject).AddAnnotation(annotation);
        }

        /// <summary>
        /// Gets the first annotation object of the specified type from this System.Xml.Linq.XObject.
        /// </summary>
        /// <typeparam name="T">The type of the annotation to retrieve.</typeparam>
        /// <returns></returns>
        /// <example>xCData.Annotation<XmlReader>()</example>
        public new T Annotation<T>() where T : class
        {
            return ((System.Xml.Linq.XCData)_xobject).Annotation<T>();
        }

        /// <summary>
        /// Returns a collection of annotations of the specified type for this System.Xml.Linq.XObject.
        /// </summary>
        /// <param name="type">Type of annotations to search for.</param>
        /// <returns></returns>
        /// <example>xCData.Annotations(XmlRead)</example>
        public new IEnumerable<object> Annotations(System.Type type)
        {
            return ((System.Xml.Linq.XCData)_xobject).Annotations(type);
        }

        /// <summary>
        /// Gets a collection of annotations of the specified type for this System.Xml.Linq.XObject.
        /// </summary>
        /// <typeparam name="T">The type of the annotations to retrieve.</typeparam>
        /// <returns></returns>
        /// <example>xCData.Annotations<XmlReader>()</example>
        public new T Annotations<T>() where T : class
        {
            return ((System.Xml.Linq.XCData)_xobject).Annotation<T>();
        }

    }
}
