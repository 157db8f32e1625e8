/*
 * Lists the names of the print queues on the local print server for selection, filling Printers at
 * construction and again when the refresh button is pressed.
 */
using System.Collections.ObjectModel;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Controls;

/// <summary>
/// Interaction logic for PrinterSelectionControl.xaml
/// </summary>
public partial class PrinterSelectionControl : UserControl
{
    public PrinterSelectionControl()
    {
        InitializeComponent();
        // Created before RefreshPrinterList runs, since that method clears it.
        Printers = new ObservableCollection<string>();
        RefreshPrinterList();
    }
    public static readonly DependencyProperty PrintersProperty = DependencyProperty.Register("Printers", typeof(ObservableCollection<string>), typeof(PrinterSelectionControl), new FrameworkPropertyMetadata());
    public ObservableCollection<string> Printers
    {
        get { return (ObservableCollection<string>)GetValue(PrintersProperty); }
        set { SetValue(PrintersProperty, value); }
    }
    /// <summary>
    /// Clears and refills the list, so a refresh replaces the names rather than adding to them, and
    /// the print server is disposed after the queues are read. A PrintServerException shows an
    /// error box and leaves the list empty or partly filled; other exceptions propagate.
    /// </summary>
    protected void RefreshPrinterList()
    {
        Printers.Clear();
        try
        {
            using LocalPrintServer server = new();
            PrintQueueCollection queues = server.GetPrintQueues();
            foreach(var queue in queues) 
            {
                Printers.Add(queue.Name);
            } 
        }
        catch (PrintServerException ex)
        {
            MessageBox.Show($"Failed to retrieve printers: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void btnRefreshPrinters_Click(object sender, RoutedEventArgs e)
    {
        RefreshPrinterList();
    }
}
