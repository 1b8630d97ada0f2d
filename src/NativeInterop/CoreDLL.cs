namespace Crestron.SimplSharp.NativeInterop
{
    /// <summary>
    /// The host's core library as the library's own files name it.
    /// </summary>
    internal class CoreDLL : global::NativeInterop.CoreDLL
    {
    }
}
