/*
 * Settings window code-behind that passes the settings to the view model whenever the window
 * closes.
 */
using System.Windows;
using Mitevan.CredentialProvisioning.Client.Controls.Domain;
using Mitevan.SharedServices;

namespace Mitevan.CredentialProvisioning.Client.Controls;

/// <summary>
/// Interaction logic for SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Runs on every close, including btnClose; when the installation scope is unknown, it
        // defaults to per-user.
        if (DataContext is SettingsWindowViewModel vm) { vm.Update(MitevanAppInfo.Instance.PerUserInstallation ?? true); }
    }
}
