/*
 * Input for starting production: a token, a production set criteria string, and an array of
 * credential data dictionaries.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using System.Collections.Generic;

namespace Mitevan.CredentialProvisioning.Client.Data
{
    public class ProductionTrigger
    {
        public string Token { get; set; }
        public string ProductionSetCriteria { get; set; }
        public IDictionary<string, object>[] Credentials { get; set; }
    }
}
