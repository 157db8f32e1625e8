namespace Mitevan.CredentialProvisioning.Biometric.Technology
{
    /// <summary>
    /// Capture format for Morpho
    /// </summary>
    public enum MorphoCaptureFormat
    {
        /// <summary>
        /// Member order sets the numeric values, so reordering changes stored numeric formats.
        /// </summary>
        Data,
        ANSI378,
        ISO19794_2,
        PkCompV2,
        PkLite
    }

    /// <summary>
    /// Name is JsonIgnore, so type identity in JSON relies on the "$type" discriminator.
    /// </summary>
    public class Morpho : BiometricTechnologyProperties
    {
        /// <summary>
        /// Name of the module
        /// </summary>
        public override string Name => "Morpho";

        /// <summary>
        /// Size and format of the captured data
        /// </summary>
        public MorphoCaptureFormat Format { get; set; }

        /// <summary>
        /// Show confirmation message
        /// </summary>
        public bool ConfirmationMessage { get; set; } = true;
    }
}
