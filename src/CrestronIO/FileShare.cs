namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// What other opens of the same file may do; the values are System.IO.FileShare's.
    /// </summary>
    [System.Flags]
    public enum FileShare
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        Delete = 4,
    }
}
