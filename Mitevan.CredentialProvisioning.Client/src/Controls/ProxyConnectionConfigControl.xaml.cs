/*
 * Code-behind for the proxy settings view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Controls;

public partial class ProxyConnectionConfigControl : UserControl
{
    public ProxyConnectionConfigControl()
    {
        InitializeComponent();
    }
}
