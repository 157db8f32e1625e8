/*
 * Drives the server's REST API over HTTP and checks each rule by the status code or message it
 * returns. Tests prepare their data through the same API with an administrator token, plus the
 * fixture's helpers for users, teams and sign-in. Some change the database directly through a
 * scoped context to reach states such as a disabled user or a revoked token. Several tests reuse
 * one object across calls and change one property at a time, so the order of the asserts is part
 * of each case.
 */
using System.Net;
using System.Net.Http.Json;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.ServerHelper;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The rules the REST API rests on: who may sign in, which token opens what, team ownership and
/// permissions, locked sets, and the production token's validity and reach.
/// </summary>
public class ApiRuleTests : IClassFixture<ApiRuleTests.Fixture>
{
    /// <summary>
    /// An empty subclass gives this test class a server of its own, since xUnit shares a class
    /// fixture by its type.
    /// </summary>
    public class Fixture : ServerFactory { }

    private readonly Fixture _server;

    public ApiRuleTests(Fixture server)
    {
        _server = server;
    }

    /// <summary>
    /// The response body carries the refusal message, which the tests compare as text.
    /// </summary>
    private static Task<HttpResponseMessage> Authenticate(HttpClient client, string user, string password, string? twoFactor = null) =>
        client.PostAsJsonAsync("api/User/Authenticate", new AuthenticateWithUserPwdRequest { UserName = user, Password = password, TwoFactorToken = twoFactor });

