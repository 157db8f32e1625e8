/*
 * Extension helpers over a sequence of credential data values: one builds a name-to-value
 * dictionary through WorkerCredentialBase.GetValue, the other finds the newest LastUpdate.
 */
using System.Linq;
using System.Collections.Generic;

namespace Mitevan.CredentialProvisioning.Core.Models
{
    public static class CredentialDataValueListExt
    {
        public static IDictionary<string, object> ToRawDictionary(this IEnumerable<CredentialDataValue> data)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (CredentialDataValue item in data)
            {
                if (item.DataField != null)
                {
                    // Items without a DataField are skipped; two items sharing a field name make
                    // Add throw.
                    dict.Add(item.DataField.Name, WorkerCredentialBase.GetValue(item));
                }
            }
            return dict;
        }

        public static System.DateTime? GetLatestChangeDate(this IEnumerable<CredentialDataValue> data)
        {
            // Casting to DateTime? makes an empty sequence return null instead of throwing.
            return data.Max(d => (System.DateTime?)d.LastUpdate);
        }
    }
}
