/*
 * Provides CRUD for production tokens keyed by string, plus listing tokens for a nullable
 * production set ID.
 */
using System;
using System.Collections.Generic;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface IProductionTokenService : ICrudService<ProductionToken, string>
{
    IEnumerable<ProductionToken> GetAll(Guid? prodsetId);
}
