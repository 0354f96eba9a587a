/*
 * Runs the TPM plug-in against an edited copy of machine.json instead of a real machine. Collect
 * writes each edit to a fresh temporary file and points TECHHUB_MACHINE at it, so the WMI and
 * device helpers read that copy. That variable and Console.Error are process-wide, so these tests
 * must not run alongside each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using Google.Protobuf.WellKnownTypes;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests;

public class TrustedPlatformModulePluginTests
{
    /// <summary>
    /// An empty itemId asks for all items, since ItemId counts only a non-empty value as specific.
    /// </summary>
    private static List<CollectionDatatypeItem<TpmData>> Collect(Action<JsonNode> change, string itemId = "")
    {
        JsonNode machine = JsonNode.Parse(File.ReadAllText("machine.json"));
        change(machine);
        string path = Path.GetTempFileName();
        File.WriteAllText(path, machine.ToJsonString());
        // This must be set before collecting, because the helpers read the variable and the file
        // anew on every query.
        Environment.SetEnvironmentVariable("TECHHUB_MACHINE", path);
        return new TrustedPlatformModulePlugin(new Agent()).Collect<TpmData>(new ItemId(itemId), CancellationToken.None);
    }

    /// <summary>
    /// Follows the lookup path the WMI helper uses: wmi, then scope, then class name.
    /// </summary>
    private static JsonArray Tpms(JsonNode machine) => machine["wmi"][@"root\CIMV2\security\microsoftTpm"]["Win32_Tpm"].AsArray();

    private static JsonArray Devices(JsonNode machine) => machine["devices"].AsArray();

    [Fact]
    public void SampleMachineGivesOneTpmItem()
    {
        CollectionDatatypeItem<TpmData> item = Assert.Single(Collect(_ => { }));
        TpmData data = item.Data;

        Assert.Equal(@"TPM_ACPI\MSFT0101\1", item.ItemId.Value);
        Assert.Equal(("2.0", 0, "1.59"), (data.Family, data.Level, data.SpecificationRevision));
        Assert.Equal("IFX0", data.VendorName);
        Assert.Equal("SLB9670", data.ManufacturerVersionInfo);
        Assert.Equal("IFX", data.Manufacturer);
        // ToTimestamp accepts only UTC times, so the expected date is built with DateTimeKind.Utc.
        Assert.Equal(new DateTime(2021, 8, 24, 0, 0, 0, DateTimeKind.Utc).ToTimestamp(), data.Date);
        Assert.Equal(new[] { "TPM" }, data.Capability);
    }

    [Fact]
    public void SpecificItemIdIsUnsupported()
    {
        // Any non-empty id counts as specific, even the one the sample itself yields.
        Assert.Throws<UnsupportedItemIdException>(() => Collect(_ => { }, @"TPM_ACPI\MSFT0101\1"));
    }

    [Fact]
    public void NoSingleTpmGivesNoItem()
    {
        Assert.Empty(Collect(machine => Tpms(machine).Clear()));
        // DeepClone is needed because a JsonNode can have only one parent; two instances give no
        // item, just as none do.
        Assert.Empty(Collect(machine => Tpms(machine).Add(Tpms(machine)[0].DeepClone())));
        Assert.Empty(Collect(machine => Devices(machine).RemoveAt(1)));
    }

    [Fact]
    public void MissingValuesFallBack()
    {
        TpmData data = Assert.Single(Collect(machine =>
        {
            Devices(machine)[1]["HardwareIds"] = new JsonArray(@"ACPI\MSFT0101");
            Tpms(machine)[0]["ManufacturerVersionInfo"] = "";
            // Without SpecVersion, family and revision are empty and level is 0, whereas the
            // one-part value in the last test fails instead.
            Tpms(machine)[0].AsObject().Remove("SpecVersion");
        })).Data;

        // With only the ACPI hardware id left, the vendor name becomes IFX, the sample's
        // Manufacturer value, rather than IFX0.
        Assert.Equal("IFX", data.VendorName);
        Assert.Equal("Not Supported", data.ManufacturerVersionInfo);
        Assert.Equal(("", 0, ""), (data.Family, data.Level, data.SpecificationRevision));
    }

    [Fact]
    public void ShortSpecVersionIsLoggedAndGivesNoItem()
    {
        StringWriter error = new();
        TextWriter standardError = Console.Error;
        // Captures standard error, where the plug-in's log writes; the finally block restores it
        // even when the assertion fails.
        Console.SetError(error);
        try
        {
            Assert.Empty(Collect(machine => Tpms(machine)[0]["SpecVersion"] = "2.0"));
        }
        finally
        {
            Console.SetError(standardError);
        }

        // Each log line starts with the log id and level, here TPM_COLL and ERROR.
        Assert.Contains("TPM_COLL ERROR Failure during the collection of Trusted Platform Module information.", error.ToString());
    }
}
