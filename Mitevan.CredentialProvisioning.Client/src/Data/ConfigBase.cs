/*
 * Base for the config sections: an ObservableObject whose AllowUIConfiguration flag starts true
 * and notifies through SetProperty when it changes.
 */
using log4net;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Mitevan.CredentialProvisioning.Client.Data;

public abstract class ConfigBase : ObservableObject
{
    public ConfigBase()
    {
        _allowUIConfiguration = true;
    }

    private bool _allowUIConfiguration;
    public bool AllowUIConfiguration
    {
        get => _allowUIConfiguration;
        set => SetProperty(ref _allowUIConfiguration, value);
    }
}
