/*
 * JSON shape of a token: its value plus an expiration that stays null when none is given.
 */
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class AuthenticationToken
{
    [JsonPropertyName("tokenValue")]
    public string TokenValue { get; set; }

    [JsonPropertyName("expiration")]
    public DateTime? Expiration { get; set; }
}
