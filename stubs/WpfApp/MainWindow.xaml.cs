// Stand-in for the main window of the maker's WPF application shell (Mitevan.WpfApp, not served):
// the application's description fills its pages, its title and its settings button.
using System.Windows;
using System.Windows.Media.Imaging;
using Mitevan.SharedServices;
using Mitevan.WpfApp.Domain;

namespace Mitevan.WpfApp
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var model = new MainWindowViewModel();
            DataContext = model;
            if (MitevanAppInfo.Instance is MitevanWinAppInfo appInfo)
            {
                Title = title.Text = appInfo.ApplicationTitle;
                if (appInfo.ApplicationLogo != null) logo.Source = new BitmapImage(appInfo.ApplicationLogo);
                btnSettings.Command = appInfo.SettingsCommand;
                // Called once this window is the application's main window, so the application can
                // attach to it.
                appInfo.InitializeMainWindow(model);
                if (appInfo.CheckPlan && string.IsNullOrEmpty(MaintenancePlan.GetSingletonInstance().LicenseKey))
                {
                    planReminder.Visibility = Visibility.Visible;
                }
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            var model = new AboutWindowViewModel();
            if (MitevanAppInfo.Instance is MitevanWinAppInfo appInfo)
            {
                model.Title = appInfo.ApplicationTitle;
                model.Url = appInfo.ApplicationUrl;
                appInfo.InitializeAboutWindow(model);
            }
            new AboutWindow { DataContext = model, Owner = this }.ShowDialog();
        }
    }
}
