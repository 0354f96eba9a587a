using System.Collections.Generic;
using System.Reflection.Metadata;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     Collect the TPM information of the system.
/// </summary>
[DtpPluginAttribute(Id, Name, Description)]
public class TrustedPlatformModulePlugin : BaseCollectorPlugin
{
    private const string Id = "{13cdccfb-926a-41c9-a070-fbe197885442}";
    private const string Name = "TrustedPlatformModule Collector Plugin";
    private const string LogId = "TPM_COLL";
    private const string Description = "Collect the information of TrustedPlatformModule(TPM)";

    /// <summary>
    /// Error message to be logged when there is a failure during the collection of TPM information.
    /// </summary>
    internal const string ErrorMessage = "Failure during the collection of Trusted Platform Module information.";

    private readonly ITrustedPlatformModuleRetriever _retriever;


    /// <summary>
    ///     Construct a new instance.
    /// </summary>
    /// <param name="agent">The DCF agent.</param>
    public TrustedPlatformModulePlugin(IAgent agent) : base(LogId)
    {
        // The retriever writes to this plugin's log, so its errors appear alongside the plugin's
        // own.
        _retriever = new TrustedPlatformModuleRetriever(_log);
    }

    /// <summary>
    ///     Collects TrustedPlatformModule(TPM) of the system
    /// </summary>
    /// <returns>List of TrustedPlatformModuleData</returns>
    [CollectionMethod]
    private List<CollectionDatatypeItem<TpmData>> CollectTpmData(ItemId itemId, CancellationToken cancellationToken)
    {
        // Only the general item ID is accepted; a request for one specific item is rejected.
        if (itemId.IsSpecific)
        {
            throw new UnsupportedItemIdException($"itemId is not supported in this {nameof(CollectTpmData)}");
        }

        TrustedPlatformModuleDataEx dataEx = _retriever.GetAllTrustedPlatformModuleData();
        
        // Null covers no TPM, more than one TPM and a failed read; all of them yield an empty
        // result instead of an error.
        if (dataEx == null)
        {
            return new List<CollectionDatatypeItem<TpmData>>();
        }

        // At most one item is ever returned, because the retriever accepts exactly one TPM.
        return new List<CollectionDatatypeItem<TpmData>>
        {
            new(dataEx.Data, dataEx.ItemId, dataEx.CollectionTime)
        };
    }
}
