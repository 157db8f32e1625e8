/*
 * Gives derived controllers a helper that rewrites a JSON object in place: a named array of
 * objects becomes a flat array of GUIDs read from each element's id property. Both property names
 * are matched case-insensitively.
 */
using Microsoft.AspNetCore.Mvc;
using System.Text.Json.Nodes;

namespace Mitevan.CredentialProvisioning.Server.Controllers
{
    public abstract class ApiController : ControllerBase
    {
        protected static void ReplaceWithIds(JsonObject parent, string collectionPropertyName, string idPropertyName)
        {
            var property = parent.FirstOrDefault(property => string.Equals(property.Key, collectionPropertyName, StringComparison.OrdinalIgnoreCase));

            // A missing property yields a default pair whose Value is null, so the object is left
            // untouched.
            if (property.Value is not JsonArray array)
            {
                return;
            }

            var idArray = new JsonArray();

            foreach (JsonNode? entry in array)
            {
                if (entry is not JsonObject objectEntry)
                {
                    continue;
                }

                var idProperty = objectEntry.FirstOrDefault(property => string.Equals(property.Key, idPropertyName, StringComparison.OrdinalIgnoreCase));

                if (idProperty.Value is null)
                {
                    continue;
                }

                idArray.Add(idProperty.Value.GetValue<Guid>());
            }

            // The array is written back under the key as it appears in the object, so its original
            // casing is kept.
            parent[property.Key] = idArray;
        }
    }
}
