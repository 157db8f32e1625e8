/*
 * Carries a has-logs flag, false by default, and a sequence of text lines for an admin log view.
 */
using System.Collections.Generic;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels
{
	public class LogsViewModel
	{
		public bool HasLogs { get; set; } = false;

		public IEnumerable<string> LatestLines { get; set; }
	}
}
