using System.Collections.Generic;

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Looks up namespaces and prefixes in scope.
    /// </summary>
    public interface IXmlNamespaceResolver
    {
        IDictionary<string, string> GetNamespacesInScope(System.Xml.XmlNamespaceScope scope);
        string LookupPrefix(string namespaceName);
    }
}
