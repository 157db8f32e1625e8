/*
 * Shows the names of the card automates returned by CardAutomateFactory.GetAll in a bindable
 * Automates collection. The constructor creates the collection and then fills it. The refresh
 * button repeats the fill, clearing first so the names are replaced rather than appended.
 */
using Mitevan.CredentialProvisioning.CardAutomate;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Controls;

public partial class CardAutomateSelectionControl : UserControl
{
    public static readonly DependencyProperty AutomatesProperty
        = DependencyProperty.Register(
            nameof(Automates),
            typeof(ObservableCollection<string>),
            typeof(CardAutomateSelectionControl),
            new FrameworkPropertyMetadata());

    public CardAutomateSelectionControl()
    {
        InitializeComponent();

        // This must run before RefreshAutomateList, because the dependency property registers no
        // default collection and Clear would be called on null.
        this.Automates = new ObservableCollection<string>();

        RefreshAutomateList();
    }

    public ObservableCollection<string> Automates
    {
        get => (ObservableCollection<string>)GetValue(AutomatesProperty);
        set => this.SetValue(AutomatesProperty, value);
    }

    protected void RefreshAutomateList()
    {
        this.Automates.Clear();

        foreach (var automate in CardAutomateFactory.GetAll())
        {
            this.Automates.Add(automate.Name);
        }
    }

    private void btnRefreshAutomates_Click(object sender, RoutedEventArgs e)
    {
        RefreshAutomateList();
    }
}
