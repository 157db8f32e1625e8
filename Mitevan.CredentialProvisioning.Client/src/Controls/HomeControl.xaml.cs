/*
 * Code-behind for the home view: a mouse press on the produce element runs the view model's
 * produce command, and loading the control tells the application info object that the UI is up.
 */
using Mitevan.CredentialProvisioning.Client.Controls.Domain;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.SharedServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mitevan.CredentialProvisioning.Client.Controls;

/// <summary>
/// Interaction logic for HomeControl.xaml
/// </summary>
public partial class HomeControl : UserControl
{
    public HomeControl()
    {
        InitializeComponent();
    }

    private void produce_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is HomeControlViewModel viewModel)
        {
            viewModel.ProduceCommand?.ExecuteAsync(null);
        }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Only an LCPAppInfo instance is notified; any other application info type is left alone.
        if (MitevanAppInfo.Instance is LCPAppInfo lcpAppInfo)
        {
            lcpAppInfo.MarkUIHasLoaded();
        }
    }
}
