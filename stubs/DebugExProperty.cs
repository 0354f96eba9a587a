// Stands in for the TechHub SDK's base class of retrievers.
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common;

public abstract class DebugExProperty
{
    protected DebugExProperty(IDtpLog log)
    {
    }
}
