// Stand-in for the access-control vendor's capture servant base (com.obrovan.aeos.capture.CaptureDriver): only the
// requests the station's driver serves. A station publishes one, bound as capture_<name> in the server's
// naming service.
using System;

namespace com.obrovan.aeos.capture
{
    public abstract class CaptureDriver : MarshalByRefObject
    {
        /// <summary>
        /// Takes a photo of the card holder and returns the image, or null when there is none.
        /// </summary>
        public abstract byte[] capturePhoto();

        /// <summary>
        /// Takes the card holder's signature and returns the image, or null when there is none.
        /// </summary>
        public abstract byte[] captureSignature();

        /// <summary>
        /// A servant stays reachable for as long as it is published, however long no request comes.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
