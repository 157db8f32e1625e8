/*
 * Gives database access to field data conversions: the CrudService base, bound to the context's
 * FieldDataConversions set, supplies the generic operations, and GetAll narrows that set to the
 * conversions of one field link.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    public class FieldDataConversionService : CrudService<FieldDataConversion>, IFieldDataConversionService
    {
        public FieldDataConversionService(ILogger<FieldDataConversionService> logger, CredentialProvisioningContext dbContext)
            : base(logger, dbContext.FieldDataConversions, dbContext)
        {


        }

        public IEnumerable<FieldDataConversion> GetAll(Guid linkId)
        {
            // The query runs only when the caller enumerates it, and an unknown link id gives an
            // empty sequence.
            return _dbContext.FieldDataConversions.Where(c => c.FieldLinkId == linkId);
        }
    }
}
