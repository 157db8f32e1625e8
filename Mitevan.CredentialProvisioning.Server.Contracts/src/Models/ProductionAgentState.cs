/*
 * An agent's state report: a state kind plus optional production set and token.
 */
namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public sealed class ProductionAgentState
{
    /// <summary>
    /// Set and token default to null, so passing only Paused leaves both unset.
    /// </summary>
    public ProductionAgentState(
        ProductionAgentStateKind state,
        Guid? productionSetId = null,
        string productionToken = null)
    {
        State = state;
        ProductionSetId = productionSetId;
        ProductionToken = productionToken;
    }

    public ProductionAgentStateKind State { get; set; }

    public Guid? ProductionSetId { get; set; }

    public string ProductionToken { get; set; }
}
