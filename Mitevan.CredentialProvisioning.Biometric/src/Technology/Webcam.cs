namespace Mitevan.CredentialProvisioning.Biometric.Technology
{
    /// <summary>
    /// Webcams possibly with LED, IRED to display faces.
    /// </summary>
    public class Webcam : BiometricTechnologyProperties
    {
        /// <summary>
        /// Name of the module
        /// </summary>
        public override string Name => "Webcam";

    }
}
