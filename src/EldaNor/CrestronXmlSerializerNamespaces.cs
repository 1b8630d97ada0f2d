using System.Xml;
using System.Xml.Serialization;

namespace EldaNor
{
    /// <summary>
    /// This class is a wrapper for the C# XmlSerializerNamespaces class.
    /// </summary>
    public class CrestronXmlSerializerNamespaces
    {
        internal XmlSerializerNamespaces ActualXmlSerializerNamespaces;

        /// <summary>
        /// Constructor
        /// </summary>
        public CrestronXmlSerializerNamespaces()
        {
            ActualXmlSerializerNamespaces = new XmlSerializerNamespaces();  
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="paramNamespaces">paramNamespaces</param>
        public CrestronXmlSerializerNamespaces(CrestronXmlQualifiedName[] paramNamespaces)
        {
            XmlQualifiedName[] newNamespaceList = new XmlQualifiedName[paramNamespaces.Length];
            for (int i = 0; i < paramNamespaces.Length; i++)
                newNamespaceList[i] = paramNamespaces[i].ActualXmlQualifiedName;
            ActualXmlSerializerNamespaces = new XmlSerializerNamespaces(newNamespaceList); 

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="paramNamespaces">paramNamespaces</param>
        public CrestronXmlSerializerNamespaces(CrestronXmlSerializerNamespaces paramNamespaces)
        {
            ActualXmlSerializerNamespaces = new XmlSerializerNamespaces(paramNamespaces.ActualXmlSerializerNamespaces);
        }

        /// <summary>
        /// Returns the count
        /// </summary>
        public int Count
        {
            get
            {
                return ActualXmlSerializerNamespaces.Count;
            }
        }

        /// <summary>
        /// Adds an item
        /// </summary>
        /// <param name="prefix">prefix</param>
        /// <param name="ns">ns</param>
        public void Add(string prefix, string ns)
        {
            ActualXmlSerializerNamespaces.Add(prefix, ns);
        }

        /// <summary>
        /// Converts to a qualified name array
        /// </summary>
        /// <returns>CrestronQualifedName Array</returns>
        public CrestronXmlQualifiedName[] ToArray()
        {
            XmlQualifiedName[] actualTempList = ActualXmlSerializerNamespaces.ToArray();
            var qualifiedNames = new CrestronXmlQualifiedName[actualTempList.Length];
            for (int i = 0; i < actualTempList.Length; i++ )
            {
                qualifiedNames[i] = new CrestronXmlQualifiedName(actualTempList[i]);
            }
            return qualifiedNames;
        }
    }
}
