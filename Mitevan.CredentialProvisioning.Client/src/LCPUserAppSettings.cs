/*
 * Keeps one per-user settings object per process, loaded from file on first use and reloadable on
 * demand; it holds only the mute flag.
 */
using Mitevan.SharedServices;

namespace Mitevan.CredentialProvisioning.Client
{
    class LCPUserAppSettings : PermanentConfig<LCPUserAppSettings>
    {
        private static LCPUserAppSettings? _singleton = null;

        private static readonly object _objlock = new object();
        public static LCPUserAppSettings GetSingletonInstance()
        {
            return GetSingletonInstance(false);
        }
        /// <summary>
        /// The lock makes concurrent first calls share one loaded instance; forceRecreate replaces
        /// it, and callers still holding the old object keep its stale values.
        /// </summary>
        public static LCPUserAppSettings GetSingletonInstance(bool forceRecreate)
        {
            lock (_objlock)
            {
                if (_singleton == null || forceRecreate)
                {
                    _singleton = LoadFromFile(true, false);
                }
                return _singleton;
            }
        }

        public LCPUserAppSettings()
        {
            IsUserConfiguration = true;
        }

        private bool _isMuted = false;
        public bool IsMuted { get => _isMuted; set => SetProperty(ref _isMuted, value, nameof(IsMuted)); }
    }
}
