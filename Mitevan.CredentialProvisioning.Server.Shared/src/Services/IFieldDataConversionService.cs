/*
 * Provides CRUD for field data conversions, plus listing the conversions for one link ID.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

using System.Collections.Generic;

public interface IFieldDataConversionService : ICrudService<FieldDataConversion>
{
    IEnumerable<FieldDataConversion> GetAll(System.Guid linkId);
}
