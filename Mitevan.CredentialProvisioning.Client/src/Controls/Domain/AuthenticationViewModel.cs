/*
 * Holds the sign-in form state: user name, optional password, a flag choosing two-factor sign-in
 * and its token. Each setter goes through SetProperty, which raises a change notification only
 * when the value actually changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Mitevan.CredentialProvisioning.Client.Controls.Domain;

public class AuthenticationViewModel : ObservableObject
{
    private string _username = string.Empty;
    private string? _password;

    /// <summary>
    /// The two-factor token is kept independently of this flag, so switching the flag off does not
    /// clear a token already entered.
    /// </summary>
    private bool _useTwoFactor;
    private string? _twoFactorToken;

    public string Username
    {
        get => _username;
        set => SetProperty(ref _username, value, nameof(Username));
    }

    public string? Password
    {
        get => _password;
        set => SetProperty(ref _password, value, nameof(Password));
    }

    public bool UseTwoFactor
    {
        get => _useTwoFactor;
        set => SetProperty(ref _useTwoFactor, value, nameof(UseTwoFactor));
    }

    public string? TwoFactorToken
    {
        get => _twoFactorToken;
        set => SetProperty(ref _twoFactorToken, value, nameof(TwoFactorToken));
    }
 }
