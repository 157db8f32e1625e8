namespace Mitevan.CredentialProvisioning.Biometric.Technology
{
    /// <summary>
    /// Properties of the Signotec Biometric Signature Pads
    /// </summary>
    public class Signotec : BiometricTechnologyProperties
    {
        /// <summary>
        /// Name of the module
        /// </summary>
        public override string Name => "Signotec";
    }
}
