namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Handles a document's node change events.
    /// </summary>
    public delegate void XmlNodeChangedEventHandler(object sender, XmlNodeChangedEventArgs e);
}
