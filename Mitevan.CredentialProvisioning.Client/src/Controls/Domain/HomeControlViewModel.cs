/*
 * Supplies the home screen's bindable state and commands: a notify-icon flag and the produce,
 * view-toggle and exit commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mitevan.CredentialProvisioning.Client.Data;
using MaterialDesignThemes.Wpf;
using System.Windows;

namespace Mitevan.CredentialProvisioning.Client.Controls.Domain;

public class HomeControlViewModel : ObservableObject
{
    private bool _showNotifyIcon;
    
    public HomeControlViewModel(ISnackbarMessageQueue snackbarMessageQueue)
    {
        // Exit shuts down the whole WPF application, not just this view.
        ExitCommand = new RelayCommand(() => { Application.Current.Shutdown(); });
    }

    public bool ShowNotifyIcon
    {
        get => _showNotifyIcon;
        set => SetProperty(ref _showNotifyIcon, value, nameof(ShowNotifyIcon));
    }

    /// <summary>
    /// The null! initializer means these commands hold null until something assigns them after
    /// construction.
    /// </summary>
    public AsyncRelayCommand<ProductionTrigger> ProduceCommand { get; set; } = null!;

    public RelayCommand ToggleViewCommand { get; set; } = null!;

    public RelayCommand ExitCommand { get; private set; }
}
