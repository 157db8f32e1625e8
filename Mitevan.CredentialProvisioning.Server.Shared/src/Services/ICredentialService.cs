using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialService : IOwnedCrudService<Credential>
{
    Task<Guid>                      Create(Credential cred,
                                            IEnumerable<Guid>? overrideFragmentTemplates = null);
    /// <summary>
    /// hardCopy selects a full copy rather than a shared one; null means no clone was made.
    /// </summary>
    Task<Guid?>                     Clone(Guid credId, bool hardCopy);
    Task<Guid>                      AddFragment(CredentialFragment  fragment);
    Task<CredentialFragment>        GetFragment(Guid                fragmentId, bool withTemplate = false);
    Task                            UpdateFragment(CredentialFragment fragment);
    Task                            DeleteFragment(Guid fragmentId);
    IEnumerable<CredentialDataValue> GetAllData(Guid credId);
    Task<CredentialDataValue>        GetData(Guid dataId);
    Task                            UpdateData(CredentialDataValue data);
    Task                            DeleteData(Guid dataId);
    /// <summary>
    /// The flags choose which related data is loaded.
    /// </summary>
    Task<Credential>                Get(Guid credId, bool withProductionSets, bool withData, bool withLocks);

    IEnumerable<Credential> GetAll(string userId,
                                   bool withProductionSets,
                                   bool withData,
                                   bool withLocks);
    /// <summary>
    /// Returns at most take credentials, ten by default.
    /// </summary>
    Task<IEnumerable<Credential>> GetByProductionSet(Guid productionSetId, string userId, int take = 10);
    Task                            Queued(Credential cred);
    /// <summary>
    /// Returns the lock id, or null when the lock was not granted.
    /// </summary>
    Task<Guid?>                     Lock(Guid credId, string userId, string clientId);
    Task                            ReleaseLock(Guid credId);

    /// <summary>
    /// This tells you what dynamic fragment templates are allocated to this credential, but which are not prepared yet.
    ///
    /// For each of these templates, you will find a list of compatible templates you can use to initialize them.
    /// </summary>
    Task<IDictionary<Guid,IEnumerable<CredentialFragmentTemplate>>> GetMissingDynamicFragmentTemplates(Guid credId);
}
