/*
 * Aggregates statistics for one production set: total credentials, locked, initialized and
 * reviewed counts, a per-state count map that starts empty, and a completion percentage that may
 * be absent. The three flag counts have the same shape as IProductionSetService.GetFlagCounts, and
 * the map has the same shape as GetStateCounts.
 */
using System;
using System.Collections.Generic;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Models;

public class ProductionSetStatistics
{
    public Guid                                           ProductionSetId     { get; set; }
    public int                                            TotalCredentials    { get; set; }
    public int                                            Locked              { get; set; }
    public int                                            Initialized         { get; set; }
    public int                                            Reviewed            { get; set; }
    public IDictionary<ProvisioningState, int>            ByState             { get; set; } = new Dictionary<ProvisioningState, int>();
    public double?                                        CompletionPercentage { get; set; }
}
