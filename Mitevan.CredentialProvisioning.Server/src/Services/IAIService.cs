/*
 * Declares text generation for fragment templates, their descriptions and suggested prompts.
 * Implementers supply three methods, and the remaining members are defaults that funnel into
 * GenerateFragmentTemplateAsync with a fixed fragment type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    public interface IAIService
    {
        Task<string> GenerateFragmentTemplateAsync(string fragmentType, string prompt, CancellationToken cancellationToken = default);
        Task<IEnumerable<PromptSuggestion>> GetSuggestedPromptsAsync(string fragmentType, int prompts = 5, CancellationToken cancellationToken = default);

        Task<string> GenerateFragmentTemplateDescriptionAsync(string fragmentType, string content, CancellationToken cancellationToken = default);

        /// <summary>
        /// By default the upload context is dropped and the plain prompt overload is used, so an
        /// implementation must override this member to make use of uploaded material.
        /// </summary>
        Task<string> GenerateFragmentTemplateAsync(
            string fragmentType,
            string prompt,
            PromptUploadContext uploadContext,
            CancellationToken cancellationToken = default)
            => GenerateFragmentTemplateAsync(fragmentType, prompt, cancellationToken);

        /// <summary>
        /// Each of these shortcuts differs only in the fragment type string it passes.
        /// </summary>
        Task<string> GenerateRfidTemplateAsync(string prompt, CancellationToken cancellationToken = default)
            => GenerateFragmentTemplateAsync("RFID", prompt, cancellationToken);

        Task<string> GeneratePrintTemplateAsync(string prompt, CancellationToken cancellationToken = default)
            => GenerateFragmentTemplateAsync("Print", prompt, cancellationToken);

        Task<string> GenerateBiometricTemplateAsync(string prompt, CancellationToken cancellationToken = default)
            => GenerateFragmentTemplateAsync("Biometric", prompt, cancellationToken);
    }
}
