using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Refit;
using Xunit;

namespace Server.Tests;

/// <summary>
/// Calls the server's REST API as its clients do: a bearer token from api/User/Authenticate, JSON
/// bodies, and the operator client's own Refit interfaces.
/// </summary>
public static class Api
{
    public static async Task<string> SignIn(this ServerFactory server, string user = ServerFactory.AdminUser, string password = ServerFactory.AdminPassword)
    {
        var response = await server.CreateClient().PostAsJsonAsync("api/User/Authenticate",
            new AuthenticateWithUserPwdRequest { UserName = user, Password = password });
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<AuthenticationToken>())!.TokenValue!;
    }

    public static HttpClient Client(this ServerFactory server, string? token)
    {
        var client = server.CreateClient();
        if (token != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// One of the client's interfaces (Mitevan.CredentialProvisioning.API), made as the client's
    /// ApiFactory makes them, on "{server}/api/{path}".
    /// </summary>
    public static T Refit<T>(this ServerFactory server, string path, string? token) =>
        RestService.For<T>("http://localhost/api" + (path.Length > 0 ? "/" + path : ""), new RefitSettings
        {
            ContentSerializer = new SystemTextJsonContentSerializer(LCPSerializationHelper.CreateSerializerOptions()),
            HttpMessageHandlerFactory = () => server.Server.CreateHandler(),
            AuthorizationHeaderValueGetter = (_, _) => ValueTask.FromResult(token ?? string.Empty),
        });

    public static async Task<T> Read<T>(this Task<HttpResponseMessage> request)
    {
        var response = await request;
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    /// <summary>
    /// The team the administrator's seed made ("My Company").
    /// </summary>
    public static async Task<Guid> SeedTeam(this ServerFactory server, string token) =>
        (await server.Client(token).GetFromJsonAsync<Team[]>("api/Team/GetAll"))!.Single(t => t.Name == "My Company").Id;

    /// <summary>
    /// A user with the given roles and, when a team is given, a member of it with that permission.
    /// </summary>
    public static async Task<string> AddUser(this ServerFactory server, string name, string[] roles, Guid? team = null, string permission = "Read")
    {
        using var scope = server.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        var user = new ApplicationUser { UserName = name, Email = name, EmailConfirmed = true };
        Assert.True((await users.CreateAsync(user, ServerFactory.AdminPassword)).Succeeded);
        await users.AddToRolesAsync(user, roles);
        if (team != null)
        {
            var context = scope.ServiceProvider.GetRequiredService<CredentialProvisioningContext>();
            context.TeamMembers.Add(new TeamMember { TeamId = team.Value, UserId = user.Id, Permission = permission });
            await context.SaveChangesAsync();
        }
        return user.Id;
    }
}
