/*
 * Hosts the local key store view, whose logic lives in a LocalKeyStoreControlViewModel taken from
 * DataContext. Editing an entry loads it into that view model before opening keyEntryDialog, and a
 * DataContext change reloads the entry list.
 */
using CommunityToolkit.Mvvm.Input;
using Mitevan.CredentialProvisioning.Client.Controls.Domain;
using Mitevan.KeyManager.Library.KeyStore;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Controls;

/// <summary>
/// Interaction logic for LocalKeyStoreControl.xaml
/// </summary>
public partial class LocalKeyStoreControl : UserControl, IDisposable
{
    public LocalKeyStoreControl()
    {
        InitializeComponent();

        // Does nothing when no view model is bound or the dialog has no content; the load finishes
        // before the dialog opens.
        EditKeyEntry = new AsyncRelayCommand<KeyEntryId>(async (identifier) => {
            if (LocalKeyStoreDataContext != null && keyEntryDialog.DialogContent != null)
            {
                await LocalKeyStoreDataContext.LoadKeyEntry(identifier);
                await DialogHostEx.ShowDialog(keyEntryDialog, keyEntryDialog.DialogContent);
            }
        });
    }

    public LocalKeyStoreControlViewModel? LocalKeyStoreDataContext
    {
        get
        {
            return DataContext as LocalKeyStoreControlViewModel;
        }
    }

    /// <summary>
    /// Disposes whichever view model is bound at the time of the call.
    /// </summary>
    public void Dispose()
    {
        LocalKeyStoreDataContext?.Dispose();
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        LocalKeyStoreDataContext?.RefreshKeyEntries();
    }

    public AsyncRelayCommand<KeyEntryId> EditKeyEntry { get; }

}
