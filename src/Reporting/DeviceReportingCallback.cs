namespace Crestron.SimplSharp.Reporting
{
    /// <summary>
    /// Called with the user object given to SimplSharpDeviceReporting and the device state
    /// pushed back from the database.
    /// </summary>
    public delegate void DeviceReportingCallback<T>(object userObject, T device);
}
