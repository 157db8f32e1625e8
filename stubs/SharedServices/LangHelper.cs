// Stand-in for Mitevan.SharedServices.LangHelper (the maker's SharedServices library, not served):
// switches the user interface language of the application.
using System.Globalization;
using System.Threading;

namespace Mitevan.SharedServices
{
    public static class LangHelper
    {
        /// <summary>Applies the culture (e.g. "fr-FR") to the current thread and to threads started later.</summary>
        public static void ChangeLanguage(string language)
        {
            var culture = CultureInfo.GetCultureInfo(language);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
