// Stands in for the TechHub SDK's WMI extensions.
using System.Management;
using System.Text.Json;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class ManagementObjectExtensions
{
    public static T GetValueOrDefault<T>(this ManagementObject managementObject, string name, T defaultValue) =>
        managementObject.Properties.TryGetProperty(name, out JsonElement value) && value.ValueKind != JsonValueKind.Null
            ? value.Deserialize<T>()
            : defaultValue;
}
