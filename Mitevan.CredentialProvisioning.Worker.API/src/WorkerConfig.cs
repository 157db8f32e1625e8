/*
 * Holds the observable address and API key from which WorkerFactory builds and authenticates a
 * worker; an empty key skips authentication.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Mitevan.CredentialProvisioning.Worker.API;

public class WorkerConfig : ObservableObject
{
    string _address = "http://localhost";
    public string Address { get => _address; set => SetProperty(ref _address, value); }
    string _apiKey = string.Empty;
    public string ApiKey { get => _apiKey; set => SetProperty(ref _apiKey, value); }
}
