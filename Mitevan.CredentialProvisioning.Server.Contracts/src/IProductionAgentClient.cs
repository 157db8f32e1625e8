namespace Mitevan.CredentialProvisioning.Server.Contracts;

/// <summary>
///     Agent-facing client methods used by the server to control an agent.
/// </summary>
public interface IProductionAgentClient
{
    /// <summary>
    /// The production token tells the agent which production to start.
    /// </summary>
    Task StartProduction(string productionToken);

    Task PauseProduction();

    Task StopProduction();
}
