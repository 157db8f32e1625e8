// Stand-in for the view models of the maker's WPF application shell (Mitevan.WpfApp, not served).
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using MaterialDesignThemes.Wpf;

namespace Mitevan.WpfApp.Domain
{
    /// <summary>One page of the main window: its title, icon and the control that shows it.</summary>
    public class NavItem
    {
        private FrameworkElement? _content;

        public NavItem(string name, Type contentType, string icon, object dataContext)
        {
            Name = name;
            ContentType = contentType;
            Icon = Enum.TryParse<PackIconKind>(icon, out var kind) ? kind : PackIconKind.Abc;
            DataContext = dataContext;
        }

        public string Name { get; }
        public Type ContentType { get; }
        public PackIconKind Icon { get; }
        public object DataContext { get; }

        /// <summary>The page's control, made once, with the item's data context.</summary>
        public FrameworkElement Content
        {
            get
            {
                if (_content == null)
                {
                    _content = (FrameworkElement)Activator.CreateInstance(ContentType)!;
                    _content.DataContext = DataContext;
                }
                return _content;
            }
        }
    }

    public class MainWindowViewModel : ObservableObject
    {
        private int _selectedIndex;

        public SnackbarMessageQueue SnackbarMessageQueue { get; } = new SnackbarMessageQueue(TimeSpan.FromSeconds(5));

        public ObservableCollection<NavItem> MenuItems { get; } = new ObservableCollection<NavItem>();

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }
    }

    public class AboutWindowViewModel : ObservableObject
    {
        /// <summary>A library the application uses, with its licence.</summary>
        public record Library(string Name, string License, string Description, string Url);

        public string Title { get; set; } = string.Empty;

        public string Url { get; set; } = string.Empty;

        public bool ShowSourceCodeLicense { get; set; } = true;

        public ObservableCollection<Library> Libraries { get; } = new ObservableCollection<Library>();
    }
}
