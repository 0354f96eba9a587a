// Stands in for the TechHub agent's collected item.
using System;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common;

public record CollectionDatatypeItem<T>(T Data, ItemId ItemId, DateTimeOffset CollectionTime);
