/*
 * Code-behind for the customization settings view; it only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Controls;

/// <summary>
/// Interaction logic for CustomizationConfigControl.xaml
/// </summary>
public partial class CustomizationConfigControl : UserControl
{
    public CustomizationConfigControl()
    {
        InitializeComponent();
    }
}
