/*
 * Limits reads to records whose owner's team includes a given user. GetAll returns the query built
 * by the overridable GetAllQueryable, so subclasses can change the filter.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    public abstract class OwnedCrudService<T> : CrudService<T>, IOwnedCrudService<T> where T : class, IOwnedCrudObject
    {
        protected OwnedCrudService(ILogger logger, DbSet<T> dbSet, CredentialProvisioningContext dbContext) : base(logger, dbSet, dbContext)
        {
        }

        protected virtual IQueryable<T> GetAllQueryable(string userId)
        {
            IQueryable<T> headquery = _dbSet;
            // A null userId skips filtering and returns every row in the set.
            if(userId != null)
            {
                // A record is kept only if some member of its owner's team has this UserId.
                headquery = headquery.Include(t => t.Owner).Include(t => t.Owner.TeamMembers).Where(t => t.Owner.TeamMembers.Any(m => m.UserId == userId));
            }

            return headquery;
        }

        /// <summary>
        /// The returned query is not run until it is enumerated.
        /// </summary>
        public IEnumerable<T> GetAll(string userId)
        {
            return GetAllQueryable(userId);
        }


    }
}
