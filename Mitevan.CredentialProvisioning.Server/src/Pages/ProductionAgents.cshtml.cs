/*
 * Lists the production agents the signed-in user may see and lets the user pause or stop one. GET
 * loads the list through the registry and fills in a missing production set id from each active
 * agent's production token. The pause and stop POST handlers share SendCommand, which runs the
 * chosen command-service call with the current user, records a toast message in TempData and
 * redirects back to this page.
 */
namespace Mitevan.CredentialProvisioning.Server.Pages;

using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Security.Claims;

public sealed class ProductionAgentsModel : PageModel
{
    private readonly IProductionAgentRegistry _registry;
    private readonly IProductionAgentCommandService _commandService;
    private readonly IProductionTokenService _productionTokenService;

    /// <summary>
    /// Empty until LoadAgentsAsync runs, because the POST handlers redirect instead of loading the
    /// list.
    /// </summary>
    public IReadOnlyList<ProductionAgentInfo> Agents { get; private set; } = [];

    public ProductionAgentsModel(
        IProductionAgentRegistry registry,
        IProductionAgentCommandService commandService,
        IProductionTokenService productionTokenService)
    {
        _registry = registry;
        _commandService = commandService;
        _productionTokenService = productionTokenService;
    }

    public async Task OnGetAsync()
    {
        await LoadAgentsAsync();
    }

    public async Task<IActionResult> OnPostPauseAsync(string agentId)
    {
        return await SendCommand(agentId, _commandService.PauseProductionAsync);
    }

    public async Task<IActionResult> OnPostStopAsync(string agentId)
    {
        return await SendCommand(agentId, _commandService.StopProductionAsync);
    }

    /// <summary>
    /// Only InvalidOperationException is caught, and its message is shown as a warning toast; other
    /// exceptions propagate. Both outcomes redirect, and the page reloads the list through
    /// OnGetAsync.
    /// </summary>
    private async Task<IActionResult> SendCommand(string agentId, Func<System.Security.Claims.ClaimsPrincipal, string, Task> command)
    {
        try
        {
            await command(User, agentId);
            TempData["AppToast"] = "ToastProductionAgentCommandSent";
        }
        catch (InvalidOperationException ex)
        {
            TempData["AppToastWarning"] = ex.Message;
        }

        return RedirectToPage();
    }

    private async Task LoadAgentsAsync()
    {
        // Tries the standard name-identifier claim first and then "sub". A user with neither gets
        // an empty id, which the registry receives as is.
        string? userId = User.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
            ?? User.FindFirstValue("sub")
            ?? string.Empty;
        bool canSeeAll = User.IsInRole("Administrator") || User.IsInRole("SystemUser");
        Agents = _registry.GetAgents(userId, canSeeAll);
        // Only running or paused agents that have no set id but a nonblank token are looked up,
        // with one awaited token lookup each. A token that is not found leaves the id unset.
        foreach (ProductionAgentInfo agent in Agents.Where(a =>
            a.State is ProductionAgentStateKind.Running or ProductionAgentStateKind.Paused &&
            !a.ProductionSetId.HasValue &&
            !string.IsNullOrWhiteSpace(a.ProductionToken)))
        {
            Mitevan.CredentialProvisioning.Core.Models.ProductionToken? token = await _productionTokenService.Get(agent.ProductionToken!);
            if (token is not null)
            {
                agent.ProductionSetId = token.ProductionSetId;
            }
        }
    }
}
