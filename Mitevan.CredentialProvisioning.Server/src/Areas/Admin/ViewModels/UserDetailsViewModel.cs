/*
 * Pairs an application user with role names for an admin details view.
 */
using Mitevan.CredentialProvisioning.Server.Shared;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels
{
	public class UserDetailsViewModel
	{

		public UserDetailsViewModel()
		{
			// Defaults to a single "User" role; an object initializer that sets Roles replaces it.
			Roles = ["User"];
		}

		public required ApplicationUser User { get; set; }

		public string[] Roles { get; set; }
	}
}
