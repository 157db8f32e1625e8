/*
 * Describes a project. Id starts as a new GUID string for each instance, and a value present in
 * deserialized JSON replaces it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Mitevan.CredentialProvisioning.Core.Models;

public class ProjectMetadata
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; }
    public string Description { get; set; }
    public int Version { get; set; }
    public string Owner { get; set; }
    public string ExternalLink { get; set; }
    public string Icon { get; set; }
}
