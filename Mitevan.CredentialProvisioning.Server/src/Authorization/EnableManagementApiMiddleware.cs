/*
 * Runs per request after routing has chosen an endpoint, and turns every endpoint marked with
 * ManagementApiAttribute into a bare 403 response while EnableManagementApi is false. Before
 * routing, GetEndpoint returns null, so nothing is changed.
 */
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Http.Metadata;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Authorization;

public class EnableManagementApiMiddleware
{   
    private RequestDelegate _next;
    private readonly FeaturesSettings _featuresSettings;

    public EnableManagementApiMiddleware(RequestDelegate next, IOptions<FeaturesSettings> options)
    {
        _next = next;
        _featuresSettings = options.Value;
    }

    public Task Invoke(HttpContext httpContext)
    {
        var endpoint = httpContext.GetEndpoint();

        var managementApi = endpoint?.Metadata.GetMetadata<ManagementApiAttribute>();
        if (managementApi != null)
        {
            // The matched endpoint is swapped rather than short-circuited here, so later
            // middleware still runs but the endpoint that finally executes only sets the 403
            // status.
            if (!_featuresSettings.EnableManagementApi)
            {
                httpContext.SetEndpoint(
                    new Endpoint(context =>
                        {
                            context.Response.StatusCode = StatusCodes.Status403Forbidden;
                            return Task.CompletedTask;
                        },
                        EndpointMetadataCollection.Empty,
                        "Management API endpoints are disabled"));
            }
        }

        return _next.Invoke(httpContext);
    }
}
