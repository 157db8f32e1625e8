/*
 * Models a production set's notification settings, with one sealed subclass per channel: each
 * subclass fixes Type to its own channel, and only the REST variant adds request settings.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels
{
    public abstract class ProductionSetNotificationViewModel
    {
        public Guid Id { get; set; }

        public abstract ProductionSetNotificationChannel Type { get; }

        /// <summary>
        /// Defaults to Running and Stopped; the initializer runs per instance, so each model gets
        /// its own array.
        /// </summary>
        public ProvisioningState[] States { get; set; } = [ProvisioningState.Running, ProvisioningState.Stopped];
    }

    public sealed class EmailProductionSetNotificationViewModel : ProductionSetNotificationViewModel
    {
        public override ProductionSetNotificationChannel Type => ProductionSetNotificationChannel.Email;
    }

    public sealed class RestProductionSetNotificationViewModel : ProductionSetNotificationViewModel
    {
        public override ProductionSetNotificationChannel Type => ProductionSetNotificationChannel.Rest;

        public RestApiRequestConfiguration Request { get; set; } = new();

        public RestProductionSetNotificationViewModel()
        {
            // Runs after the property initializer has created Request, so a new REST notification
            // starts as a POST with no API key location.
            Request.HttpMethod = "POST";
            Request.ApiKeyLocation = RestApiApiKeyLocation.None;
        }
    }
}
