/*
 * Lets the user pick a reader provider and a reader unit from the LibLogicalAccess library.
 * Provider names are loaded once at construction and can be reloaded through
 * RefreshReaderProviderList. Unit names are reloaded for the provider set on the bound
 * ReaderConfig whenever the provider selection changes or the refresh button is pressed. Library
 * errors are logged and leave the lists empty or partly filled.
 */
using static Mitevan.CredentialProvisioning.Client.Data.DevicesConfig;
using LibLogicalAccess;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Controls;

/// <summary>
/// Interaction logic for LLAReaderSelectionControl.xaml
/// </summary>
public partial class LLAReaderSelectionControl : UserControl
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    private LibraryManager _lla;
    public LLAReaderSelectionControl()
    {
        InitializeComponent();
        // Both collections must exist before RefreshReaderProviderList runs, since it clears and
        // fills ReaderProviders.
        ReaderProviders = new ObservableCollection<string>();
        ReaderUnits = new ObservableCollection<string>();
        // Shared library instance used for the provider and reader lookups.
        _lla = LibraryManager.getInstance();
        RefreshReaderProviderList();        
    }
    public static readonly DependencyProperty ReaderProvidersProperty = DependencyProperty.Register("ReaderProviders", typeof(ObservableCollection<string>), typeof(LLAReaderSelectionControl), new FrameworkPropertyMetadata());
    public ObservableCollection<string> ReaderProviders
    {
        get { return (ObservableCollection<string>)GetValue(ReaderProvidersProperty); }
        set { SetValue(ReaderProvidersProperty, value); }
    }
    public static readonly DependencyProperty ReaderUnitsProperty = DependencyProperty.Register("ReaderUnits", typeof(ObservableCollection<string>), typeof(LLAReaderSelectionControl), new FrameworkPropertyMetadata());
    public ObservableCollection<string> ReaderUnits
    {
        get { return (ObservableCollection<string>)GetValue(ReaderUnitsProperty); }
        set { SetValue(ReaderUnitsProperty, value); }
    }
    public void RefreshReaderProviderList()
    {
        // Cleared first so a reload replaces the names instead of adding duplicates.
        ReaderProviders.Clear();        
        try
        {
            foreach (string providerName in _lla.getAvailableReaders())
            {
                ReaderProviders.Add(providerName);
            }
        }
        catch (LibLogicalAccessException ex)
        {
            log.Error("Reader Provider initialization failed.", ex);
        }
        catch (Exception ex)
        {
            log.Error("Reader Provider initialization failed.", ex);
        }
    }
    public void RefreshReaderList()
    {
        // Does nothing, not even clearing the list, unless DataContext is a ReaderConfig.
        if (DataContext is ReaderConfig model)
        {
            // The selected unit is saved before the list is cleared. It is restored to both the
            // model and cbReaderUnit only if the provider still reports a unit of that name;
            // otherwise the model keeps its old value.
            string? currentSel = model.ReaderUnit;
            ReaderUnits.Clear();
            try
            {
                ReaderProvider? rp = _lla.getReaderProvider(model.ReaderProvider);
                // An unknown provider yields no units, leaving the list empty.
                if(rp != null)
                {
                    foreach (ReaderUnit readerUnit in rp.getReaderList())
                    {
                        ReaderUnits.Add(readerUnit.getName());
                    }
                    if (currentSel != null && ReaderUnits.Contains(currentSel))
                    {
                        model.ReaderUnit = currentSel;
                        cbReaderUnit.SelectedItem = currentSel;
                    }
                }
            }
            catch (LibLogicalAccessException ex)
            {
                log.Error("Reader Provider initialization failed.", ex);
            }
            catch (Exception ex)
            {
                log.Error("Reader Provider initialization failed.", ex);
            }
        }
    }

    private void cbReaderProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RefreshReaderList();
    }

    private void btnRefreshReaderUnits_Click(object sender, RoutedEventArgs e)
    {
        RefreshReaderList();
    }
}
