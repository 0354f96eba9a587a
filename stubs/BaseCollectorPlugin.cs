// Stands in for the TechHub agent's collector plug-in base, through which the agent calls a plug-in.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

public abstract class BaseCollectorPlugin
{
    protected readonly IDtpLog _log;

    protected BaseCollectorPlugin(string logId)
    {
        _log = new StandardErrorLog(logId);
    }

    public List<CollectionDatatypeItem<T>> Collect<T>(ItemId itemId, CancellationToken cancellationToken)
    {
        MethodInfo method = GetType()
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Single(m => m.IsDefined(typeof(CollectionMethodAttribute)) && m.ReturnType == typeof(List<CollectionDatatypeItem<T>>));
        return (List<CollectionDatatypeItem<T>>)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, new object[] { itemId, cancellationToken }, null);
    }
}
