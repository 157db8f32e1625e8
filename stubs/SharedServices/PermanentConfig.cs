// Stand-in for Mitevan.SharedServices.PermanentConfig<T> and UserAppSettings (the maker's
// SharedServices library, not served): settings saved as a JSON file in the application's data
// folder, per user (%AppData%) or per machine (%ProgramData%).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mitevan.SharedServices
{
    public abstract class PermanentConfig<T> : INotifyPropertyChanged where T : class, new()
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>True when these settings are saved for the current user rather than for the machine.</summary>
        [JsonIgnore]
        public bool IsUserConfiguration { get; set; }

        /// <summary>
        /// The path of a file (or folder) named <paramref name="fileName"/> in the application's
        /// data folder, e.g. %AppData%\Mitevan\Credential Provisioning Client\KeyStore.
        /// </summary>
        public static string GetConfigFilePath(string fileName, bool perUser)
        {
            var root = Environment.GetFolderPath(perUser
                ? Environment.SpecialFolder.ApplicationData
                : Environment.SpecialFolder.CommonApplicationData);
            var appName = MitevanAppInfo.Instance?.ApplicationName;
            return Path.Combine(root, "Mitevan", string.IsNullOrEmpty(appName) ? "Shared" : appName, fileName);
        }

        private static string GetFilePath(bool perUser) => GetConfigFilePath(typeof(T).Name + ".json", perUser);

        /// <summary>
        /// Reads the saved settings; a missing file gives new settings. An unreadable file throws
        /// when <paramref name="throwOnError"/> is set, else gives new settings too.
        /// </summary>
        public static T LoadFromFile(bool perUser, bool throwOnError)
        {
            var path = GetFilePath(perUser);
            try
            {
                if (File.Exists(path))
                {
                    return JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T();
                }
            }
            catch (Exception) when (!throwOnError)
            {
            }
            return new T();
        }

        /// <summary>Writes these settings to their file, creating the folder when needed.</summary>
        public void SaveToFile()
        {
            var path = GetFilePath(IsUserConfiguration);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(this, GetType(), new JsonSerializerOptions { WriteIndented = true }));
        }

        protected bool SetProperty<TValue>(ref TValue member, TValue value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(member, value))
            {
                return false;
            }
            member = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    /// <summary>The current user's application settings.</summary>
    public class UserAppSettings : PermanentConfig<UserAppSettings>
    {
        private static UserAppSettings? _singleton;
        private static readonly object _lock = new object();

        public UserAppSettings()
        {
            IsUserConfiguration = true;
        }

        /// <summary>Loaded once and cached; <paramref name="forceRecreate"/> reads the file again.</summary>
        public static UserAppSettings GetSingletonInstance(bool forceRecreate)
        {
            lock (_lock)
            {
                if (_singleton == null || forceRecreate)
                {
                    _singleton = LoadFromFile(true, false);
                }
                return _singleton;
            }
        }

        private string? _language;
        /// <summary>The user interface language (a culture name such as "fr-FR"); empty for the system's.</summary>
        public string? Language { get => _language; set => SetProperty(ref _language, value); }
    }
}
