/*
 * Provides CRUD for production records, plus creating a record and notifying in one call,
 * optionally with a deleted owner's ID, and listing by user or by target type and ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface IProductionRecordService : ICrudService<ProductionRecord>
{
    Task<Guid> CreateAndNotify(ProductionRecord record);
    Task<Guid> CreateAndNotify(ProductionRecord record, Guid? deletedOwnerId);
    IEnumerable<ProductionRecord> GetAll(string userId);

    IEnumerable<ProductionRecord> GetAll(string targetType, Guid targetId);
}
