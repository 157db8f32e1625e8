namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
///     Specifies which ADO.NET driver a <see cref="DatabaseDataProvider" /> uses.
/// </summary>
public enum DatabaseDataProviderDriver
{
    /// <summary>
    /// The database driver used to open the connection.
    /// </summary>
    OleDb,
    SqlServer,
    Sqlite,
    PostgreSql
}

/// <summary>
///     Specifies how <see cref="DatabaseDataProvider" /> interprets the command text.
/// </summary>
public enum DatabaseDataProviderExecutionType
{
    /// <summary>
    /// Query reads a result set; NonQuery runs a command without reading rows.
    /// </summary>
    Query,
    NonQuery
}
