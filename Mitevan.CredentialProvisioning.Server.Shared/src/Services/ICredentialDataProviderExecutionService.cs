/*
 * Runs a data provider: it exposes the field names and parameters, and executes against a tracker
 * from CreateTracker, optionally as a dry run.
 */
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialDataProviderExecutionService
{
    Task<string[]> GetFieldNames();
    CredentialDataProviderTracker CreateTracker();
    Task Execute(CredentialDataProviderTracker tracker, bool runDry = false);
    string[] Parameters { get; }
}
