/*
 * Reads the Win32_Tpm WMI instance from the microsoftTpm namespace and the first device enumerated
 * under a fixed device class GUID, and merges both into one TpmData record stamped with an item ID
 * and a UTC collection time. The result is null when WMI does not yield exactly one instance, when
 * no device is found, or when building the record throws, in which case the error is logged. The
 * plugin's collection method turns a null into an empty list and a record into a one-item list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     TrustedPlatformModule(TPM) retriever.
/// </summary>
public interface ITrustedPlatformModuleRetriever
{
    /// <summary>
    ///     Collects the information of TPM,e.g. device instance ID, driver name .
    /// </summary>
    /// <returns>TrustedPlatformModuleDataEx, or null when not available.</returns>
    TrustedPlatformModuleDataEx GetAllTrustedPlatformModuleData();
}

/// <summary>
/// Data has a plain setter because the retriever creates the wrapper first and assigns the record
/// afterwards.
/// </summary>
public class TrustedPlatformModuleDataEx
{
    /// <summary>
    ///     Gets or inits time when item was written, in UTC format, represented as
    ///     <see cref="DateTimeOffset" /> .
    /// </summary>
    public DateTimeOffset CollectionTime { get; init; }

    /// <summary>
    /// Gets or inits the data exchanged with collector
    /// </summary>
    public TpmData Data { get; set; }
    
    /// <summary>
    ///     Gets or inits CollectionItem Id .
    /// </summary>
    public ItemId ItemId { get; init; }

}



/// <summary>
/// TrustedPlatformModule(TPM) retriever.
/// </summary>
public class TrustedPlatformModuleRetriever : DebugExProperty, ITrustedPlatformModuleRetriever
{
 
    /// <summary>
    ///     Debug logger.
    /// </summary>
    private readonly IDtpLog _log;
    
    /// <summary>
    ///  Tpm GUID
    /// </summary>
    private const string TrustedPlatformModuleGuid = "{d94ee5d8-d189-4994-83d2-f68d7d41b0e6}";

    /// <summary>
    ///     Initializes a new instance of the <see cref="TrustedPlatformModuleRetriever" /> class.
    /// </summary>
    /// <param name="log">Log.</param>
    public TrustedPlatformModuleRetriever(IDtpLog log) : base(log)
    {
        _log = log;
    }

    /// <summary>
    ///  Collects the information of TPM, e.g. device instance ID, driver name .
    /// </summary>
    /// <returns>TrustedPlatformModuleDataEx, or null when not available.</returns>

    public TrustedPlatformModuleDataEx GetAllTrustedPlatformModuleData()
    {
        using DisposableEnumerable<System.Management.ManagementObject> collection = new SmarterWmiHelper(@"root\CIMV2\security\microsoftTpm", "Win32_Tpm").Get();
        // Exactly one TPM instance is required, so zero or several both give null; the enumerable
        // itself is disposed by the using declaration.
        if (collection is null || collection.Count() != 1)
        {
            return null;
        }

        // The finally block below disposes this object on every exit path, including the early
        // null return when no device is found.
        System.Management.ManagementObject managementObject = collection.First();

        try
        {
          //Collect the Device Instance ID
            List<DeviceEnumeration.DeviceInformation> deviceInfoList = new();
            // The helper fills the list that is passed in rather than returning a new one.
            DeviceEnumeration.GetAllDevInfoForClassGuid(TrustedPlatformModuleGuid, deviceInfoList);
            if (deviceInfoList is null || deviceInfoList.Count == 0)
            {
                return null;
            }
            // Only the first enumerated device is used, even if several share the class GUID.
            DeviceEnumeration.DeviceInformation devinfo = deviceInfoList.First();

            try
            {
                string[] vendorArray = Array.Empty<string>();

                // First throws if the device has no hardware IDs; the catch below turns that into
                // a logged null.
                string hardwareId = devinfo.HardwareIds.First();
                if (hardwareId.Contains("VEN_"))
                {
                    // For example, "ACPI\VEN_MSFT&DEV_0101" splits into "ACPI\", "MSFT" and
                    // "DEV_0101"; with more than two parts, element 1 becomes VendorName.
                    vendorArray = hardwareId.Split(new string[] { "VEN_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                }

                
                string manufVerInfo = managementObject.GetValueOrDefault<string>("ManufacturerVersionInfo", null);
                if (!string.IsNullOrEmpty(manufVerInfo))
                {
                    // Strips every run of characters outside printable ASCII 0x21–0x7E, spaces
                    // included, so "1.2 3\0" becomes "1.23".
                    manufVerInfo = Regex.Replace(manufVerInfo, @"[^\u0021-\u007E]+", string.Empty);
                }
                // A value that is missing or that stripping emptied is reported as "Not
                // Supported", so the ManufacturerVersionInfo field below is never empty.
                manufVerInfo = string.IsNullOrEmpty(manufVerInfo) ? "Not Supported" : manufVerInfo;
                string specVersion = managementObject.GetValueOrDefault<string>("SpecVersion", null);

                // A value such as "2.0, 0, 1.16" gives Family "2.0", Level 0 and
                // SpecificationRevision "1.16". A missing value leaves the array null, which gives
                // an empty Family, Level 0 and an empty revision. Fewer than three parts throw on
                // indexing, and the catch turns that into null.
                string[] specVersionArray = string.IsNullOrEmpty(specVersion) ? null : specVersion.Split(", ");
                string manufId = managementObject.GetValueOrDefault<string>("ManufacturerIdTxt", null);

                // The item ID is "TPM_" followed by the device instance ID.
                TrustedPlatformModuleDataEx tpm = new()
                {
                    ItemId = new ItemId($"TPM_{devinfo.DeviceId}"),
                    CollectionTime = DateTimeOffset.UtcNow
                };

                // VendorName falls back to the trimmed ManufacturerIdTxt when the hardware ID gave
                // two or fewer parts. The driver date is only relabelled as UTC before it becomes
                // a protobuf Timestamp, with no clock shift.
                tpm.Data = new TpmData
                {
                    Manufacturer = manufId?.Trim(),
                    Family = string.IsNullOrEmpty(specVersionArray?[0]) ? string.Empty : specVersionArray?[0],
                    Level = Convert.ToInt32(specVersionArray?[1]),
                    FirmwareVersion = managementObject.GetValueOrDefault<string>("ManufacturerVersion", null),
                    ManufacturerVersionInfo = string.IsNullOrEmpty(manufVerInfo) ? string.Empty : manufVerInfo.Trim(),
                    ManufacturerId = managementObject.GetValueOrDefault("ManufacturerId", (uint)0),
                    SpecificationRevision = string.IsNullOrEmpty(specVersionArray?[2]) ? string.Empty : specVersionArray?[2],
                    IsEnabledInitialValue = managementObject.GetValueOrDefault("IsActivated_InitialValue", false),
                    IsOwnedInitialValue = managementObject.GetValueOrDefault("IsOwned_InitialValue", false),
                    Name = devinfo.Name,
                    ClassGuid = devinfo.ClassGuid,
                    HardwareId = hardwareId,
                    DeviceInstanceId = devinfo.DeviceId,
                    VendorName = vendorArray.Length > 2 ? vendorArray[1] : manufId?.Trim(),
                    PNPClass = devinfo.PnPClass,
                    IsPresent = devinfo.IsPresent,
                    Service = devinfo.Service,
                    DriverVersion = devinfo.DriverVersion,
                    InfName = devinfo.InfFile,
                    DriverProvider = devinfo.DriverProvider,
                    Date = DateTime.SpecifyKind(devinfo.DriverDate, DateTimeKind.Utc).ToTimestamp(),
                    DeviceBusID = devinfo.PDO,
                };
                tpm.Data.Capability.Add("TPM");
                return tpm;
            }
            catch (Exception e)
            {
                // The plugin's shared message is logged at error level and the exception details
                // only at debug level.
                _log.Error(TrustedPlatformModulePlugin.ErrorMessage).Debug(e);
                return null;
            }
        }
        finally
        {
            managementObject?.Dispose();
        }
    }
}
