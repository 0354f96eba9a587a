// Stands in for Windows' WMI instance, holding its properties as read from the machine file.
using System.Text.Json;

namespace System.Management;

public class ManagementObject(JsonElement properties) : IDisposable
{
    internal JsonElement Properties { get; } = properties;

    /// <summary>
    /// Dispose does nothing here, unlike System.Management, where it releases the WMI object.
    /// </summary>
    public void Dispose()
    {
    }
}
