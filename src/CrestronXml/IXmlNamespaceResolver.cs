namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Looks up namespaces and prefixes in scope.
    /// </summary>
    public interface IXmlNamespaceResolver : System.Xml.IXmlNamespaceResolver
    {
    }
}
