/*
 * Layout description with required orientation and size strings; neither value is checked here
 * against a fixed set.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class LayoutResponse
{
    [Required]
    [JsonPropertyName("orientation")]
    public string Orientation { get; set; }

    [Required]
    [JsonPropertyName("size")]
    public string Size { get; set; }
}
