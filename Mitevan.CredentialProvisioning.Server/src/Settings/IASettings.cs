namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "AI" section. The provider's own keys are read under AI:OpenAI, AI:AzureOpenAI and AI:Ollama.
/// </summary>
public class IASettings
{
    public bool Enabled { get; set; }

    /// <summary>
    /// OpenAI, AzureOpenAI or Ollama.
    /// </summary>
    public string Provider { get; set; }

    public int TimeoutSeconds { get; set; } = 120;

    /// <summary>
    /// Folder holding the instructions/ and suggestions/ files (relative to the working directory);
    /// when empty, none are read.
    /// </summary>
    public string WorkspacePath { get; set; }
}
