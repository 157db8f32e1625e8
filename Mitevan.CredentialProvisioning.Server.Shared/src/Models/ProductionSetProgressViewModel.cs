/*
 * Bundles a production set's counts, which must be assigned before use, with its allocation
 * strategy and an optional nullable flag.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Models;

public class ProductionSetProgressViewModel
{
    public ProductionSetCounts           Counts      { get; set; } = null!;
    public CredentialAllocationStrategy  Allocation  { get; set; }
    public bool?                         UseBlueForBoth { get; set; }
}
