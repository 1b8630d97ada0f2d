using System.Xml;

namespace EldaNor
{
    /// <summary>
    /// This class is a wrapper for the C# XmlQualifiedName class.
    /// </summary>
    public class CrestronXmlQualifiedName
    {
        internal readonly XmlQualifiedName ActualXmlQualifiedName;

        /// <summary>
        /// Constructor
        /// </summary>
        public CrestronXmlQualifiedName()
        {
            ActualXmlQualifiedName = new XmlQualifiedName();
        }

        internal CrestronXmlQualifiedName(XmlQualifiedName paramXmlQualifiedName)
        {
            ActualXmlQualifiedName = paramXmlQualifiedName;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="paramName">paramName</param>
        public CrestronXmlQualifiedName(string paramName)
        {
            ActualXmlQualifiedName = new XmlQualifiedName(paramName); 
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="paramName">paramName</param>
        /// <param name="paramNamespace">paramNamespace</param>
        public CrestronXmlQualifiedName(string paramName, string paramNamespace)
        {
            ActualXmlQualifiedName = new XmlQualifiedName(paramName, paramNamespace);
        }

        /// <summary>
        /// Returns bool if IsEmpty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return ActualXmlQualifiedName.IsEmpty;
            }
        }

        /// <summary>
        /// Returns name of Qualified Name
        /// </summary>
        public string Name
        {
            get
            {
                return ActualXmlQualifiedName.Name;
            }
        }

        /// <summary>
        /// Returns namespace of Qualified Name
        /// </summary>
        public string Namespace
        {
            get
            {
                return ActualXmlQualifiedName.Namespace;
            }
        }

        public override bool Equals(object paramOther)
        {
            var other = paramOther as CrestronXmlQualifiedName;
            return ActualXmlQualifiedName.Equals(other != null ? other.ActualXmlQualifiedName : paramOther);
        }

        public override int GetHashCode()
        {
            return ActualXmlQualifiedName.GetHashCode();
        }

        public override string ToString()
        {
            return ActualXmlQualifiedName.ToString();
        }

        /// <summary>
        /// Converts Qualified Name to string
        /// </summary>
        /// <param name="paramName">paramName</param>
        /// <param name="paramNs">paramNs</param>
        /// <returns>string</returns>
        public static string ToString(string paramName, string paramNs)
        {
            return XmlQualifiedName.ToString(paramName, paramNs);
        }
    }
}
