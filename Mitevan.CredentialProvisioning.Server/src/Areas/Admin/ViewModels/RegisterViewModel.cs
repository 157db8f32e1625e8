/*
 * Holds three string inputs for an admin registration form, each labelled through a resource key.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels
{
	public class RegisterViewModel
	{
		[Display(Name = "UUID", ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
		public string UUID { get; set; } = null;

		[Display(Name = "LicenseKey", ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
		public string LicenseKey { get; set; }

		[Display(Name = "VerificationCode", ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
		public string VerificationCode { get; set; }
	}
}
