namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// Called when an asynchronous stream operation completes.
    /// </summary>
    public delegate void AsyncCallback(IAsyncResult ar);
}
