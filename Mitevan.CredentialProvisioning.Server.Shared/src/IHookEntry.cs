/*
 * Lets a hook register its services in DI, with optional dynamic configuration.
 */
using System.Dynamic;
using Microsoft.Extensions.DependencyInjection;

namespace Mitevan.CredentialProvisioning.Server.Shared;


public interface IHookEntry
{
    void Init(IServiceCollection services, ExpandoObject? config = null);
}
