namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// How a file is opened; the values are System.IO.FileMode's.
    /// </summary>
    public enum FileMode
    {
        CreateNew = 1,
        Create = 2,
        Open = 3,
        OpenOrCreate = 4,
        Truncate = 5,
        Append = 6,
    }
}
