/*
 * Runs a biometric credential process: for each credential in the credential context, every
 * capture listed in the template is turned into a technology object and run in order, then the
 * collected field changes are reported. Technologies are found by reflection. A property object
 * selects the implementation in _assembly that derives from BiometricTechnology<> closed over its
 * runtime type. A technology name can first be turned into such a property object.
 */
using System.Reflection;
using System.Diagnostics;
using Mitevan.CredentialProvisioning.Core.Contexts;
using Mitevan.CredentialProvisioning.Worker;
using Mitevan.CredentialProvisioning.Biometric.Technology;
using Mitevan.CredentialProvisioning.Core.Models;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server
{
    public class BiometricProcess : CredentialProcess<BiometricFragmentTemplateContent>
    {
        protected readonly ILogger? _logger;
        protected readonly Assembly _assembly;

        public BiometricProcess()
        {
            // Technology implementations are searched in the assembly of the process class, which
            // holds them.
            _assembly = GetType().Assembly;
        }

        public BiometricProcess(ILogger? logger)
        {
            _logger = logger;
            _assembly = GetType().Assembly;
        }

        /// <summary>
        /// Requires CredentialContext to hold both credentials and template content; a null
        /// template content throws before any credential is handled.
        /// </summary>
        public override async Task Run(DeviceContext context) 
        {
            try
            {
                Trace.Assert(CredentialContext?.Credentials != null, "Credentials cannot be null");
                if (CredentialContext?.TemplateContent != null)
                {
                    foreach (var credential in CredentialContext.Credentials)
                    {
                        _logger?.LogInformation("Starting new biometric process for credential `{Label}` with template `{TemplateId}`", credential.Label, CredentialContext.TemplateId);
                        // Create a new credential context per credential with all infos necessary
                        var credCtx = new WorkerCredentialContext(context, credential);
                        // With no captures the credential still completes, reporting the changes
                        // of its untouched context.
                        if (CredentialContext.TemplateContent.Captures != null)
                        {
                            for (int i = 0; i < CredentialContext.TemplateContent.Captures.Length; i++)
                            {
                                var techno = CredentialContext.TemplateContent.Captures[i];
                                // Awaited one at a time, so a credential's captures run in
                                // template order, all sharing credCtx and each receiving its index
                                // in the Captures array.
                                await HandleCapture(i, techno, CredentialContext, credCtx);
                            }
                        }
                        // Push the incoming informations to the rest of the stack
                        await OnCredentialCompleted(GetFieldChanges(credCtx));
                    }
                }
                else
                    throw new Exception("Template cannot be null");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A property object with no matching implementation yields null, and the capture is
        /// skipped as a completed task, leaving only the error logged by CreateMiddlewareImpl.
        /// </summary>
        private Task HandleCapture(int index, BiometricTechnologyProperties technoProperties, CredentialContext<BiometricFragmentTemplateContent> credentialContext, WorkerCredentialContext bioCtx)
        {
            var tech = CreateTechnology(technoProperties);
            return tech?.Run(index, credentialContext, bioCtx) ?? Task.CompletedTask;
        }

        /// <summary>
        /// The name is resolved relative to the Technology namespace, so "Foo" looks up
        /// Mitevan.CredentialProvisioning.Biometric.Technology.Foo; unknown or non-property types
        /// give null.
        /// </summary>
        public BiometricTechnology? CreateTechnology(string technology)
        {
            var objBaseType = typeof(BiometricTechnologyProperties).Assembly.GetType(string.Format("Mitevan.CredentialProvisioning.Biometric.Technology.{0}", technology));
            if (objBaseType != null && objBaseType.IsAssignableTo(typeof(BiometricTechnologyProperties)))
            {
                // Activator.CreateInstance(Type) uses the parameterless constructor, so the
                // property type needs one.
                var techno = Activator.CreateInstance(objBaseType) as BiometricTechnologyProperties;
                if (techno != null)
                {
                    return CreateTechnology(techno);
                }
            }
            return null;
        }

        public BiometricTechnology? CreateTechnology(BiometricTechnologyProperties technoProp)
        {
            // The open generic lets the closed base type follow the runtime property type rather
            // than the declared one.
            return CreateMiddlewareImpl<BiometricTechnology, BiometricTechnologyProperties>(typeof(BiometricTechnology<>), technoProp);
        }
        
        /// <summary>
        /// Returns an instance of the first type in _assembly assignable to baseGeneric closed over
        /// the clone's type, built with the clone as its constructor argument, or null after
        /// logging an error.
        /// </summary>
        private T1? CreateMiddlewareImpl<T1, T2>(Type baseGeneric, T2 properties) 
            where T1 : class
            where T2 : class, ICloneable
        {
            // The technology is built around the Clone result; a Clone that is not a T2 leaves no
            // implementation and ends in the logged null.
            var propClone = properties.Clone() as T2;
            Type? represImpl = null;
            if (propClone != null)
            {
                // For properties of type Technology.Foo this builds BiometricTechnology<Foo>; only
                // types deriving from that closed type match, so implementations for other
                // property types are ignored.
                var baseType = baseGeneric.MakeGenericType(propClone.GetType());
                if (baseType != null)
                {
                    represImpl = _assembly.GetTypes()
                        .Where(t => baseType.IsAssignableFrom(t))
                        .FirstOrDefault();
                }
            }
            if (represImpl != null)
                return Activator.CreateInstance(represImpl, propClone) as T1;
            _logger?.LogError("Cannot found dedicated {Type} with properties type `{Property}` on assembly `{Assembly}`.",
              typeof(T1).Name,
              properties.GetType().FullName,
              _assembly.FullName
            );
            return null;
        }

    }
}
