/*
 * Maps the application-execution data provider between the form and the core ConsoleDataProvider.
 * Check copies the form fields onto the given provider, or onto a new one when none is passed, and
 * then lets the base class finish. Load runs the base first and then copies the fields back. A
 * provider of another type skips the console fields and is handled by the base alone.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels
{
    public class ConsoleDataProviderViewModel : CredentialDataProviderViewModel
    {
        public ConsoleDataProviderViewModel()
        {
            // New forms start with this placeholder application; Load replaces it, even with null
            // if the provider has none.
            Application = "myApp.exe";
        }

        public override string Type { get => "Application Execution"; }

        [Display(Name = nameof(Resources.Application), ResourceType = typeof(Resources))]
        public string? Application { get; set; }

        [Display(Name = nameof(Resources.Arguments), ResourceType = typeof(Resources))]
        public string? Arguments { get; set; }

        [Display(Name = nameof(Resources.HandleReturnCode), ResourceType = typeof(Resources))]
        public bool HandleReturnCode { get; set; }

        [Display(Name = nameof(Resources.Parameters), ResourceType = typeof(Resources))]
        public uint Parameters { get; set; }

        public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
        {
            provider ??= new ConsoleDataProvider();

            if (provider is ConsoleDataProvider consoleProvider)
            {
                consoleProvider.Application = Application;
                consoleProvider.Arguments = Arguments;
                consoleProvider.HandleReturnCode = HandleReturnCode;
                consoleProvider.Parameters = Parameters;
            }

            // The base result is returned, so whatever the base class sets or checks applies after
            // the console fields are copied.
            return base.Check(provider);
        }

        public override void Load(CredentialDataProvider provider)
        {
            base.Load(provider);

            if (provider is ConsoleDataProvider consoleProvider)
            {
                Application = consoleProvider.Application;
                Arguments = consoleProvider.Arguments;
                HandleReturnCode = consoleProvider.HandleReturnCode;
                Parameters = consoleProvider.Parameters;
            }
        }
    }
}
