using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Server.Shared;

public interface IProductionHook
{
    /// <summary>
    /// Be notified every time a credential fragment is written to.
    /// </summary>
    Task NotifyEndCredentialFragment(Guid credentialId, Guid fragmentId, Exception? ex = null);

    /// <summary>
    /// Be notified with the ProductionSet ID if any and when this production set is 'closed', whatever the way we
    /// closed.
    /// </summary>
    Task NotifyProductionSetEnded(Guid prodsetId);

    /// <summary>
    /// Called when search for extended data.
    /// </summary>
    void GetAdditionalAttributes(IList<string> attributes);
}
