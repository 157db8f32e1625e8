/*
 * Holds one setting for each of the four entity kinds in a project import: production sets,
 * credential templates, fragment templates and keys. Each setting controls how that kind is
 * treated when the entity already exists. The settings are independent, and each starts at
 * SkipIfExisting unless a caller sets it.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

public class ImportOptions
{
    [Display(Name = "ImportProductionSetsBehavior", ResourceType = typeof(Resources))]
    public EntityImportBehavior ProductionSets
    {
        get; 
        set;            
    } = EntityImportBehavior.SkipIfExisting;
    
    [Display(Name = "ImportCredentialTemplatesBehavior", ResourceType = typeof(Resources))]
    public EntityImportBehavior CredentialTemplates
    {
        get; 
        set;
    } = EntityImportBehavior.SkipIfExisting;
    
    [Display(Name = "ImportFragmentTemplatesBehavior", ResourceType = typeof(Resources))]
    public EntityImportBehavior FragmentTemplates
    {
        get; 
        set;
    } = EntityImportBehavior.SkipIfExisting;

    [Display(Name = "ImportKeysBehavior", ResourceType = typeof(Resources))]
    public EntityImportBehavior Keys
    {
        get; 
        set;           
    } = EntityImportBehavior.SkipIfExisting;
}
