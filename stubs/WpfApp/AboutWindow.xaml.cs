// Stand-in for the about window of the maker's WPF application shell (Mitevan.WpfApp, not served).
using System.Windows;

namespace Mitevan.WpfApp
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
