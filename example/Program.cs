/*
 * Prints the plug-in's attribute name and description, then collects TPM data with it and prints
 * each item's id, collection time and data.
 */
using System;
using System.Reflection;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Sdk.Common.Identifiers;

DtpPluginAttribute plugin = typeof(TrustedPlatformModulePlugin).GetCustomAttribute<DtpPluginAttribute>();
Console.WriteLine($"{plugin.Name}: {plugin.Description}");

TrustedPlatformModulePlugin collector = new(new Agent());
// With no argument the id is null, which ItemId treats as a request for all items.
ItemId itemId = new(args.Length > 0 ? args[0] : null);
foreach (CollectionDatatypeItem<TpmData> item in collector.Collect<TpmData>(itemId, CancellationToken.None))
{
    Console.WriteLine($"{item.ItemId.Value} at {item.CollectionTime:O}: {item.Data}");
}
