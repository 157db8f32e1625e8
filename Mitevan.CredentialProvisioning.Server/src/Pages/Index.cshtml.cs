/*
 * Razor page model that fills a dashboard's counters and lists on each GET. OnGetAsync first asks
 * the agent registry for the agents visible to the caller. For agents that hold a production token
 * but no production set id, it sets that id from the token service, then keeps only the Ready or
 * Running agents. Next it counts every Active production set and lists the most recently updated
 * few, together with their credential counts. The remaining figures are plain counts taken
 * straight from the database context.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Security.Claims;

namespace Mitevan.CredentialProvisioning.Server.Pages;

public class IndexModel : PageModel
{
    private readonly CredentialProvisioningContext _dbContext;
    private readonly UserManager<ApplicationUser> _userManager;

    public int TotalCredentials { get; set; }

    /// <summary>
    /// Newly-produced credentials whose <see cref="Credential.LastUpdate"/>
    /// falls in the current calendar (UTC) month.
    /// </summary>
    public int ProducedThisMonth { get; set; }

    /// <summary>
    /// Total number of users.
    /// </summary>
    public int UserCount { get; set; }

    /// <summary>
    /// Credentials not yet produced.
    /// </summary>
    public int RemainingToProduce { get; set; }

    /// <summary>
    /// Maximum number of Active Production Sets shown on the dashboard.
    /// All Active sets are still counted via <see cref="ActiveProductionSetCount"/>;
    /// only the most recently updated ones are listed here.
    /// </summary>
    public const int ActiveProductionSetLimit = 5;

    /// <summary>Production agents in the Ready or Running state visible to the current user.</summary>
    public IReadOnlyList<ProductionAgentInfo> RunningProductionAgents { get; private set; } =

        Array.Empty<ProductionAgentInfo>();

    private readonly IProductionSetService _prodsetService;
    private readonly IProductionAgentRegistry _productionAgentRegistry;
    private readonly IProductionTokenService _productionTokenService;

    public IndexModel(CredentialProvisioningContext dbContext, UserManager<ApplicationUser> userManager, IProductionSetService prodsetService, IProductionAgentRegistry productionAgentRegistry, IProductionTokenService productionTokenService)
    {
        _dbContext = dbContext;
        _userManager = userManager;
        _prodsetService = prodsetService;
        _productionAgentRegistry = productionAgentRegistry;
        _productionTokenService = productionTokenService;
    }

    /// <summary>
    /// Counts every Active set the user can see, so it can exceed the number of entries in
    /// ActiveProductionSets.
    /// </summary>
    public int ActiveProductionSetCount { get; set; }

    public IList<ProductionSet> ActiveProductionSets { get; set; } = new List<ProductionSet>();

    /// <summary>
    /// Keyed by production set Id; it keeps its empty default when no Active sets are listed.
    /// </summary>
    public IDictionary<Guid, ProductionSetCounts> ActiveProductionSetCounts { get; set; } = new Dictionary<Guid, ProductionSetCounts>();

    public async Task OnGetAsync()
    {
        // Falls back from the NameIdentifier claim to the JWT "sub" claim, and then to an empty
        // string, so the registry never receives null.
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier) ?? User.FindFirstValue(System.IdentityModel.Tokens.Jwt.JwtRegisteredClaimNames.Sub) ?? string.Empty;
        var isAdmin = User.IsInRole("Administrator") || User.IsInRole("SystemUser");
        var agents = _productionAgentRegistry.GetAgents(userId, isAdmin);
        // Only agents with a token but no set id are looked up. The agent objects are updated in
        // place, so the filter below sees the ids that were filled in.
        foreach (var agent in agents.Where(a => (a.State == ProductionAgentStateKind.Ready || a.State == ProductionAgentStateKind.Running) && !a.ProductionSetId.HasValue && !string.IsNullOrWhiteSpace(a.ProductionToken)))
        {
            var productionToken = await _productionTokenService.Get(agent.ProductionToken!);

            // A token the service does not recognise leaves ProductionSetId null.
            if (productionToken is not null)
                {
                    agent.ProductionSetId = productionToken.ProductionSetId;
                }
        }
        RunningProductionAgents = agents.Where(a => a.State == ProductionAgentStateKind.Ready || a.State == ProductionAgentStateKind.Running).ToArray();

        // Sets are scoped by the UserManager's user id, not by the claim-derived userId used for
        // agents above.
        var active = _prodsetService.GetAll(_userManager.GetUserId(User)).AsQueryable()
                                    .Where(p => p.State == ProvisioningState.Active);
        // Counted before Take, so with 8 Active sets this gives 8 while the list holds 5.
        ActiveProductionSetCount = await active.CountAsync();
        ActiveProductionSets = await active.OrderByDescending(p => p.LastUpdate)
                                           .Take(ActiveProductionSetLimit)
                                           .ToListAsync();
        // Skipping the call for an empty list avoids a lookup with no ids.
        if (ActiveProductionSets.Count > 0)
        {
            ActiveProductionSetCounts = await _prodsetService.GetCredentialCounts(ActiveProductionSets.Select(p => p.Id));
        }

        TotalCredentials = await _dbContext.Credentials.CountAsync();

        // Read once so that Year and Month come from the same instant, even at a month boundary.
        var now = DateTime.UtcNow;
        // Year is checked as well as Month, so a credential produced in the same month of an
        // earlier year is not counted.
        ProducedThisMonth = await _dbContext.Credentials
            .Where(c => c.State == ProvisioningState.Produced &&
                        c.LastUpdate.Year == now.Year &&
                        c.LastUpdate.Month == now.Month)
            .CountAsync();

        UserCount = await _dbContext.Users.CountAsync();

        // Credentials still in the Active state are the ones counted as remaining.
        RemainingToProduce = await _dbContext.Credentials
            .Where(c => c.State == ProvisioningState.Active)
            .CountAsync();
    }
}
