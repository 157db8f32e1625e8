/*
 * Hands out production hooks by resolving IProductionHook from the dependency injection container
 * each time CreateHook is called, so the registration's lifetime decides whether callers share one
 * instance.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    public class HookFactory
    {

        private readonly IServiceProvider _serviceProvider;

        public HookFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IProductionHook CreateHook()
        {

            // GetService returns null when no hook is registered.
            return _serviceProvider.GetService<IProductionHook>();
        }

    }
}
