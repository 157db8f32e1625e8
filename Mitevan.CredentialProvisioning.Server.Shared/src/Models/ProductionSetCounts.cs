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

    /// <summary>Number of credentials that are either completed or failed.</summary>
    public int Done => Completed + Failed;

    /// <summary>Percentage of completion in [0, 1]; 0 when <c>Total</c> is zero.</summary>
    public double Progress => Total == 0 ? 0D : (double)Done / Total;
}
