/*
 * Editor control for a BehaviorsConfig data context. It exposes every value of the two
 * failure-handling enums as bindable lists, and it maintains the config's TagFilters collection
 * from a free-text box and removable chips. Typing a space or pressing Enter commits text through
 * AddTagInput, which trims each piece and drops empty ones. Clicking a chip's remove action
 * deletes its text. If the data context is anything else, tag edits are ignored.
 */
using Mitevan.CredentialProvisioning.Client.Data;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mitevan.CredentialProvisioning.Client.Controls
{
    /// <summary>
    /// Interaction logic for BehaviorsConfigControl.xaml
    /// </summary>
    public partial class BehaviorsConfigControl : UserControl
    {
        /// <summary>
        /// The default collection is created once in the metadata, so every instance that never
        /// sets this property shares that same collection object.
        /// </summary>
        public static readonly DependencyProperty OnFragmentFailuresProperty
            = DependencyProperty.Register(
                nameof(OnFragmentFailures),
                typeof(ObservableCollection<OnFragmentFailure>),
                typeof(BehaviorsConfigControl),
                new FrameworkPropertyMetadata(new ObservableCollection<OnFragmentFailure>(Enum.GetValues<OnFragmentFailure>())));

        public static readonly DependencyProperty OnCredentialFailuresProperty
            = DependencyProperty.Register(
                nameof(OnCredentialFailures),
                typeof(ObservableCollection<OnCredentialFailure>),
                typeof(BehaviorsConfigControl),
                new FrameworkPropertyMetadata(new ObservableCollection<OnCredentialFailure>(Enum.GetValues<OnCredentialFailure>())));

        public BehaviorsConfigControl()
        {
            InitializeComponent();
        }

        public ObservableCollection<OnFragmentFailure> OnFragmentFailures
        {
            get => (ObservableCollection<OnFragmentFailure>)GetValue(OnFragmentFailuresProperty);
            set => SetValue(OnFragmentFailuresProperty, value);
        }

        public ObservableCollection<OnCredentialFailure> OnCredentialFailures
        {
            get => (ObservableCollection<OnCredentialFailure>)GetValue(OnCredentialFailuresProperty);
            set => SetValue(OnCredentialFailuresProperty, value);
        }

        private void TbxNewTag_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A space ends a tag. Typing "ab " splits into ["ab",""], so "ab" is added and the
            // empty piece is dropped. Pasting "a b c" adds all three.
            var words = tbxNewTag.Text.Split(' ');
            if (words.Length > 1)
            {
                AddTagInput(words);
                // Clearing fires TextChanged again, but empty text splits into a single element,
                // so AddTagInput is not re-entered.
                tbxNewTag.Text = string.Empty;
            }
        }

        private void AddTagInput(params string[] tags)
        {
            if (DataContext is BehaviorsConfig behaviorsConfig)
            {
                foreach (var tag in tags)
                {
                    // Empty and whitespace-only pieces are skipped, and duplicates are not checked
                    // here.
                    var cleanTag = tag.Trim();
                    if (!string.IsNullOrEmpty(cleanTag))
                    {
                        behaviorsConfig.TagFilters.Add(cleanTag);
                    }
                }
            }
        }

        private void RemoveTagClick(object sender, RoutedEventArgs e)
        {
            // Acts only when the source is a Chip whose Content is a non-empty string, and removes
            // that text from TagFilters by value.
            if (e.Source is MaterialDesignThemes.Wpf.Chip chip)
            {
                if (DataContext is BehaviorsConfig behaviorsConfig)
                {
                    if (chip.Content is string chipTxt)
                    {
                        if (!string.IsNullOrEmpty(chipTxt))
                        {
                            behaviorsConfig.TagFilters.Remove(chipTxt);
                        }
                    }
                }
            }
        }

        private void TbxNewTag_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits whatever remains in the box and marks the key handled so it does not
            // bubble further. An empty box adds nothing.
            if (e.Key == Key.Enter)
            {
                AddTagInput(tbxNewTag.Text);
                tbxNewTag.Text = string.Empty;
                e.Handled = true;
            }
        }
    }
}
