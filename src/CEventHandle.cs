namespace Crestron.SimplSharp
{
    /// <summary>
    /// A handle that threads wait on until it is signalled.
    /// </summary>
    public abstract class CEventHandle : System.IDisposable
    {
        /// <summary>Waits until the handle is signalled.</summary>
        public abstract bool Wait();

        /// <summary>Waits until the handle is signalled or the time (-1: forever) runs out.</summary>
        public abstract bool Wait(int timeOutInMs);

        public abstract void Close();

        public void Dispose()
        {
            Close();
        }
    }
}
