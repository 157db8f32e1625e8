/*
 * Holds the worker address and API key for the WorkerFactory.CreateWorker overload that first
 * exchanges the key for a token.
 */
using SharedServices.Services;

namespace Mitevan.CredentialProvisioning.Client.Data
{
    public class WorkerConfig : NotifyPropertyBase
    {
        private string _address = "http://localhost";
        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        private string _apiKey = string.Empty;
        public string ApiKey
        {
            get => _apiKey;
            set => SetProperty(ref _apiKey, value);
        }
    }
}
