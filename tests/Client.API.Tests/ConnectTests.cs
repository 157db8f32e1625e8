/*
 * Runs the fixture's API clients against the test server shared through ClientServer. The steps
 * covered are reading the version, signing in, reading attributes, being refused, and a password
 * change. The password change is reverted in a finally block, so other tests on the same fixture
 * can still sign in with the admin password.
 */
using System.Net;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Refit;
using Server.Tests;
using Xunit;

namespace Client.API.Tests;

/// <summary>
/// C3 connect: what the client's Connect and its settings page ask the server (version, sign-in,
/// attributes, password change).
/// </summary>
public class ConnectTests : IClassFixture<ClientServer>
{
    private readonly ClientServer _server;

    public ConnectTests(ClientServer server)
    {
        _server = server;
    }

    [Fact]
    public async Task ConnectReadsTheVersionSignsInAndReadsTheServerAttributes()
    {
        // The fixture is shared, so the token left by an earlier test is cleared; the version and
        // sign-in calls go out without one.
        _server.Tokens.ClearToken();
        Assert.Equal("1.10.0", await _server.ServerInfo.GetAPIVersion());

        var token = await _server.Auth.Authenticate(new AuthenticateWithUserPwdRequest { UserName = ServerFactory.AdminUser, Password = ServerFactory.AdminPassword });
        Assert.False(string.IsNullOrEmpty(token.TokenValue));
        Assert.True(token.Expiration > DateTime.UtcNow);
        // Later calls of the fixture's clients carry this token.
        _server.Tokens.SetToken(token.TokenValue);

        // No CLIENT_MAINT_OPTIONAL here: with no licence key the client refuses to produce.
        Assert.Empty(await _server.ServerInfo.GetAttributes());
    }

    [Fact]
    public async Task AWrongPasswordAndAMissingTokenAreRefused()
    {
        _server.Tokens.ClearToken();
        var signIn = await Assert.ThrowsAnyAsync<ApiException>(() => _server.Auth.Authenticate(
            new AuthenticateWithUserPwdRequest { UserName = ServerFactory.AdminUser, Password = "wrong" }));
        // A wrong password gives BadRequest, whereas a call that needs a token and has none gives
        // Unauthorized.
        Assert.Equal(HttpStatusCode.BadRequest, signIn.StatusCode);

        var attributes = await Assert.ThrowsAnyAsync<ApiException>(() => _server.ServerInfo.GetAttributes());
        Assert.Equal(HttpStatusCode.Unauthorized, attributes.StatusCode);
    }

    [Fact]
    public async Task APasswordChangeNeedsTheOldPasswordAndTakesEffect()
    {
        await _server.SignIn();
        var wrongOld = await Assert.ThrowsAnyAsync<ApiException>(() => _server.Auth.ChangePassword("wrong", "N3w-P@ssword"));
        Assert.Equal(HttpStatusCode.BadRequest, wrongOld.StatusCode);

        await _server.Auth.ChangePassword(ServerFactory.AdminPassword, "N3w-P@ssword");
        // The finally restores the admin password even when an assertion fails, since other tests
        // sign in with it.
        try
        {
            await Assert.ThrowsAnyAsync<ApiException>(() => _server.Auth.Authenticate(
                new AuthenticateWithUserPwdRequest { UserName = ServerFactory.AdminUser, Password = ServerFactory.AdminPassword }));
            var token = await _server.Auth.Authenticate(new AuthenticateWithUserPwdRequest { UserName = ServerFactory.AdminUser, Password = "N3w-P@ssword" });
            Assert.False(string.IsNullOrEmpty(token.TokenValue));
        }
        finally
        {
            await _server.Auth.ChangePassword("N3w-P@ssword", ServerFactory.AdminPassword);
        }
    }
}
