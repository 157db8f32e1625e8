/*
 * Adapts the generic worker to biometric templates: it builds a BiometricContext from the template
 * id, content and credentials, and hands its own logger to each new BiometricProcess.
 */
using Mitevan.CredentialProvisioning.Core.Contexts;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Worker;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server
{
    public class BiometricWorker : WorkerBase<BiometricFragmentTemplateContent>
    {
      private ILogger<BiometricWorker>? _logger;

      public BiometricWorker(ILogger<BiometricWorker>? logger)
      {
        _logger = logger;
      }

      protected override CredentialContext<BiometricFragmentTemplateContent> CreateCredentialContext(string templateId, BiometricFragmentTemplateContent template, IList<WorkerCredentialBase> credentials)
      {
        var result = new BiometricContext();
        result.TemplateId = templateId;
        result.TemplateContent = template;
        // The credential list is copied into an array, so later changes to the list don't reach
        // the context.
        result.Credentials = credentials.ToArray();
        return result;
      }

      protected override CredentialProcess<BiometricFragmentTemplateContent> CreateProcess()
      {
        return new BiometricProcess(_logger);
      }
    }
}
