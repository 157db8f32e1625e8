/*
 * Settings for one LibLogicalAccess reader. The class is observable, so a bound view sees each
 * change: SetProperty stores the value and raises PropertyChanged only when it differs.
 * LLAReaderClient reads these settings when it initializes the reader and again when it waits for
 * card removal.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LibLogicalAccess;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Client.Properties;

namespace Mitevan.CredentialProvisioning.Encoding.Client
{
    public class LLAConfig : ObservableObject
    {
        /// <summary>
        /// A reader that is not enabled is not initialized.
        /// </summary>
        private bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set { SetProperty(ref _enabled, value); }
        }

        /// <summary>
        /// Provider name passed to LibraryManager.getReaderProvider.
        /// </summary>
        private string _readerProvider = "PCSC";
        public string ReaderProvider
        {
            get { return _readerProvider; }
            set { SetProperty(ref _readerProvider, value); }
        }

        /// <summary>
        /// When empty, InitReader lets the provider create its default unit instead of matching a
        /// listed reader by name.
        /// </summary>
        private string _readerUnit = string.Empty;
        public string ReaderUnit
        {
            get { return _readerUnit; }
            set { SetProperty(ref _readerUnit, value); }
        }

        private bool _waitCardRemoval = true;
        /// <summary>
        /// When false, LLAReaderClient.WaitCardRemoval polls only once instead of waiting.
        /// </summary>
        public bool WaitCardRemoval
        {
            get { return _waitCardRemoval; }
            set { SetProperty(ref _waitCardRemoval, value); }
        }

        private bool _skipCSNRead = false;
        /// <summary>
        /// Applied only when the unit is a PC/SC reader unit that has a configuration.
        /// </summary>
        public bool SkipCSNRead
        {
            get { return _skipCSNRead; }
            set { SetProperty(ref _skipCSNRead, value); }
        }
    }
}
