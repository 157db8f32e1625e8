// Stand-in for the maker's WPF application shell (Mitevan.WpfApp, not served): the description of a
// WPF application, which fills the main window's navigation and the about window.
using System.Reflection;
using System.Windows.Input;
using Mitevan.SharedServices;
using Mitevan.WpfApp.Domain;

namespace Mitevan.WpfApp
{
    public class MitevanWinAppInfo : MitevanAppInfo
    {
        public string ApplicationTitle { get; set; } = string.Empty;

        public string ApplicationUrl { get; set; } = string.Empty;

        /// <summary>The logo shown in the main window; none when null.</summary>
        public Uri? ApplicationLogo { get; set; }

        /// <summary>Opens the settings; the main window's settings button runs it.</summary>
        public ICommand? SettingsCommand { get; set; }

        /// <summary>When set, the main window reminds that no maintenance plan is registered.</summary>
        public bool CheckPlan { get; set; } = true;

        /// <summary>Adds the navigation items of the application to the main window's model.</summary>
        public virtual void InitializeMainWindow(MainWindowViewModel model)
        {
        }

        /// <summary>Adds the application's details to the about window's model.</summary>
        public virtual void InitializeAboutWindow(AboutWindowViewModel model)
        {
        }
    }

    public static class App
    {
        /// <summary>The pack URI of a resource compiled into the assembly, e.g. "/images/logo.png".</summary>
        public static Uri EmbededResourceUri(Assembly assembly, string path)
            => new Uri($"pack://application:,,,/{assembly.GetName().Name};component{path}", UriKind.Absolute);
    }
}
