namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// Read, write or both; the values are System.IO.FileAccess's.
    /// </summary>
    [System.Flags]
    public enum FileAccess
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3,
    }
}
