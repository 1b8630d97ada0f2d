namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// The state of an asynchronous stream operation.
    /// </summary>
    public interface IAsyncResult
    {
        object AsyncState { get; }

        CEventHandle AsyncWaitHandle { get; }

        bool CompletedSynchronously { get; }

        bool IsCompleted { get; }

        object InnerObject { get; }
    }
}
