using System;
using System.Xml.Linq;

using Crestron.SimplSharp.CrestronXml;

namespace Crestron.SimplSharp.CrestronXmlLinq 
{
    /// <summary>
    /// Provides the .NET Framework XNodeEqualityComparer class wrapper for Crestron devices that make use of Crestron C#.
    /// </summary>
    /// 
    /// <example>
    /// <para>Related SIMPL objects</para>
    /// <list type="bullet">
    ///   <item>The full class wrapper is located in the CustomHelperExportLibrary</item>
    /// </list>
    /// </example>
    /// 
    /// <remarks>
    /// <para>If you have more questions please contact Crestron support.</para>
    /// </remarks>
    /// 
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.xml.linq.xnodeequalitycomparer(v=vs.110).aspx">MSDN XNodeEqualityComparer Class Reference</seealso>
    public sealed class XNodeEqualityComparer : System.Collections.IEqualityComparer, System.Collections.Generic.IEqualityComparer<XNode> 
    {
        internal System.Xml.Linq.XNodeEqualityComparer _nodeequalitycomparer;

        /// <summary>Initializes a new instance of the XNodeEqualityComparer class.</summary>
        /// <exception cref="Exception">Unable to create an XNodeEqualityComparer obj</exception>
        public XNodeEqualityComparer()
        {
            try
            {
                this._nodeequalitycomparer = new System.Xml.Linq.XNodeEqualityComparer();
            }
            catch (Exception exception)
            {
                var error = String.Format("Unable to create an XNodeEqualityComparer obj");

                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception(error, exception);
                }

                throw;
            }
        }

        /// <summary>Determines whether two XNode objects are equal.</summary>
        /// <param name="x">The first XNode to compare.</param>
        /// <param name="y">The second XNode to compare.</param>
        /// <returns>true if the nodes are equal; otherwise false.</returns>
        public bool Equals(XNode x, XNode y)
        {
            return this._nodeequalitycomparer.Equals((x == null) ? null : (System.Xml.Linq.XNode)x._xobject,(y == null) ? null : (System.Xml.Linq.XNode)y._xobject);
        }
		
		bool System.Collections.IEqualityComparer.Equals(object a, object b)
		{
            return ((System.Collections.IEqualityComparer)this._nodeequalitycomparer).Equals(a is XNode ? ((XNode)a)._xobject : a, b is XNode ? ((XNode)b)._xobject : b);
		}

        /// <summary>Returns a hash code for the specified XObject.</summary>
        /// <param name="obj">The XNode object to hash.</param>
        /// <returns>A int that contains the hash code for the specified XNode.</returns>
        public int GetHashCode(XNode obj)
        {
            if (obj == null)
            {
                return 0;
            }

            return this._nodeequalitycomparer.GetHashCode((System.Xml.Linq.XNode)obj._xobject);
        }

		int System.Collections.IEqualityComparer.GetHashCode(object o)
		{
            return ((System.Collections.IEqualityComparer)this._nodeequalitycomparer).GetHashCode(o is XNode ? ((XNode)o)._xobject : o);
		}
    }
}
