using System.Net.Http.Headers;

namespace Mitevan.CredentialProvisioning.API;

/// <summary>Adds "Authorization: Bearer {token}" from the token store to each request, when a token is stored.</summary>
public class JWTAuthHeaderHandler : DelegatingHandler
{
    private readonly IAuthTokenStore _tokenStore;

    public JWTAuthHeaderHandler(IAuthTokenStore tokenStore)
    {
        _tokenStore = tokenStore;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var token = await _tokenStore.GetToken();
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        return await base.SendAsync(request, cancellationToken);
    }
}
