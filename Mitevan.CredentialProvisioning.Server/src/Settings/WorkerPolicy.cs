namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Defines where external workers such as coder metadata exporters are executed.
/// </summary>
public enum WorkerPolicy
{
    /// <summary>
    /// Execute the worker directly on the server.
    /// </summary>
    Server = 0,

    /// <summary>
    /// Execute the configured client command line and provide stdout/stdin as file paths.
    /// </summary>
    Client = 1,

    /// <summary>
    /// Delegate execution to an external processing service with a publicly reachable connection file.
    /// </summary>
    Cloud = 2
}
