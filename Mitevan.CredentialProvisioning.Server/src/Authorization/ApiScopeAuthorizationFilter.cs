/*
 * Enforces per-action OAuth2 scopes on API controller actions, and authenticates those requests
 * itself against whichever schemes FeaturesSettings enables. Anonymous actions and non-API
 * controllers are skipped. The filter tries OpenIddict validation and then JWT bearer. If neither
 * yields a principal, it issues a challenge. Otherwise the winning principal becomes
 * HttpContext.User, and an OpenIddict principal must also carry the scope built from the
 * controller and action names.
 */
using System.Net;
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Metadata;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Authorization;

public class ApiScopeAuthorizationFilter : IAsyncAuthorizationFilter, IOrderedFilter
{
    private readonly FeaturesSettings _features;

    public ApiScopeAuthorizationFilter(IOptions<FeaturesSettings> features)
    {
        _features = features.Value;
    }

    /// <summary>
    /// MVC runs lower Order values first, so -1000 puts this filter ahead of filters at the default
    /// order of 0.
    /// </summary>
    public int Order => -1000;

    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var endpoint = context.HttpContext.GetEndpoint();
        if (endpoint != null)
        {
            // With endpoint routing, anonymous markers and the API-controller marker are read from
            // endpoint metadata; a null endpoint falls through to the reflection checks below.
            if (endpoint.Metadata.GetMetadata<AllowAnonymousAttribute>() != null) return;
            if (endpoint.Metadata.GetMetadata<AllowAnonymousFilter>() != null) return;
            if (endpoint.Metadata.GetMetadata<ApiControllerAttribute>() == null) return;
        }

        // Only controller actions carry the controller and action names needed to build the scope,
        // so Razor pages and other handlers are skipped.
        if (context.ActionDescriptor is not ControllerActionDescriptor actionDescriptor) return;

        if (actionDescriptor.MethodInfo.GetCustomAttributes(true).Any(a => a is AllowAnonymousAttribute)) return;
        if (actionDescriptor.ControllerTypeInfo.GetCustomAttributes(true).Any(a => a is AllowAnonymousAttribute)) return;

        var controllerType = actionDescriptor.ControllerTypeInfo;
        var isApiController = controllerType.GetCustomAttributes(true)
            .Any(a => a.GetType().FullName == "Microsoft.AspNetCore.Mvc.ApiControllerAttribute");

        if (!isApiController) return;


        var httpContext = context.HttpContext;

        AuthenticateResult? oidResult = null;
        AuthenticateResult? jwtResult = null;

        // A scheme is authenticated only when its feature flag is on; a disabled scheme leaves its
        // result null, which counts as failure below.
        if (_features.EnableOAuth2)
            oidResult = await httpContext.AuthenticateAsync("OpenIddict.Validation.AspNetCore");
        if (_features.EnableJWT)
            jwtResult = await httpContext.AuthenticateAsync("Bearer");

        var oidSuccess = _features.EnableOAuth2 && oidResult != null && oidResult.Succeeded && oidResult.Principal != null;
        var jwtSuccess = _features.EnableJWT && jwtResult != null && jwtResult.Succeeded && jwtResult.Principal != null;

        // If both flags are off, the scheme list is empty and ChallengeResult challenges the
        // default scheme.
        if (!oidSuccess && !jwtSuccess)
        {
            var schemes = new List<string>();
            if (_features.EnableOAuth2) schemes.Add("OpenIddict.Validation.AspNetCore");
            if (_features.EnableJWT) schemes.Add("Bearer");

            context.Result = new ChallengeResult(schemes.ToArray());
            return;
        }

        var controllerName = actionDescriptor.ControllerName;
        var actionName = actionDescriptor.ActionName;
        // For example, controller "Team" and action "GetAll" require "api_team_getall".
        var requiredScope = $"api_{controllerName}_{actionName}".ToLowerInvariant();

        if (oidSuccess)
        {
            var principal = oidResult!.Principal;
            httpContext.User = principal;

            // Both "scope" and "scp" claims are read, and each value is split on spaces, so
            // "api_team_create api_team_getall" yields two scopes.
            var scopes = principal.Claims
                .Where(c => c.Type == "scope" || c.Type == "scp")
                .SelectMany(c => c.Value.Split(' '))
                .ToList();

            if (!scopes.Contains(requiredScope))
            {
                context.Result = new ForbidResult("OpenIddict.Validation.AspNetCore");
            }
        }
        else if (jwtSuccess)
        {
            httpContext.User = jwtResult!.Principal;
        }
    }
}
