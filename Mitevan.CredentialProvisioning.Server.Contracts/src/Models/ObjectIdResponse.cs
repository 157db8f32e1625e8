/*
 * Generic response carrying a single id of type T, serialized under the JSON name "id".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class ObjectIdResponse<T>
{
    [Required]
    [JsonPropertyName("id")]
    public T Id { get; set; }
}
