/*
 * Index page model holding the fragment templates to list and a fragment type, and mapping
 * fragment types to icon classes.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels
{
    public class CredentialFragmentTemplateIndexViewModel
    {
        public IEnumerable<Core.Models.CredentialFragmentTemplate> FragmentTemplates { get; set; }

        [Display(Name = nameof(Resources.FragmentType), ResourceType = typeof(Resources))]
        public string FragmentType { get; set; }

        public static string GetIconClasses(string fragmentType)
        {
            // Lower-casing makes the match case-insensitive, so "RFID" gives "bi bi-broadcast". A
            // null type stays null and, like any unknown type, gets "bi bi-puzzle".
            var normalizedType = fragmentType?.ToLowerInvariant();
            return normalizedType switch
            {
                "rfid" => "bi bi-broadcast",
                "print" => "bi bi-palette",
                "biometric" => "bi bi-fingerprint",
                _ => "bi bi-puzzle"
            };
        }
    }
}
