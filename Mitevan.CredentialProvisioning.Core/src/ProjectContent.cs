/*
 * Groups the entity arrays of a project. IsEmpty is true only when all four arrays are null, so an
 * empty but non-null array such as Keys = [] makes it false.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Core.Models;

public class ProjectContent
{
    public CredentialKey[] Keys { get; set; }
    public CredentialFragmentTemplate[] FragmentTemplates { get; set; }
    public CredentialTemplate[] CredentialTemplates { get; set; }
    public ProductionSet[] ProductionSets { get; set; }
    
    public bool IsEmpty()
    {
        return Keys == null && FragmentTemplates == null && CredentialTemplates == null && ProductionSets == null;
    }
}
