/*
 * Declares the biometric credential context, whose template content holds the array of capture
 * property sets, one per biometric technology to run.
 */
using Mitevan.CredentialProvisioning.Core.Contexts;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Biometric
{
    public class BiometricContext : CredentialContext<BiometricFragmentTemplateContent>
    {
    }

    public class BiometricFragmentTemplateContent
    {
        /// <summary>
        /// Captures to execute
        /// </summary>
        public BiometricTechnologyProperties[] Captures { get; set; } = default!;
    }     
}
