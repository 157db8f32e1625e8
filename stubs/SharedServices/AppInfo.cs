// Stand-in for Mitevan.SharedServices.MitevanAppInfo (the maker's SharedServices library, not
// served): the description of the running application, set once at start-up.
namespace Mitevan.SharedServices
{
    public class MitevanAppInfo
    {
        /// <summary>The running application's description.</summary>
        public static MitevanAppInfo Instance { get; set; } = new MitevanAppInfo();

        /// <summary>Name of the application, also the name of its data folder.</summary>
        public string ApplicationName { get; set; } = string.Empty;

        /// <summary>Code of the application, e.g. "lcp/client-windows".</summary>
        public string ApplicationCode { get; set; } = string.Empty;

        /// <summary>True: installed for the current user; false: for the machine; null: undecided.</summary>
        public bool? PerUserInstallation { get; set; }
    }
}
