/*
 * Holds observable proxy settings that WorkerFactory.CreateHttpMessageHandler reads only when
 * UseProxy is true; Address must then parse as an absolute Uri, and credentials are attached only
 * when Username is non-empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Mitevan.CredentialProvisioning.Worker.API;

public class ProxyConnectionConfig : ObservableObject
{
    private bool _useProxy;
    public bool UseProxy { get => _useProxy; set => SetProperty(ref _useProxy, value); }

    private string _address = "http://localhost:5000";
    public string Address { get => _address; set => SetProperty(ref _address, value); }

    private string _username = string.Empty;
    public string Username { get => _username; set => SetProperty(ref _username, value); }

    private string _password = string.Empty;
    public string Password { get => _password; set => SetProperty(ref _password, value); }
}
