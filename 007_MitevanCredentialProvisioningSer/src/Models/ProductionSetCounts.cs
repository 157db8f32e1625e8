using System;

namespace Mitevan.CredentialProvisioning.Server.Shared.Models;

/// <summary>
/// Per production set totals of credentials, completed ones and failed ones.
/// </summary>
public class ProductionSetCounts
{
    public Guid ProductionSetId { get; set; }
    public int Total { get; set; }
    public int Completed { get; set; }
    public int Failed { get; set; }
}
