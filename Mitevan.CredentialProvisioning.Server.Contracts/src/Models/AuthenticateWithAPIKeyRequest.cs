/*
 * Body of an API-key authentication request, extending AuthenticateRequest with an apikey field
 * and a free-form context object.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class AuthenticateWithAPIKeyRequest : AuthenticateRequest
{
    [Required]
    [JsonPropertyName("apikey")]
    public string ApiKey { get; set; }

    [JsonPropertyName("context")]
    public object Context { get; set; }
}
