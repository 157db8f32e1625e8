/*
 * Capture driver that hands photo and signature capture to the LCPClient singleton. For each kind
 * it logs and passes the data source string given at construction.
 */
using System.Reflection;
using log4net;
using Mitevan.CredentialProvisioning.JalmeMex;

namespace com.obrovan.aeos.capture
{
    /// <summary>
    /// Capture service that has the local provisioning client take photos and signatures with the
    /// configured technologies.
    /// </summary>
    public class LCPCaptureDriver : CaptureDriver
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public string PhotoDataSource { get; private set; }
        public string SignatureDataSource { get; private set; }

        public LCPCaptureDriver(string photoDataSource, string signatureDataSource)
        {
            PhotoDataSource = photoDataSource;
            SignatureDataSource = signatureDataSource;
        }

        public override byte[] capturePhoto()
        {
            log.Info(@"capturePhoto(): " + PhotoDataSource);
            // Returns whatever bytes the client's Capture call gives for the photo source; no
            // check or conversion happens here.
            return LCPClient.GetSingleton().Capture(PhotoDataSource);
        }

        public override byte[] captureSignature()
        {
            log.Info(@"captureSignature(): " + SignatureDataSource);
            return LCPClient.GetSingleton().Capture(SignatureDataSource);
        }
    }
}
