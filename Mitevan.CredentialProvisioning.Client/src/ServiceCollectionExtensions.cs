/*
 * Registers option types that can be read through the options system and written back to a JSON
 * settings file. AddWritableOptions binds a configuration section to T and registers a transient
 * IWritableOptions<T> factory. WritableOptions reads through IOptionsMonitor, and each Update
 * rewrites only its own section in the target file, then reloads the configuration root so the
 * monitor can pick up the new values.
 */
using Mitevan.CredentialProvisioning.Client;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.IO;

namespace Mitevan.CredentialProvisioning.Client
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The section's Key becomes the JSON property name that Update writes, so a section bound
        /// from a nested path such as A:B is written at the file's top level under B.
        /// </summary>
        public static void AddWritableOptions<T>(this IServiceCollection services,
            IConfigurationSection section,
            string file = "appsettings.config.json",
            string? folder = null)
            where T : class, new()
        {
            services.AddOptions<T>()
                .Configure(options => section.Bind(options));

            services.AddTransient<IWritableOptions<T>>(provider =>
            {
                // The cast requires the registered IConfiguration to be an IConfigurationRoot,
                // because Update must call Reload on it.
                var configuration = (IConfigurationRoot)provider.GetService<IConfiguration>();
                var options = provider.GetService<IOptionsMonitor<T>>();
                return new WritableOptions<T>(options, configuration, section.Key, file, folder);
            });
        }
    }

    public class WritableOptions<T>  : IWritableOptions<T> where T : class, new()
    {
        private readonly IOptionsMonitor<T> _options;
        private readonly IConfigurationRoot _configuration;
        private readonly string _section;
        private readonly string _file;
        private readonly string? _folder;

        public WritableOptions(
            IOptionsMonitor<T> options,
            IConfigurationRoot configuration,
            string section, string file,
            string? folder = null)
        {
            _options = options;
            _configuration = configuration;
            _section = section;
            _file = file;
            _folder = folder;
        }

        private string GetConfigFilePath(bool perUser=true)
        {
            // An explicit folder overrides the per-user or per-machine root folder, which is
            // created when missing.
            return Path.Combine(_folder ?? App.GetRootFolder(perUser, true), _file);
        }

        public T Value => _options.CurrentValue;
        public T Get(string name) => _options.Get(name);

        public void Update(bool perUser, Action<T> applyChanges)
        {
            Update(default, perUser, applyChanges);
        }

        public void Update(bool perUser = true)
        {
            Update(Value, perUser);
        }

        /// <summary>
        /// Other sections of the file are kept: for a file holding Connection and Devices, with
        /// section Devices, only Devices is replaced. When obj is null, the section already in the
        /// file is the base, falling back to the current value and then a new T, before
        /// applyChanges edits it.
        /// </summary>
        public void Update(T obj, bool perUser = true, Action<T>? applyChanges = null)
        {
            var filePath = GetConfigFilePath(perUser);
            JObject jsonObj;
            if (File.Exists(filePath))
            {
                jsonObj = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(filePath)) ?? new JObject();
            }
            else
            {
                jsonObj = new JObject();
            }

            if (obj == null)
            {
                obj = jsonObj.TryGetValue(_section, out var section)
                    ? JsonConvert.DeserializeObject<T>(section.ToString())
                    : Value ?? new T();
            }

            applyChanges?.Invoke(obj);

            jsonObj[_section] = JObject.Parse(JsonConvert.SerializeObject(obj));

            File.WriteAllText(filePath, JsonConvert.SerializeObject(jsonObj, Formatting.Indented));
            _configuration.Reload();
        }
    }
}
