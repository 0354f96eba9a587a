// Stands in for the TechHub SDK's item id: empty or null asks for all items.
namespace Torritix.TechHub.Sdk.Common.Identifiers;

public record ItemId(string Value)
{
    public bool IsSpecific => !string.IsNullOrEmpty(Value);
}
