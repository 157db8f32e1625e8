/*
 * Holds the TLS options that WorkerFactory.CreateHttpMessageHandler applies to a worker's HTTP
 * handler, including where a client certificate comes from, with every setter going through the
 * inherited SetProperty.
 */
using SharedServices.Services;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Mitevan.CredentialProvisioning.Client.Data
{
    public class SslConnectionConfig : NotifyPropertyBase
    {
        private bool _ignoreInvalid;
        public bool IgnoreInvalid
        {
            get => _ignoreInvalid;
            set => SetProperty(ref _ignoreInvalid, value);
        }

        /// <summary>
        /// The client certificate settings below take effect only when this is true.
        /// </summary>
        private bool _useSslClient;
        public bool UseSslClient
        {
            get => _useSslClient;
            set => SetProperty(ref _useSslClient, value);
        }

        /// <summary>
        /// A non-empty path takes priority over CertificateFilter, and the file is loaded with
        /// CertificatePassword only if it exists.
        /// </summary>
        private string _certificateFile = string.Empty;
        public string CertificateFile
        {
            get => _certificateFile;
            set => SetProperty(ref _certificateFile, value);
        }

        private string _certificatePassword = string.Empty;
        public string CertificatePassword
        {
            get => _certificatePassword;
            set => SetProperty(ref _certificatePassword, value);
        }

        /// <summary>
        /// Used only when CertificateFile is empty. It is matched against the current user's
        /// personal store by CertificateFilterBy, without requiring the certificates to be valid.
        /// </summary>
        private string _certificateFilter = string.Empty;
        public string CertificateFilter
        {
            get => _certificateFilter;
            set => SetProperty(ref _certificateFilter, value);
        }

        private bool _promptCertificateFilter;
        public bool PromptCertificateFilter
        {
            get => _promptCertificateFilter;
            set => SetProperty(ref _promptCertificateFilter, value);
        }

        private X509FindType _certificateFilterBy = X509FindType.FindBySubjectName;
        public X509FindType CertificateFilterBy
        {
            get => _certificateFilterBy;
            set => SetProperty(ref _certificateFilterBy, value);
        }

        /// <summary>
        /// Left at zero, SslProtocols.None, unless set, which lets the system choose the protocol
        /// versions.
        /// </summary>
        private SslProtocols _protocols;
        public SslProtocols Protocols
        {
            get => _protocols;
            set => SetProperty(ref _protocols, value);
        }
    }

}
