using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Controls;

/// <summary>
/// Interaction logic for DevicesConfigControl.xaml
/// </summary>
public partial class DevicesConfigControl : UserControl
{
    /// <summary>
    /// No code-behind logic; behavior lives in the XAML and its bindings.
    /// </summary>
    public DevicesConfigControl()
    {
        InitializeComponent();
    }
}
