/*
 * Serves two small read endpoints: one lists extra attribute names supplied by an optional hook,
 * and the other reports the API version string. The version endpoint is open to anonymous callers.
 * The attributes endpoint needs one of the listed roles, carried by a bearer or
 * OpenIddict-validated token.
 */
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;


namespace Mitevan.CredentialProvisioning.Server.Controllers
{
  [ApiController]
  [Route("api/[controller]/[action]")]
  [Authorize(Roles = "Administrator,SystemUser,TemplateManager,CredentialManager,User"
       , AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore")]
    public class ServerInfoController : ApiController
    {
        private readonly ILogger<ServerInfoController> _logger;
        private readonly HookFactory _hookFactory;

        /// <summary>
        /// GetAPIVersion returns this value as it stands, so changing it changes what every client
        /// sees.
        /// </summary>
        public static string API_VERSION => "1.10.0";

        public ServerInfoController(ILogger<ServerInfoController> logger,
            HookFactory hookFactory)
        {
            _logger = logger;
            _hookFactory = hookFactory;
        }


        [HttpGet(Name = "GetAttributes")]
        public Task<string[]> GetAttributes()
        {
            var result = new List<string>();
            // When CreateHook returns null the endpoint returns an empty array; otherwise the hook
            // adds names to the list in place.
            var hook = _hookFactory.CreateHook();
            if (hook != null)
            {
                hook.GetAdditionalAttributes(result);
            }
            return Task.FromResult(result.ToArray());
        }

        [AllowAnonymous]
        [HttpGet(Name = "GetAPIVersion")]
        public Task<string> GetAPIVersion()
        {
            return Task.FromResult(API_VERSION);
        }
    }
}
