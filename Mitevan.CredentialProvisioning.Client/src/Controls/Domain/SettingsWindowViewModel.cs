namespace Mitevan.CredentialProvisioning.Client.Controls.Domain
{
    using CommunityToolkit.Mvvm.ComponentModel;

    using Mitevan.CredentialProvisioning.Client.Data;
    using Mitevan.CredentialProvisioning.Client.Properties;

    using System;
    using System.Windows;

    /// <summary>
    /// The ViewModel of <see cref="SettingsWindow"/>.
    /// </summary>
    public class SettingsWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="SettingsWindowViewModel"/> class.
        /// </summary>
        /// <param name="connection">
        /// The <see cref="ConnectionConfig"/> to use.
        /// </param>
        /// <param name="devices">
        /// The <see cref="DevicesConfig"/> to use.
        /// </param>
        /// <param name="behaviors">
        /// The <see cref="BehaviorsConfig"/> to use.
        /// </param>
        /// <param name="customization">
        /// The <see cref="CustomizationConfig"/> to use.
        /// </param>
        public SettingsWindowViewModel(
            IWritableOptions<ConnectionConfig> connection,
            IWritableOptions<DevicesConfig> devices,
            IWritableOptions<BehaviorsConfig> behaviors,
            IWritableOptions<CustomizationConfig> customization)
        {
            // Each writer may be null. Its Value is then null too, and Update skips that group.
            _wconnection = connection;
            // The bound config is the writer's Value as read here. Replacing Connection through
            // the setter later does not change what Update saves, because Update always reads
            // _wconnection.Value.
            _connection = connection?.Value;

            _wdevices = devices;
            _devices = devices?.Value;

            _wbehaviors = behaviors;
            _behaviors = behaviors?.Value;

            _wcustomization = customization;
            _customization = customization?.Value;
        }

        private IWritableOptions<ConnectionConfig> _wconnection;
        private ConnectionConfig _connection;

        private IWritableOptions<DevicesConfig> _wdevices;
        private DevicesConfig _devices;

        private IWritableOptions<BehaviorsConfig> _wbehaviors;
        private BehaviorsConfig _behaviors;

        private IWritableOptions<CustomizationConfig> _wcustomization;
        private CustomizationConfig _customization;

        /// <summary>
        /// Gets or sets the <see cref="ConnectionConfig"/> instance being used.
        /// </summary>
        public ConnectionConfig Connection
        {
            get => _connection;
            // SetProperty raises PropertyChanged only when the new reference differs from the
            // current one.
            set => SetProperty(ref _connection, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="DevicesConfig"/> instance being used.
        /// </summary>
        public DevicesConfig Devices
        {
            get => _devices;
            set => SetProperty(ref _devices, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="BehaviorsConfig"/> instance being used.
        /// </summary>
        public BehaviorsConfig Behaviors
        {
            get => _behaviors;
            set => SetProperty(ref _behaviors, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="CustomizationConfig"/> instance being used.
        /// </summary>
        public CustomizationConfig Customization
        {
            get => _customization;
            set => SetProperty(ref _customization, value);
        }

        /// <summary>
        /// Save the configuration to a file.
        /// </summary>
        /// <param name="perUser">
        /// When <see langword="true"/>, configuration is saved for the current user. Otherwise, it is saved for all users of the computer.
        /// </param>
        public void Update(bool perUser = true)
        {
            // Only UnauthorizedAccessException is caught, for example when saving for all users
            // without the rights to write there. The catch covers every group, so a group that
            // fails stops the groups after it from being saved. Any other exception reaches the
            // caller.
            try
            {
                // A group is written only when its own current Value still allows UI
                // configuration, so a group locked that way is never saved from this window. A
                // null writer skips its group.
                if (_wconnection != null && _wconnection.Value.AllowUIConfiguration)
                {
                    _wconnection.Update(perUser);
                }

                if (_wdevices != null && _wdevices.Value.AllowUIConfiguration)
                {
                    _wdevices.Update(perUser);
                }

                if (_wbehaviors != null && _wbehaviors.Value.AllowUIConfiguration)
                {
                    _wbehaviors.Update(perUser);
                }

                if (_wcustomization != null && _wcustomization.Value.AllowUIConfiguration)
                {
                    _wcustomization.Update(perUser);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                // The exception text is shown directly to the user, and Update returns without
                // rethrowing.
                _ = MessageBox.Show(e.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
