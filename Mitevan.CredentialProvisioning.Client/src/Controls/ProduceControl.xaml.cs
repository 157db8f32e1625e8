/*
 * Code-behind for the produce view, which shows field data in a grid. Edits in the grid write back
 * into the view model's Data: text edits change the StringBuilder held in the selected row in
 * place, and check boxes replace that row's pair with one holding the new bool, because a
 * KeyValuePair cannot be changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Mitevan.CredentialProvisioning.Client.Controls.Domain;

namespace Mitevan.CredentialProvisioning.Client.Controls;

public partial class ProduceControl
{
    public ProduceControl()
    {
        // WPF formats bound values with en-US unless the element's Language is set, so this
        // applies the user's culture.
        Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
        InitializeComponent();
    }

    private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Right-clicking a text block copies its text to the clipboard.
        System.Windows.Clipboard.SetText((sender as TextBlock)?.Text);
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (DataContext is ProduceControlViewModel && fieldsGrid.SelectedCells.Count > 0)
        {
            // Only the first selected cell is used to find the row being edited.
            if (fieldsGrid.SelectedCells[0].Item is KeyValuePair<string, object> kv)
            {
                if (kv.Value is StringBuilder textBuilder)
                {
                    textBuilder.Clear();
                    textBuilder.Append(((sender as TextBox)?.Text));
                }
            }
        }
    }

    private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is ProduceControlViewModel model && fieldsGrid.SelectedCells.Count > 0)
        {
            if (fieldsGrid.SelectedCells[0].Item is KeyValuePair<string, object> kv)
            {
                var isChecked = (sender as CheckBox)?.IsChecked ?? false;

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Only the first entry with a matching key is replaced; writing through the
                    // indexer lets the collection report the change.
                    for (int i = 0; i < model.Data.Count; i++)
                    {
                        var item = model.Data[i];
                        if (item.Key == kv.Key)
                        {
                            model.Data[i] = new KeyValuePair<string, object>(item.Key, isChecked);
                            return;
                        }
                    }
                });
            }
        }
    }
}
