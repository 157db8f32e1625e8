/*
 * Code-behind for the SSL connection settings view. It exposes every SslProtocols and X509FindType
 * value as bindable lists for the view's pickers, and lets the user browse for a PFX file whose
 * path goes into the bound SslConnectionConfig.
 */
using System;
using System.Collections.ObjectModel;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using Mitevan.CredentialProvisioning.Worker.API;

namespace Mitevan.CredentialProvisioning.Client.Controls;

public partial class SslConnectionConfigControl : UserControl
{
    public static readonly DependencyProperty SslProtocolsProperty = DependencyProperty.Register(
        nameof(SslProtocols),
        typeof(ObservableCollection<SslProtocols>),
        typeof(SslConnectionConfigControl),
        new FrameworkPropertyMetadata());

    public static readonly DependencyProperty X509FindTypesProperty = DependencyProperty.Register(
        nameof(X509FindTypes),
        typeof(ObservableCollection<X509FindType>),
        typeof(SslConnectionConfigControl),
        new FrameworkPropertyMetadata());

    public SslConnectionConfigControl()
    {
        InitializeComponent();

        // Each list holds every value of its enum, filled once when the control is created.
        SslProtocols = new ObservableCollection<SslProtocols>(Enum.GetValues<SslProtocols>());
        X509FindTypes = new ObservableCollection<X509FindType>(Enum.GetValues<X509FindType>());
    }

    public ObservableCollection<SslProtocols> SslProtocols
    {
        get => (ObservableCollection<SslProtocols>)GetValue(SslProtocolsProperty);
        set => SetValue(SslProtocolsProperty, value);
    }

    public ObservableCollection<X509FindType> X509FindTypes
    {
        get => (ObservableCollection<X509FindType>)GetValue(X509FindTypesProperty);
        set => SetValue(X509FindTypesProperty, value);
    }


    private void btnBrowse_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog();
        dialog.CheckFileExists = true;
        dialog.Filter = "PFX Files (*.pfx)|*.pfx";
        // A cancelled dialog, or a DataContext that is not an SslConnectionConfig, leaves the
        // settings unchanged.
        if (dialog.ShowDialog() == true)
        {
            if (DataContext is SslConnectionConfig config)
            {
                config.CertificateFile = dialog.FileName;
            }
        }
    }
}
