/*
 * Serves the web pages that list, show, create, edit, lock, clone and delete production sets, and
 * that manage the credentials and production tokens attached to a set. Most actions start with
 * Load, which fetches the set with its owning team and authorizes the requested operation. When
 * Load returns a result, the action returns it unchanged. Actions that change something then call
 * the injected services, log the change through Record, set a toast and redirect, usually to
 * Details. Form actions keep an order: Validate before the ModelState check, FillLists before each
 * redisplay, and Apply before authorizing, so authorization sees the submitted team.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.Shared.Utils;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.Controllers;

/// <summary>
/// Production sets of the signed-in user's teams: list, details with their credentials and
/// production tokens, creation and edition (with notifications), lock, clone, deletion. Each set is
/// authorized against its owning team.
/// </summary>
[Area("Credential")]
[Authorize]
public class ProductionSetController : Controller
{
    /// <summary>
    /// Credentials offered at once by the picker of AddCredential.
    /// </summary>
    public const int PickerSize = 50;

    /// <summary>
    /// Injected services, assigned once in the constructor; protected so derived controllers can
    /// use them.
    /// </summary>
    protected readonly ILogger<ProductionSetController> _logger;
    protected readonly IAuthorizationService _authorizationService;
    protected readonly IProductionSetService _service;
    protected readonly ICredentialService _credentialService;
    protected readonly ICredentialTemplateService _templateService;
    protected readonly IProductionTokenService _tokenService;
    protected readonly IProductionRecordService _recordService;
    protected readonly IProductionAgentRegistry _agentRegistry;
    protected readonly IProductionAgentCommandService _agentCommandService;
    protected readonly ITeamService _teamService;
    protected readonly ITagService _tagService;
    protected readonly UserManager<ApplicationUser> _userManager;

    public ProductionSetController(ILogger<ProductionSetController> logger,
        IAuthorizationService authorizationService,
        UserManager<ApplicationUser> userManager,
        IProductionSetService service,
        ICredentialService credentialService,
        ICredentialTemplateService templateService,
        IProductionTokenService tokenService,
        IProductionRecordService recordService,
        IProductionAgentRegistry agentRegistry,
        IProductionAgentCommandService agentCommandService,
        ITeamService teamService,
        ITagService tagService)
    {
        _logger = logger;
        _authorizationService = authorizationService;
        _userManager = userManager;
        _service = service;
        _credentialService = credentialService;
        _templateService = templateService;
        _tokenService = tokenService;
        _recordService = recordService;
        _agentRegistry = agentRegistry;
        _agentCommandService = agentCommandService;
        _teamService = teamService;
        _tagService = tagService;
    }

    /// <summary>
    /// The null-forgiving operator relies on the class-level [Authorize], which ensures a signed-in
    /// user whose id claim this reads.
    /// </summary>
    protected string UserId => _userManager.GetUserId(User)!;

    /// <summary>
    /// Loads the set and authorizes the operation on it; the result is null when both succeed.
    /// </summary>
    protected async Task<(ProductionSet? Set, IActionResult? Result)> Load(Guid id, OperationAuthorizationRequirement operation,
        bool withCredentials = false, bool withTokens = false)
    {
        // The owner is loaded in every case because authorization is judged against the set's
        // team; credentials and tokens are loaded only for callers that pass the flags.
        var prodset = await _service.Get(id, withCredentials, withTokens, withOwner: true);
        if (prodset == null)
        {
            return (null, NotFound());
        }
        // A forbidden set is still returned in the tuple, but every caller returns early whenever
        // Result is non-null, so the set is used only on success.
        if (!(await _authorizationService.AuthorizeAsync(User, prodset, operation)).Succeeded)
        {
            return (prodset, new ForbidResult());
        }
        return (prodset, null);
    }

    protected Task Record(ProductionSet prodset, ProductionRecordAction action, string message)
    {
        // Stamps the record with the current UTC time, the web client, the set as target and the
        // acting user, and passes OwnerId so the owning team is the one notified. Callers await
        // this only after the service change has returned.
        return _recordService.CreateAndNotify(new ProductionRecord
        {
            LastUpdate = DateTime.UtcNow,
            Action = action,
            Client = ProductionRecord.WebUI,
            TargetType = "ProductionSet",
            TargetId = prodset.Id,
            Message = message,
            UserId = UserId
        }, prodset.OwnerId);
    }

    // GET: ProductionSet
    public async Task<IActionResult> Index(string? searchString, string? tag)
    {
        ViewData["Avatar"] = "layers";
        ViewData["CurrentFilter"] = searchString;
        ViewData["CurrentTag"] = tag;

        // Sets are limited to the user's teams by GetAll(UserId); AsEnumerable makes the search
        // and tag filters below run in memory.
        var prodsets = _service.GetAll(UserId).AsEnumerable();
        if (!string.IsNullOrEmpty(searchString))
        {
            // Sets with a null name never match; "== true" turns the null from ?. into false.
            prodsets = prodsets.Where(p => p.Name?.Contains(searchString, StringComparison.OrdinalIgnoreCase) == true);
        }
        if (!string.IsNullOrEmpty(tag))
        {
            // Tag matching is exact but case-insensitive: tag "Beta" matches "beta" and not
            // "beta2". Sets with null tags are excluded.
            prodsets = prodsets.Where(p => p.Tags?.Any(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase)) == true);
        }
        // The list is materialized so the same ordered ids feed one counts query and the view.
        var list = prodsets.OrderByDescending(p => p.LastUpdate).ToList();
        ViewData["Counts"] = await _service.GetCredentialCounts(list.Select(p => p.Id));

        return View(list);
    }

    // GET: ProductionSet/Details/5
    public async Task<IActionResult> Details(Guid id)
    {
        var (prodset, result) = await Load(id, Operations.Read, withCredentials: true, withTokens: true);
        if (result != null)
        {
            return result;
        }

        // When the counts dictionary has no entry for this id, an empty counts object carrying
        // only the id is used, so the view always gets a value.
        ViewData["Counts"] = (await _service.GetCredentialCounts(new[] { id })).TryGetValue(id, out var counts)
            ? counts
            : new Shared.Models.ProductionSetCounts { ProductionSetId = id };
        ViewData["StateCounts"] = await _service.GetStateCounts(id);
        ViewData["Progress"] = await _service.GetProgressSeries(id, 10);
        if (prodset!.DefaultCredentialTemplateId.HasValue)
        {
            // The name is null when the template can no longer be found.
            ViewData["DefaultCredentialTemplateName"] = (await _templateService.Get(prodset.DefaultCredentialTemplateId.Value))?.Name;
        }
        // The agents a token can be run on: those connected and idle.
        ViewData["Agents"] = _agentRegistry.GetAgents(UserId, User.IsInRole("Administrator") || User.IsInRole("SystemUser"))
            .Where(a => a.State == ProductionAgentStateKind.Idle)
            .ToList();

        return View(prodset);
    }

    protected ProductionSetViewModel FillLists(ProductionSetViewModel model)
    {
        // Select lists are not posted back, so they are rebuilt on every render, including after a
        // failed validation; the current choices are passed as selected values.
        model.Teams = new SelectList(_teamService.GetAll(UserId).ToList(), "Id", "Name", model.Owner);
        // Distinct drops repeated values that Enum.GetValues returns for names sharing one number.
        // Value and text are both the enum name, which model binding parses back into the enum.
        model.CredentialAllocations = new SelectList(Enum.GetValues<CredentialAllocationStrategy>().Distinct()
            .Select(v => new { Value = v.ToString(), Text = v.ToString() }), "Value", "Text", model.CredentialAllocation.ToString());
        model.Completions = new SelectList(Enum.GetValues<CompletionStrategy>().Distinct()
            .Select(v => new { Value = v.ToString(), Text = v.ToString() }), "Value", "Text", model.Completion.ToString());
        model.CredentialTemplates = new SelectList(_templateService.GetAll(UserId).ToList(), "Id", "Name", model.DefaultCredentialTemplate);
        model.AllTags = _tagService.GetAllTags(UserId).Select(t => new SelectListItem(t, t)).ToList();
        return model;
    }

    protected ProductionSetViewModel CreateViewModel(ProductionSet? prodset = null)
    {
        // The lists are set to null! only to initialize required members; FillLists replaces them
        // before the model is returned. Manual and Default are the choices a new set starts with.
        var model = new ProductionSetViewModel
        {
            Teams = null!,
            CredentialAllocations = null!,
            Completions = null!,
            CredentialTemplates = null!,
            AllTags = null!,
            Tags = [],
            CredentialAllocation = CredentialAllocationStrategy.Manual,
            Completion = CompletionStrategy.Default
        };
        if (prodset != null)
        {
            model.Id = prodset.Id;
            model.Name = prodset.Name;
            model.Owner = prodset.OwnerId;
            model.CredentialAllocation = prodset.CredentialAllocation;
            model.Completion = prodset.Completion;
            model.DefaultCredentialTemplate = prodset.DefaultCredentialTemplateId;
            // A null tag list becomes empty so the form can render it.
            model.Tags = prodset.Tags ?? [];
            // REST notifications keep their request settings in the view model. Any other
            // notification becomes an email view model that carries only its id and states.
            model.Notifications = prodset.Notifications.Select(n => n switch
            {
                RestProductionSetNotification rest => (ProductionSetNotificationViewModel)new RestProductionSetNotificationViewModel
                {
                    Id = rest.Id,
                    States = rest.States,
                    Request = (Core.Models.DataProvider.RestApiRequestConfiguration)rest.Request.Clone()
                },
                _ => new EmailProductionSetNotificationViewModel { Id = n.Id, States = n.States }
            }).ToList();
        }
        return FillLists(model);
    }

    /// <summary>
    /// Copies the form onto the set. Notifications keep their id when they were the set's already;
    /// the others are new.
    /// </summary>
    protected static void Apply(ProductionSetViewModel model, ProductionSet prodset)
    {
        // The null-forgiving operators rely on Validate having already rejected a blank name and
        // an empty owner.
        prodset.Name = model.Name!;
        prodset.OwnerId = model.Owner!.Value;
        prodset.CredentialAllocation = model.CredentialAllocation;
        prodset.Completion = model.Completion;
        prodset.DefaultCredentialTemplateId = model.DefaultCredentialTemplate;
        prodset.Tags = TagUtils.CleanTags(model.Tags);

        // The existing notifications are indexed by id before the list is cleared; without this
        // snapshot the kept entities would be lost. ToDictionary throws if two notifications share
        // an id.
        var previous = prodset.Notifications.ToDictionary(n => n.Id);
        prodset.Notifications.Clear();
        foreach (var notification in model.Notifications)
        {
            // An id not found leaves kept null. For example, if the set has REST notification A
            // and the form posts A as REST, the same entity is reused with new states and request.
            // If the form posts A as email, kept is not an email notification, so a new one is
            // created and the REST A is dropped. Ids are never copied from the form onto new
            // entities.
            previous.TryGetValue(notification.Id, out var kept);
            ProductionSetNotification target = notification switch
            {
                RestProductionSetNotificationViewModel rest => kept as RestProductionSetNotification ?? new RestProductionSetNotification(),
                _ => kept as EmailProductionSetNotification ?? new EmailProductionSetNotification()
            };
            target.States = notification.States;
            if (notification is RestProductionSetNotificationViewModel restModel && target is RestProductionSetNotification restTarget)
            {
                restTarget.Request = restModel.Request;
            }
            prodset.Notifications.Add(target);
        }
    }

    protected void Validate(ProductionSetViewModel model)
    {
        // The display lists and Tags are removed from ModelState so their binding state cannot
        // invalidate the form.
        foreach (var key in new[] { nameof(model.Teams), nameof(model.CredentialAllocations), nameof(model.Completions), nameof(model.CredentialTemplates), nameof(model.AllTags), nameof(model.Tags) })
        {
            ModelState.Remove(key);
        }
        if (string.IsNullOrWhiteSpace(model.Name))
        {
            ModelState.AddModelError(nameof(model.Name), "The production set requires a name.");
        }
        // Guid.Empty is rejected as well as null, since either would leave the set without a team.
        if (model.Owner == null || model.Owner == Guid.Empty)
        {
            ModelState.AddModelError(nameof(model.Owner), "The production set requires a team's owner.");
        }
        for (var i = 0; i < model.Notifications.Count; i++)
        {
            // The error key follows model-binding names, such as Notifications[2].Request.Uri, so
            // the message shows beside that field. A relative URI such as "/hook" fails.
            if (model.Notifications[i] is RestProductionSetNotificationViewModel rest && !Uri.TryCreate(rest.Request.Uri, UriKind.Absolute, out _))
            {
                ModelState.AddModelError($"Notifications[{i}].Request.Uri", "A REST notification requires an absolute URI.");
            }
        }
    }

    // GET: ProductionSet/Create
    public IActionResult Create()
    {
        var model = CreateViewModel();
        // Defaults to the user's first team, or null when the user has none; a null owner then
        // fails Validate on post.
        model.Owner = _teamService.GetAll(UserId).Select(t => (Guid?)t.Id).FirstOrDefault();
        return View(model);
    }

    // POST: ProductionSet/Create
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(ProductionSetViewModel model)
    {
        Validate(model);
        if (!ModelState.IsValid)
        {
            // The posted model has no select lists, so they are refilled before redisplay.
            return View(FillLists(model));
        }

        // A new set starts in the Processing state.
        var prodset = new ProductionSet { State = ProvisioningState.Processing };
        Apply(model, prodset);
        // Authorization runs after Apply, so it judges the team chosen in the form.
        if (!(await _authorizationService.AuthorizeAsync(User, prodset, Operations.Create)).Succeeded)
        {
            return new ForbidResult();
        }

        var id = await _service.Create(prodset);
        await Record(prodset, ProductionRecordAction.Created, $"Production Set `{prodset.Name}` created.");

        this.SetToast("ToastCreated");
        // The redirect uses the id returned by the service.
        return RedirectToAction(nameof(Details), new { id });
    }

    // GET: ProductionSet/Edit/5
    public async Task<IActionResult> Edit(Guid id)
    {
        var (prodset, result) = await Load(id, Operations.Update);
        if (result != null)
        {
            return result;
        }
        // A locked set cannot be edited; the user is sent back to Details with a warning instead
        // of the form.
        if (prodset!.Locked)
        {
            this.SetWarningToast("ToastProductionSetLocked");
            return RedirectToAction(nameof(Details), new { id });
        }

        return View(CreateViewModel(prodset));
    }

    // POST: ProductionSet/Edit/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(Guid id, ProductionSetViewModel model)
    {
        var (prodset, result) = await Load(id, Operations.Update);
        if (result != null)
        {
            return result;
        }
        // A locked set keeps its settings (the API answers 409 the same way).
        if (prodset!.Locked)
        {
            this.SetWarningToast("ToastProductionSetLocked");
            return RedirectToAction(nameof(Details), new { id });
        }

        Validate(model);
        if (!ModelState.IsValid)
        {
            // The id comes from the route so the redisplayed form posts back to the same set.
            model.Id = id;
            return View(FillLists(model));
        }

        // Apply changes the loaded entity before the second authorization; if that check fails,
        // this action returns without calling Update.
        Apply(model, prodset);
        // The new owner must be a team the user may write to as well.
        prodset.Owner = await _teamService.Get(prodset.OwnerId);
        if (prodset.Owner == null || !(await _authorizationService.AuthorizeAsync(User, prodset, Operations.Update)).Succeeded)
        {
            return new ForbidResult();
        }

        await _service.Update(prodset);
        await Record(prodset, ProductionRecordAction.Updated, $"Production Set `{prodset.Name}` updated.");

        this.SetToast("ToastSaved");
        return RedirectToAction(nameof(Details), new { id });
    }

    // POST: ProductionSet/ToggleLock/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ToggleLock(Guid id)
    {
        var (prodset, result) = await Load(id, Operations.Update);
        if (result != null)
        {
            return result;
        }

        // Unlike Edit, this action does not refuse locked sets, so a locked set can still be
        // unlocked. Two posts return the set to its first state.
        prodset!.Locked = !prodset.Locked;
        await _service.Update(prodset);
        await Record(prodset, ProductionRecordAction.Updated, prodset.Locked
            ? $"Production Set `{prodset.Name}` locked."
            : $"Production Set `{prodset.Name}` unlocked.");

        this.SetToast("ToastSaved");
        return RedirectToAction(nameof(Details), new { id });
    }

    // GET: ProductionSet/Clone/5
    public async Task<IActionResult> Clone(Guid id)
    {
        // The confirmation page requires Create on the source set, the same permission the post
        // checks.
        var (prodset, result) = await Load(id, Operations.Create);
        return result ?? View(prodset);
    }

    // POST: ProductionSet/Clone/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    [ActionName(nameof(Clone))]
    public async Task<IActionResult> CloneConfirmed(Guid id)
    {
        // The post needs both Read, checked by Load, and Create on the source set.
        var (prodset, result) = await Load(id, Operations.Read);
        if (result != null)
        {
            return result;
        }
        if (!(await _authorizationService.AuthorizeAsync(User, prodset!, Operations.Create)).Succeeded)
        {
            return new ForbidResult();
        }

        var cloneId = await _service.Clone(id);

        this.SetToast("ToastCloned");
        // Opens the clone in Edit so its settings can be adjusted right away.
        return RedirectToAction(nameof(Edit), new { id = cloneId });
    }

    // GET: ProductionSet/Delete/5
    public async Task<IActionResult> Delete(Guid id)
    {
        var (prodset, result) = await Load(id, Operations.Delete);
        return result ?? View(prodset);
    }

    // POST: ProductionSet/Delete/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    [ActionName(nameof(Delete))]
    public async Task<IActionResult> DeleteConfirmed(Guid id)
    {
        // Tokens are loaded so they can be deleted before the set.
        var (prodset, result) = await Load(id, Operations.Delete, withTokens: true);
        if (result != null)
        {
            return result;
        }

        // The tokens go with the set; its credentials stay.
        foreach (var token in prodset!.ProductionTokens.ToList())
        {
            // The loop iterates a ToList copy, so it does not depend on the navigation collection
            // staying unchanged while tokens are deleted.
            await _tokenService.Delete(token.Id);
        }
        await _service.Delete(id);
        // The record uses the in-memory set for its id, owner and name after the set itself is
        // deleted.
        await Record(prodset, ProductionRecordAction.Delete, $"Production Set `{prodset.Name}` deleted.");

        this.SetToast("ToastDeleted");
        return RedirectToAction(nameof(Index));
    }

    // GET: ProductionSet/AddCredential/5
    public async Task<IActionResult> AddCredential(Guid id, string? search, int? take)
    {
        var (prodset, result) = await Load(id, Operations.Update, withCredentials: true);
        if (result != null)
        {
            return result;
        }

        // Ids already in the set, so the picker only offers credentials that can still be added.
        var inSet = prodset!.Credentials.Select(c => c.Id).ToHashSet();
        // Candidates must belong to the set's owning team.
        var candidates = _credentialService.GetAll(UserId, withProductionSets: false, withData: false, withLocks: false)
            .Where(c => c.OwnerId == prodset.OwnerId && !inSet.Contains(c.Id));
        if (!string.IsNullOrEmpty(search))
        {
            candidates = candidates.Where(c => c.Name.Contains(search, StringComparison.OrdinalIgnoreCase));
        }
        // A null, zero or negative take falls back to PickerSize, so 50 credentials are shown.
        var count = take is > 0 ? take.Value : PickerSize;
        // One extra row is fetched to detect more without counting. For example, with count 50, 51
        // rows set HasMore and 50 are shown.
        var page = candidates.OrderByDescending(c => c.LastUpdate).Take(count + 1).ToList();
        var templates = _templateService.GetAll(UserId).ToDictionary(t => t.Id, t => t.Name);

        var model = new ProductionSetAddCredentialPickerViewModel
        {
            ProductionSetId = id,
            ProductionSetName = prodset.Name,
            Search = search,
            HasMore = page.Count > count,
            Credentials = page.Take(count)
                .Select(c => new ProductionSetAddCredentialPickerViewModel.CredentialPickerItem(c.Id, c.Name,
                    c.CredentialTemplateId.HasValue && templates.TryGetValue(c.CredentialTemplateId.Value, out var name) ? name : string.Empty,
                    c.State, c.StateReason ?? string.Empty, c.LastUpdate))
                .ToList()
        };

        return View(model);
    }

    // POST: ProductionSet/AddCredential/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AddCredential(Guid id, Guid[] credentialIds)
    {
        var (prodset, result) = await Load(id, Operations.Update);
        if (result != null)
        {
            return result;
        }
        // A locked set keeps its credential list; the user gets the warning toast instead.
        if (prodset!.Locked)
        {
            this.SetWarningToast("ToastProductionSetLocked");
            return RedirectToAction(nameof(Details), new { id });
        }

        var added = 0;
        // Distinct makes a duplicated id add and count once.
        foreach (var credentialId in credentialIds.Distinct())
        {
            var credential = await _credentialService.Get(credentialId);
            // Credentials that are not found or not readable by the user are skipped without an
            // error.
            if (credential == null || !(await _authorizationService.AuthorizeAsync(User, credential, Operations.Read)).Succeeded)
            {
                continue;
            }
            await _service.AddCredential(id, credentialId);
            added++;
        }
        // A record is written only when something was added, but the toast is shown in every case.
        if (added > 0)
        {
            await Record(prodset, ProductionRecordAction.Updated, $"{added} credentials added to Production Set `{prodset.Name}`.");
        }

        this.SetToast("ToastAdded");
        return RedirectToAction(nameof(Details), new { id });
    }

    // POST: ProductionSet/CreateProductionToken/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> CreateProductionToken(Guid id, int? n, string? name, DateTime? expirationDate)
    {
        var (prodset, result) = await Load(id, Operations.Update);
        if (result != null)
        {
            return result;
        }

        // The count is kept between 1 and 1000: null or 0 gives 1, and 5000 gives 1000.
        var count = Math.Clamp(n ?? 1, 1, 1000);
        for (var i = 0; i < count; i++)
        {
            await _tokenService.Create(new ProductionToken
            {
                Name = name,
                State = ProductionTokenState.Valid,
                ExpirationDate = expirationDate?.ToUniversalTime(),
                ProductionSetId = prodset!.Id
            });
        }
        await Record(prodset!, ProductionRecordAction.Updated, $"{count} production tokens created for Production Set `{prodset!.Name}`.");

        this.SetToast("ToastCreated");
        return RedirectToAction(nameof(Details), new { id, fragment = "tokens" });
    }

    /// <summary>
    /// Runs a valid token of the set on a connected production agent: the agent starts producing
    /// the set's credentials with it.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> RunProductionToken(Guid id, string token, string agentId)
    {
        var (prodset, result) = await Load(id, Operations.Update);
        if (result != null)
        {
            return result;
        }
        // The token must belong to this set; a token of another set answers NotFound, the same as
        // an unknown one.
        var productionToken = await _tokenService.Get(token);
        if (productionToken == null || productionToken.ProductionSetId != id)
        {
            return NotFound();
        }
        // Tokens that are no longer valid are not sent to an agent.
        if (!productionToken.IsValid())
        {
            this.SetWarningToast("ToastProductionTokenNotValid");
            return RedirectToAction(nameof(Details), new { id });
        }

        try
        {
            // The record and success toast follow only a command that was sent. The
            // InvalidOperationException branch below writes no record.
            await _agentCommandService.StartProductionAsync(User, agentId, token);
            await Record(prodset!, ProductionRecordAction.Updated, $"Production token `{productionToken.Name ?? token}` run on agent `{agentId}`.");
            this.SetToast("ToastProductionAgentCommandSent");
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogWarning(ex, "Production token not run.");
            this.SetWarningToast("ToastProductionAgentNotConnected");
        }

        return RedirectToAction(nameof(Details), new { id });
    }

    /// <summary>
    /// Revokes one token of the set, or every valid one when none is named.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> RevokeProductionToken(Guid id, string? token)
    {
        var (prodset, result) = await Load(id, Operations.Update);
        if (result != null)
        {
            return result;
        }

        // With no token named, every Valid token is revoked. A named token is matched by id
        // whatever its state, so an already revoked one is set to Revoked again. The record is
        // written even when the count is 0.
        var tokens = _tokenService.GetAll(id)
            .Where(t => token == null ? t.State == ProductionTokenState.Valid : t.Id == token)
            .ToList();
        foreach (var productionToken in tokens)
        {
            productionToken.State = ProductionTokenState.Revoked;
            await _tokenService.Update(productionToken);
        }
        await Record(prodset!, ProductionRecordAction.Updated, $"{tokens.Count} production tokens revoked for Production Set `{prodset!.Name}`.");

        this.SetToast("ToastSaved");
        return RedirectToAction(nameof(Details), new { id });
    }

    /// <summary>
    /// Deletes one token of the set, or every closed one (revoked, expired or consumed) when none
    /// is named.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteProductionToken(Guid id, string? token)
    {
        var (prodset, result) = await Load(id, Operations.Update);
        if (result != null)
        {
            return result;
        }

        // With no token named, every token that fails IsValid is taken. Ids are collected first so
        // deletion does not run while the query is being enumerated.
        var tokens = _tokenService.GetAll(id)
            .Where(t => token == null ? !t.IsValid() : t.Id == token)
            .Select(t => t.Id)
            .ToList();
        foreach (var tokenId in tokens)
        {
            await _tokenService.Delete(tokenId);
        }
        await Record(prodset!, ProductionRecordAction.Updated, $"{tokens.Count} production tokens deleted from Production Set `{prodset!.Name}`.");

        this.SetToast("ToastDeleted");
        return RedirectToAction(nameof(Details), new { id });
    }
}
