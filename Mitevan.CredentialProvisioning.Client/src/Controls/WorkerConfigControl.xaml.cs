/*
 * Reusable worker settings view whose Label and Helper texts can be set or bound from XAML through
 * dependency properties; both default to null when not set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Controls;

public partial class WorkerConfigControl : UserControl
{
    public WorkerConfigControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registered as a dependency property so XAML can bind it; no default is given.
    /// </summary>
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), 
        typeof(string), 
        typeof(WorkerConfigControl),
        new FrameworkPropertyMetadata());

    public string Label
    {
        get => (string) GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public static readonly DependencyProperty HelperProperty = DependencyProperty.Register(
        nameof(Helper), 
        typeof(string), 
        typeof(WorkerConfigControl),
        new FrameworkPropertyMetadata());

    public string Helper
    {
        get => (string) GetValue(HelperProperty);
        set => SetValue(HelperProperty, value);
    }
}
