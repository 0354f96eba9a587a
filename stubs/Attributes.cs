// Stands in for the TechHub agent's plug-in attributes.
using System;

namespace Torritix.TechHub.Common.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class DtpPluginAttribute(string id, string name, string description) : Attribute
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public string Description { get; } = description;
}

[AttributeUsage(AttributeTargets.Method)]
public class CollectionMethodAttribute : Attribute
{
}
