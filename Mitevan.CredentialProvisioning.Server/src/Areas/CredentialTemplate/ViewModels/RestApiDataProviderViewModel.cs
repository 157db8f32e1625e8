/*
 * Form model for a REST API data provider. The constructor fills the form with defaults and with
 * the select lists for method, authentication type and API key location. Check copies the form
 * into a RestApiDataProvider and parses the response field text into an array. Load does the
 * reverse and joins that array back into lines.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class RestApiDataProviderViewModel : CredentialDataProviderViewModel
{
    public RestApiDataProviderViewModel()
    {
        // These writes work because the Request property initializer has already run before the
        // constructor body starts.
        Request.HttpMethod = "GET";
        Request.Uri = "http://localhost:1234/api/GetSomething/%{PARAM0}";
        // The default Uri holds a single placeholder, PARAM0, and Parameters starts at 1.
        Parameters = 1;
        Request.TimeoutSeconds = 30;
        Request.RetryDelaySeconds = 1;
        Request.AuthenticationType = RestApiAuthenticationType.None;
        Request.ApiKeyLocation = RestApiApiKeyLocation.None;
        ResponseFieldsRaw = string.Empty;
        Request.HttpHeaders = string.Empty;

        // The HTTP method list is fixed at these four verbs, while the two enum lists hold every
        // value of their enum.
        HttpMethods = new SelectList(new[] { "GET", "POST", "PUT", "DELETE" });
        AuthenticationTypes = new SelectList(Enum.GetValues<RestApiAuthenticationType>());
        ApiKeyLocations = new SelectList(Enum.GetValues<RestApiApiKeyLocation>());
    }

    public override string Type => "REST API";

    public RestApiRequestConfiguration Request { get; set; } = new();

    [Display(Name = nameof(Resources.Parameters), ResourceType = typeof(Resources))]
    public uint Parameters { get; set; }

    [Display(Name = "Response fields (field=path, one per line)")]
    public string ResponseFieldsRaw { get; set; }

    public SelectList HttpMethods { get; set; }
    public SelectList AuthenticationTypes { get; set; }
    public SelectList ApiKeyLocations { get; set; }

    public override CredentialDataProvider Check(CredentialDataProvider provider = null)
    {
        // Without an argument, a new RestApiDataProvider is created to receive the form values.
        provider ??= new RestApiDataProvider();

        if (provider is RestApiDataProvider rest)
        {
            rest.Request = Request;
            rest.Parameters = Parameters;
            // Splits on CR or LF, trims each line and drops blank ones. For example, "id=$.id\r\n
            // name=$.n \n\n" becomes ["id=$.id", "name=$.n"]. A null text gives an empty array.
            rest.ResponseFields = (ResponseFieldsRaw ?? string.Empty)
                .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToArray();
        }

        return base.Check(provider);
    }

    public override void Load(CredentialDataProvider provider)
    {
        base.Load(provider);

        if (provider is RestApiDataProvider rest)
        {
            Request = rest.Request;
            Parameters = rest.Parameters;
            // The fields are joined with LF only, so after a save and reload, CRLF lines come back
            // as LF. A null array shows as an empty box.
            ResponseFieldsRaw = rest.ResponseFields != null ? string.Join("\n", rest.ResponseFields) : string.Empty;
        }
    }
}