    [Fact]
    public async Task SignInRefusesWrongPasswordsLockedAndDisabledUsersAndAsksForTheSecondFactor()
    {
        var client = _server.CreateClient();
        var locked = await _server.AddUser("locked@vendor.example", ["User"]);
        // Five wrong passwords in a row each answer "Bad credentials", and after the fifth even
        // the correct password gets the lockout message.
        for (var i = 0; i < 5; i++)
            Assert.Equal("Bad credentials", await (await Authenticate(client, "locked@vendor.example", "wrong")).Content.ReadAsStringAsync());
        Assert.Equal("User is locked out.", await (await Authenticate(client, "locked@vendor.example", ServerFactory.AdminPassword)).Content.ReadAsStringAsync());
        // An unknown user gets the same message as a wrong password.
        Assert.Equal("Bad credentials", await (await Authenticate(client, "nobody@vendor.example", ServerFactory.AdminPassword)).Content.ReadAsStringAsync());

        var disabled = await _server.AddUser("disabled@vendor.example", ["User"]);
        var twoFactor = await _server.AddUser("2fa@vendor.example", ["User"]);
        string code;
        // The disabled flag and the second factor are set through UserManager in a scope of their
        // own, disposed before the API calls. The code comes from the email token provider.
        using (var scope = _server.Services.CreateScope())
        {
            var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
            var user = await users.FindByIdAsync(disabled);
            user!.IsDisabled = true;
            await users.UpdateAsync(user);
            user = await users.FindByIdAsync(twoFactor);
            await users.SetTwoFactorEnabledAsync(user!, true);
            code = await users.GenerateTwoFactorTokenAsync(user!, TokenOptions.DefaultEmailProvider);
        }
        Assert.Equal("User is disabled.", await (await Authenticate(client, "disabled@vendor.example", ServerFactory.AdminPassword)).Content.ReadAsStringAsync());
        // The right password without the second-factor code is refused, while the same password
        // with the generated code succeeds.
        Assert.Equal("Invalid 2FA token.", await (await Authenticate(client, "2fa@vendor.example", ServerFactory.AdminPassword)).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await Authenticate(client, "2fa@vendor.example", ServerFactory.AdminPassword, code)).StatusCode);
    }

    [Fact]
    public async Task TokensOpenOnlyTheActionsOfTheirRolesUntilTheyExpire()
    {
        await _server.AddUser("user@vendor.example", ["User"]);
        var userToken = await _server.SignIn("user@vendor.example");
        // The User role reaches production sets but not team or user administration.
        Assert.Equal(HttpStatusCode.OK, (await _server.Client(userToken).GetAsync("api/ProductionSet/GetAll")).StatusCode);
        // Refused on both schemes: the bearer scheme answers 403, OpenIddict's (called last) 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Client(userToken).GetAsync("api/Team/GetAll")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Client(userToken).GetAsync("api/User/Get?userName=user@vendor.example")).StatusCode);

        // A request with no token and one with a malformed token both answer 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Client(null).GetAsync("api/ProductionSet/GetAll")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Client("not-a-token").GetAsync("api/ProductionSet/GetAll")).StatusCode);
        var settings = _server.Services.GetRequiredService<JwtSettings>();
        var adminId = (await _server.Client(await _server.SignIn()).GetFromJsonAsync<ApplicationUser>($"api/User/Get?userName={ServerFactory.AdminUser}"))!.Id;
        var claims = _server.Services.GetRequiredService<ITokenCreationService>().CreateClaims(adminId, ["Administrator"]);
        // The expired token is built by hand with the server's issuer, audience, claims and
        // signing key, valid from two hours ago until one hour ago, so only its expiry makes it
        // fail.
        var expired = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(settings.Issuer, settings.Audience, claims,
            DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(-1), new SigningCredentials(TokenCreationService.GetSigningKey(settings), SecurityAlgorithms.HmacSha256)));
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Client(expired).GetAsync("api/ProductionSet/GetAll")).StatusCode);
        // A token from a service with a different 48-character key fails its signature check.
        var otherKey = new TokenCreationService(new JwtSettings { Key = new string('k', 48) }).CreateToken(adminId, ["Administrator"]);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Client(otherKey).GetAsync("api/ProductionSet/GetAll")).StatusCode);
    }

    [Fact]
    public async Task TeamPermissionsDecideWhoReadsChangesMovesAndDeletes()
    {
        var admin = _server.Client(await _server.SignIn());
        // The set and key belong to the seeded team. Member is added to that team, while other
        // belongs only to the team it creates itself.
        var team = await _server.SeedTeam(await _server.SignIn());
        var set = await admin.PostAsJsonAsync("api/ProductionSet/Create", new ProductionSet { Name = "Owned", OwnerId = team }).Read<Guid>();
        var key = await admin.PostAsJsonAsync("api/CredentialKey/Create", new CredentialKey { Name = "Owned key", OwnerId = team, KeyType = "aes128" }).Read<Guid>();
        await _server.AddUser("member@vendor.example", ["CredentialManager"], team);
        var member = _server.Client(await _server.SignIn("member@vendor.example"));
        await _server.AddUser("other@vendor.example", ["CredentialManager", "TemplateManager"]);
        var other = _server.Client(await _server.SignIn("other@vendor.example"));
        var otherTeam = await other.PostAsJsonAsync("api/Team/Create", new Team { Name = "Other company" }).Read<Guid>();

        // A member with Read permission reads, and changes nothing.
        var stored = await member.GetFromJsonAsync<ProductionSet>($"api/ProductionSet/Get?objId={set}");
        stored!.Name = "Renamed";
        Assert.Equal(HttpStatusCode.Forbidden, (await member.PostAsJsonAsync("api/ProductionSet/Update", stored)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await member.PostAsync($"api/ProductionSet/SetLocked?prodsetId={set}&locked=true", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await member.DeleteAsync($"api/ProductionSet/Delete?objId={set}")).StatusCode);

        // Another team sees nothing, and cannot take the set by naming its own team as owner.
        Assert.Equal(HttpStatusCode.Forbidden, (await other.GetAsync($"api/ProductionSet/Get?objId={set}")).StatusCode);
        // GetExtended answers 204 with no body for a set outside the caller's teams, rather than
        // 403.
        Assert.Equal(HttpStatusCode.NoContent, (await other.GetAsync($"api/ProductionSet/GetExtended?prodsetId={set}&includeCredentials=false")).StatusCode);
        Assert.DoesNotContain(await other.GetFromJsonAsync<Guid[]>("api/ProductionSet/GetAllIds"), id => id == set);
        // stored now names the other team as owner, and the administrator sends this same object
        // again below.
        stored.OwnerId = otherTeam;
        Assert.Equal(HttpStatusCode.Forbidden, (await other.PostAsJsonAsync("api/ProductionSet/Update", stored)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await other.GetAsync($"api/CredentialKey/Get?objId={key}")).StatusCode);
        var company = await admin.GetFromJsonAsync<Team>($"api/Team/Get?objId={team}");
        company!.Name = "Taken";
        // Adding oneself as Owner of a team one does not own is refused like any other change to
        // that team.
        company.TeamMembers = [new TeamMember { UserId = (await admin.GetFromJsonAsync<ApplicationUser>("api/User/Get?userName=other@vendor.example"))!.Id, Permission = "Owner", TeamId = team }];
        Assert.Equal(HttpStatusCode.Forbidden, (await other.PostAsJsonAsync("api/Team/Update", company)).StatusCode);

        // Nor can the owner move the set to a team it does not belong to.
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.PostAsJsonAsync("api/ProductionSet/Update", stored)).StatusCode);
        // Name is still "Owned", so none of the refused updates saved anything, the earlier rename
        // included.
        Assert.Equal("Owned", (await admin.GetFromJsonAsync<ProductionSet>($"api/ProductionSet/Get?objId={set}"))!.Name);

        var unknown = Guid.NewGuid();
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/CredentialKey/Get?objId={unknown}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/ProductionSet/Delete?objId={unknown}")).StatusCode);
        // With an unknown id the update answers 404 even though the body also names a foreign
        // team, so the missing object is reported first.
        stored.Id = unknown;
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsJsonAsync("api/ProductionSet/Update", stored)).StatusCode);
    }

    [Fact]
    public async Task LockedSetRefusesChangesAndNewCredentialsUntilUnlocked()
    {
        var token = await _server.SignIn();
        var api = _server.Client(token);
        var set = await api.PostAsJsonAsync("api/ProductionSet/Create", new ProductionSet { Name = "Frozen", OwnerId = await _server.SeedTeam(token) }).Read<Guid>();
        (await api.PostAsync($"api/ProductionSet/SetLocked?prodsetId={set}&locked=true", null)).EnsureSuccessStatusCode();

        // The body asks to unlock, but Update refuses any change to a locked set with 409; only
        // SetLocked unlocks it.
        var stored = await api.GetFromJsonAsync<ProductionSet>($"api/ProductionSet/Get?objId={set}");
        stored!.Locked = false;
        Assert.Equal(HttpStatusCode.Conflict, (await api.PostAsJsonAsync("api/ProductionSet/Update", stored)).StatusCode);
        // The same anonymous request is posted before and after unlocking, so only the lock
        // decides the outcome.
        var request = new { productionSetId = set, credential = new { label = "Late" } };
        Assert.Equal(HttpStatusCode.Conflict, (await api.PostAsJsonAsync("api/Credential/CreateExtended", request)).StatusCode);

        (await api.PostAsync($"api/ProductionSet/SetLocked?prodsetId={set}&locked=false", null)).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.OK, (await api.PostAsJsonAsync("api/Credential/CreateExtended", request)).StatusCode);
    }

    [Fact]
    public async Task ProductionTokenMustBeValidUnexpiredAndReachOnlyItsSetsOpenCredentials()
    {
        var admin = await _server.SignIn();
        var api = _server.Client(admin);
        var team = await _server.SeedTeam(admin);
        var template = new CredentialTemplate { Name = "Guest", OwnerId = team };
        template.DataFields.Add(new CredentialDataField { Name = "Badge" });
        // The template's single data field, Badge, is used further down to test writing through a
        // token.
        var templateId = await api.PostAsJsonAsync("api/CredentialTemplate/Create", template).Read<Guid>();
        // Creates a set with the given allocation and one credential in it, and returns both ids.
        async Task<(Guid Set, Guid Credential)> NewSet(CredentialAllocationStrategy allocation)
        {
            var set = await api.PostAsJsonAsync("api/ProductionSet/Create", new ProductionSet
            {
                Name = "Guests", OwnerId = team, DefaultCredentialTemplateId = templateId, CredentialAllocation = allocation,
            }).Read<Guid>();
            var credential = await api.PostAsJsonAsync("api/Credential/CreateExtended", new { productionSetId = set, credential = new { label = "Guest" } }).Read<ObjectIdResponse<Guid?>>();
            return (set, credential.Id!.Value);
        }
        // The response body is the token string itself.
        async Task<string> NewToken(Guid set, DateTime? expiration = null) =>
            await (await api.PostAsJsonAsync("api/ProductionToken/CreateToken", new ProductionTokenRequest { Name = "t", ProductionSetId = set, ExpirationDate = expiration })).Content.ReadAsStringAsync();
        var (set, credential) = await NewSet(CredentialAllocationStrategy.FromClient);
        // elsewhere lies in a second set, to check that the token does not reach credentials
        // outside its own set.
        var (_, elsewhere) = await NewSet(CredentialAllocationStrategy.Infinite);
        var token = await NewToken(set);
        HttpStatusCode Status(HttpResponseMessage response) => response.StatusCode;

        // A token request that names no set answers 400, and a user outside the set's team gets
        // 401.
        Assert.Equal(HttpStatusCode.BadRequest, Status(await api.PostAsJsonAsync("api/ProductionToken/CreateToken", new ProductionTokenRequest { Name = "t" })));
        await _server.AddUser("stranger@vendor.example", ["User"]);
        var stranger = _server.Client(await _server.SignIn("stranger@vendor.example"));
        Assert.Equal(HttpStatusCode.Unauthorized, Status(await stranger.PostAsJsonAsync("api/ProductionToken/CreateToken", new ProductionTokenRequest { Name = "t", ProductionSetId = set })));

        // Unknown, expired and revoked tokens open nothing; the token's own state stays readable.
        Assert.Equal(HttpStatusCode.Unauthorized, Status(await api.GetAsync($"api/ProductionToken/GetCredential?token=unknown&credId={credential}")));
        Assert.Equal(HttpStatusCode.Unauthorized, Status(await api.GetAsync("api/ProductionToken/GetProductionToken?token=unknown&waitForProductionCompletion=true")));
        // An expiration already in the past is accepted when the token is created, and the token
        // is refused with its own message when used.
        var expired = await NewToken(set, DateTime.UtcNow.AddMinutes(-1));
        var refused = await api.GetAsync($"api/ProductionToken/GetCredential?token={expired}&credId={credential}");
        Assert.Equal((HttpStatusCode.Unauthorized, "The production token has expired."), (refused.StatusCode, await refused.Content.ReadAsStringAsync()));
        var revoked = await NewToken(set);
        using (var scope = _server.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<CredentialProvisioningContext>();
            // Revocation is written straight to the database, with the token string as the key for
            // Find.
            context.AuthTokens.Find(revoked)!.State = ProductionTokenState.Revoked;
            await context.SaveChangesAsync();
        }
        Assert.Equal(HttpStatusCode.Unauthorized, Status(await api.PutAsync($"api/ProductionToken/ChangeProductionSetState?token={revoked}&state=Completed", null)));
        // The revoked token can still read its own state when the call does not wait for
        // production completion.
        Assert.Equal(ProductionTokenState.Revoked, (await api.GetFromJsonAsync<ProductionToken>($"api/ProductionToken/GetProductionToken?token={revoked}&waitForProductionCompletion=false"))!.State);

        // A valid token reaches only its set's credentials still in production, and only the fields
        // open to clients.
        Assert.Equal(HttpStatusCode.Unauthorized, Status(await api.GetAsync($"api/ProductionToken/GetCredential?token={token}&credId={elsewhere}")));
        // Writing the Badge value through the token is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, Status(await api.PutAsync($"api/ProductionToken/UpdateCredentialDataValueByName?token={token}&credId={credential}&name=Badge&value=1", null)));
        // Marking the credential Failed is allowed. Afterwards it is out of production, so moving
        // it to Completed and reading it both answer 401, which means these calls must stay in
        // this order.
        Assert.Equal(HttpStatusCode.OK, Status(await api.PutAsync($"api/ProductionToken/ChangeCredentialState?token={token}&credId={credential}&state=Failed&stateReason=jam", null)));
        Assert.Equal(HttpStatusCode.Unauthorized, Status(await api.PutAsync($"api/ProductionToken/ChangeCredentialState?token={token}&credId={credential}&state=Completed", null)));
        Assert.Equal(HttpStatusCode.Unauthorized, Status(await api.GetAsync($"api/ProductionToken/GetCredential?token={token}&credId={credential}")));

        // Creating and claiming credentials needs a registered installation: unregistered, both
        // answer 401.
        foreach (var call in new[] { api.PostAsync($"api/ProductionToken/CreateCredential?token={token}", null), api.GetAsync($"api/ProductionToken/GetNextCredentialId?token={token}") })
        {
            var response = await call;
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.StartsWith("Please register", await response.Content.ReadAsStringAsync());
        }
    }
}
