/*
 * Pairs a project's metadata with its content, both created non-null by default.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Core.Models;

public class ProjectPackage
{
    public ProjectMetadata Metadata { get; set; } = new();
    public ProjectContent Content { get; set; } = new();
}
