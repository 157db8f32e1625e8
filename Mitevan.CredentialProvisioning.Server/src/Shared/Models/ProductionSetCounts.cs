namespace Mitevan.CredentialProvisioning.Server.Shared.Models;

using System;

/// <summary>Aggregated credential counters for a production set.</summary>
public class ProductionSetCounts
{
    /// <summary>Production set identifier.</summary>
    public Guid ProductionSetId { get; set; }

    /// <summary>Total number of credentials in the production set.</summary>
    public int Total { get; set; }

    /// <summary>Number of credentials in <c>Received</c> state.</summary>
    public int Completed { get; set; }

    /// <summary>Number of credentials in <c>Failure</c> state.</summary>
    public int Failed { get; set; }

    /// <summary>Number of credentials that are either completed or failed.</summary>
    public int Done => Completed + Failed;

    /// <summary>Percentage of completion in [0, 1]; 0 when <c>Total</c> is zero.</summary>
    public double Progress => Total == 0 ? 0D : (double)Done / Total;
}
