namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Tells where in its source a reader or node is.
    /// </summary>
    public interface IXmlLineInfo
    {
        int LineNumber { get; }
        int LinePosition { get; }
        bool HasLineInfo();
    }
}
