namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "Database" section. The connection string is ConnectionStrings:CredentialProvisioning.
/// </summary>
public class DatabaseSettings
{
    /// <summary>
    /// Name of the database server kind; only "PostgreSQL" is supported, since the model uses jsonb columns.
    /// </summary>
    public string Provider { get; set; } = "PostgreSQL";

    /// <summary>
    /// Apply the migrations at start; otherwise the schema is created from the model.
    /// </summary>
    public bool UseMigration { get; set; }

    /// <summary>
    /// Folder of project packages imported into the first team when the database is seeded.
    /// </summary>
    public string ImportPath { get; set; }
}
