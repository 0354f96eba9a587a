// Stands in for the TechHub SDK's WMI and device manager helpers, reading the machine file named by TECHHUB_MACHINE.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.Json;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

internal static class MachineFile
{
    internal static JsonElement Read() =>
        JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(Environment.GetEnvironmentVariable("TECHHUB_MACHINE")));
}

public class SmarterWmiHelper(string scope, string className)
{
    public DisposableEnumerable<ManagementObject> Get()
    {
        IEnumerable<ManagementObject> instances = MachineFile.Read().GetProperty("wmi").TryGetProperty(scope, out JsonElement classes)
            && classes.TryGetProperty(className, out JsonElement found)
            ? found.EnumerateArray().Select(instance => new ManagementObject(instance))
            : Enumerable.Empty<ManagementObject>();
        return new DisposableEnumerable<ManagementObject>(instances);
    }
}

public class DisposableEnumerable<T>(IEnumerable<T> items) : IEnumerable<T>, IDisposable where T : IDisposable
{
    private readonly List<T> _items = items.ToList();

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose() => _items.ForEach(item => item.Dispose());
}

public static class DeviceEnumeration
{
    public class DeviceInformation
    {
        public string Name { get; set; }
        public string ClassGuid { get; set; }
        public string DeviceId { get; set; }
        public List<string> HardwareIds { get; set; }
        public string PnPClass { get; set; }
        public bool IsPresent { get; set; }
        public string Service { get; set; }
        public string DriverVersion { get; set; }
        public string InfFile { get; set; }
        public string DriverProvider { get; set; }
        public DateTime DriverDate { get; set; }
        public string PDO { get; set; }
    }

    public static void GetAllDevInfoForClassGuid(string classGuid, List<DeviceInformation> list) =>
        list.AddRange(MachineFile.Read().GetProperty("devices").Deserialize<List<DeviceInformation>>()
            .Where(device => string.Equals(device.ClassGuid, classGuid, StringComparison.OrdinalIgnoreCase)));
}
