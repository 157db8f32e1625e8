// Stand-in for helpers of the maker's WPF application shell (Mitevan.WpfApp, not served): error
// messages in the snackbar, and the licence registration, which cannot succeed here.
using System.Windows;
using MaterialDesignThemes.Wpf;
using Mitevan.SharedServices;

namespace Mitevan.WpfApp
{
    public static class SnackbarHelper
    {
        public static void EnqueueError(ISnackbarMessageQueue queue, string message, int seconds)
            => queue.Enqueue(message, "OK", null, null, false, true, TimeSpan.FromSeconds(seconds));

        public static void EnqueueError(ISnackbarMessageQueue queue, Exception exception, int seconds)
            => EnqueueError(queue, exception.InnerException == null ? exception.Message : $"{exception.Message} {exception.InnerException.Message}", seconds);

        /// <summary>Shows the error for 10 seconds.</summary>
        public static void EnqueueError(this ISnackbarMessageQueue queue, Exception exception)
            => EnqueueError(queue, exception, 10);
    }

    public static class MaintenancePlanHelper
    {
        /// <summary>
        /// Tells that the installation has no registered maintenance plan. No licence can be
        /// registered here: the plan refuses every key.
        /// </summary>
        public static void OpenRegistration()
        {
            var plan = MaintenancePlan.GetSingletonInstance();
            MessageBox.Show(
                $"This installation has no registered maintenance plan{(string.IsNullOrEmpty(plan.LicenseKey) ? string.Empty : $" ({plan.LicenseKey})")}. Machine identifier: {MaintenancePlan.GetUUID(4)}.",
                MitevanAppInfo.Instance.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
