/*
 * Serves the MVC pages that list, show, create, edit, delete and clone credential templates, and
 * that link or unlink their fragment templates. Each action loads the template through
 * ICredentialTemplateService and answers 404 when it is missing. It then asks
 * IAuthorizationService for the operation on that template and answers 403 on failure, before
 * changing anything. Fragment templates being linked must themselves be readable by the user. Form
 * views get their team and fragment-template choices from FillLists, and successful posts set a
 * toast and redirect to Details or Index.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.Controllers;

/// <summary>
/// Credential templates: the list, a template with its fragment templates, data fields and data
/// providers (the pages of those redirect to its #tab-… sections), and create, edit, delete and
/// clone. Like the other controllers of the area, every action first requires the TemplateManager
/// role, then the operation on the template's owning team.
/// </summary>
[Area("CredentialTemplate")]
[Authorize(Roles = "TemplateManager")]
public class CredentialTemplateController(
    ILogger<CredentialTemplateController> logger,
    IAuthorizationService authorizationService,
    UserManager<ApplicationUser> userManager,
    ICredentialTemplateService service,
    ICredentialFragmentTemplateService fragmentService,
    ITeamService teamService) : Controller
{
    protected readonly ILogger<CredentialTemplateController> _logger = logger;
    protected readonly IAuthorizationService _authorizationService = authorizationService;
    protected readonly UserManager<ApplicationUser> _userManager = userManager;
    protected readonly ICredentialTemplateService _service = service;
    protected readonly ICredentialFragmentTemplateService _fragmentService = fragmentService;
    protected readonly ITeamService _teamService = teamService;

    public IActionResult Index()
    {
        // Only the templates the service returns for the signed-in user's id are listed, sorted by
        // name.
        var templates = _service.GetAll(_userManager.GetUserId(User)).OrderBy(t => t.Name).ToList();
        return View(templates);
    }

    public async Task<IActionResult> Details(Guid id)
    {
        var tpl = await _service.Get(id);
        // Existence is checked before authorization, so an unknown id gives 404 and an existing
        // template the user may not read gives 403.
        if (tpl == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, Operations.Read);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return View(tpl);
    }

    /// <summary>
    /// Select lists are not posted back with the form. Every path that renders the form, including
    /// a failed validation, therefore refills the teams for the Owner choice and the user's
    /// fragment templates sorted by name.
    /// </summary>
    private CredentialTemplateViewModel FillLists(CredentialTemplateViewModel model)
    {
        var userId = _userManager.GetUserId(User);
        model.Teams = new SelectList(_teamService.GetAll(userId).ToList(), "Id", "Name");
        model.AvailableFragmentTemplates = _fragmentService.GetAll(userId).OrderBy(f => f.Name).ToList();
        return model;
    }

    public IActionResult Create()
    {
        return View(FillLists(new CredentialTemplateViewModel()));
    }

    /// <summary>
    /// The template is stored first; the chosen fragment templates are then linked in the order
    /// posted and, when asked, each link adds the data fields its fragment template describes.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(CredentialTemplateViewModel model)
    {
        if (!ModelState.IsValid)
        {
            return View(FillLists(model));
        }

        // Reached only with a valid model state; the name is trimmed and the notes start empty.
        var tpl = new Core.Models.CredentialTemplate
        {
            Name = model.Name!.Trim(),
            OwnerId = model.Owner!.Value,
            Notes = string.Empty
        };

        // Authorization runs on the unsaved object, so the Create check is made against the chosen
        // owning team before anything is stored.
        var authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, Operations.Create);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        var id = await _service.Create(tpl);

        // Distinct keeps a fragment template posted twice from being linked twice. Ids that no
        // longer exist, or that the user may not read, are skipped without an error.
        foreach (var fragmentTplId in model.FragmentTemplateIds.Distinct())
        {
            var fragmentTpl = await _fragmentService.Get(fragmentTplId);
            if (fragmentTpl == null || !(await _authorizationService.AuthorizeAsync(User, fragmentTpl, Operations.Read)).Succeeded)
            {
                continue;
            }
            await _service.AddFragmentTemplate(id, fragmentTplId);
        }

        if (model.GenerateDataFields)
        {
            // The template is reloaded with its fragment-template links, so fields are generated
            // for every link now stored, one link at a time.
            var created = await _service.Get(id, true, false, false, false, false);
            foreach (var link in created.FragmentTemplates.ToList())
            {
                await _service.GenerateMissingDataFields(id, link.Id);
            }
        }

        this.SetToast("ToastCreated");
        return RedirectToAction(nameof(Details), new { id });
    }

    public async Task<IActionResult> Edit(Guid id)
    {
        var tpl = await _service.Get(id, false, false, false, false, true);
        if (tpl == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        // The form is prefilled with the stored name and owning team only.
        return View(FillLists(new CredentialTemplateViewModel
        {
            Id = tpl.Id,
            Name = tpl.Name,
            Owner = tpl.OwnerId
        }));
    }

    /// <summary>
    /// Moving a template to another team needs Update on the old team and on the new one, as for
    /// keys.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(Guid id, CredentialTemplateViewModel model)
    {
        // The user must be allowed to update the template before the posted form is even
        // validated.
        var tpl = await _service.Get(id, false, false, false, false, true);
        if (tpl == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        if (!ModelState.IsValid)
        {
            // The route id is copied back into the model so the redisplayed form still posts to
            // this template.
            model.Id = id;
            return View(FillLists(model));
        }

        tpl.Name = model.Name!.Trim();
        // Changing the team sets both the key and the Owner object, then repeats the Update check
        // against the new team; the first check covered the old one. Both must pass before saving.
        if (tpl.OwnerId != model.Owner!.Value)
        {
            tpl.OwnerId = model.Owner.Value;
            tpl.Owner = await _teamService.Get(model.Owner.Value);
            authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, Operations.Update);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }
        }
        // LastUpdate is stamped in UTC on every save, even when only the name changed.
        tpl.LastUpdate = DateTime.UtcNow;

        await _service.Update(tpl);

        this.SetToast("ToastSaved");
        return RedirectToAction(nameof(Details), new { id });
    }

    public async Task<IActionResult> Delete(Guid id)
    {
        return await ConfirmationPage(id, Operations.Delete);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(Guid id, IFormCollection collection)
    {
        var tpl = await _service.Get(id, false, false, false, false, true);
        if (tpl == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, Operations.Delete);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        try
        {
            await _service.Delete(id);
        }
        catch (Exception ex)
        {
            // A template still used by credentials cannot be removed.
            _logger.LogWarning(ex, "Unable to delete the credential template {Id}", id);
            this.SetWarningToast("ToastNotAllDeleted");
            // The user returns to the template's page rather than the list, since the template
            // still exists.
            return RedirectToAction(nameof(Details), new { id });
        }

        this.SetToast("ToastDeleted");
        return RedirectToAction(nameof(Index));
    }

    public async Task<IActionResult> Clone(Guid id)
    {
        return await ConfirmationPage(id, Operations.Create);
    }

    /// <summary>
    /// As for keys and fragment templates, a clone needs Read and Create on the source's team.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Clone(Guid id, IFormCollection collection)
    {
        var tpl = await _service.Get(id, false, false, false, false, true);
        if (tpl == null)
        {
            return NotFound();
        }

        // Both checks run on the source template. The service produces the clone, and the user is
        // sent to its page under the new id.
        if (!(await _authorizationService.AuthorizeAsync(User, tpl, Operations.Read)).Succeeded
            || !(await _authorizationService.AuthorizeAsync(User, tpl, Operations.Create)).Succeeded)
        {
            return new ForbidResult();
        }

        var newId = await _service.Clone(id);

        this.SetToast("ToastCloned");
        return RedirectToAction(nameof(Details), new { id = newId });
    }

    /// <summary>
    /// Backs the GET pages of Delete and Clone. It gives the same 404 and 403 answers as the posts,
    /// using the operation the post will require, then shows the template for confirmation.
    /// </summary>
    private async Task<IActionResult> ConfirmationPage(Guid id, Microsoft.AspNetCore.Authorization.Infrastructure.OperationAuthorizationRequirement operation)
    {
        var tpl = await _service.Get(id, false, false, false, false, true);
        if (tpl == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, operation);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return View(tpl);
    }

    /// <summary>
    /// The fragment templates the user may read that can be added to the template.
    /// </summary>
    public async Task<IActionResult> AddFragmentTemplate(Guid id)
    {
        // Loads the template with its fragment-template links for the view; Update on it is
        // required even to see the choice.
        var tpl = await _service.Get(id, true, false, false, false, true);
        if (tpl == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return View(new CredentialTemplateFragmentTemplateViewModel
        {
            CredentialTemplate = tpl,
            FragmentTemplates = _fragmentService.GetAll(_userManager.GetUserId(User)).OrderBy(f => f.Name).ToList()
        });
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AddFragmentTemplate(Guid id, Guid fragmentTemplateId, bool generateDataFields)
    {
        var tpl = await _service.Get(id, false, false, false, false, true);
        if (tpl == null)
        {
            return NotFound();
        }

        // A missing fragment template also gives 404. The user needs Update on the template and
        // Read on the fragment template.
        var fragmentTpl = await _fragmentService.Get(fragmentTemplateId);
        if (fragmentTpl == null)
        {
            return NotFound();
        }

        if (!(await _authorizationService.AuthorizeAsync(User, tpl, Operations.Update)).Succeeded
            || !(await _authorizationService.AuthorizeAsync(User, fragmentTpl, Operations.Read)).Succeeded)
        {
            return new ForbidResult();
        }

        await _service.AddFragmentTemplate(id, fragmentTemplateId);

        if (generateDataFields)
        {
            var updated = await _service.Get(id, true, false, false, false, false);
            // A fragment template may be linked more than once, so the link with the highest
            // Priority among those of this fragment template is used. With links of priority 1 and
            // 3, the one with 3 gets its data fields generated.
            var link = updated.FragmentTemplates.Where(l => l.FragmentTemplateId == fragmentTemplateId).OrderByDescending(l => l.Priority).First();
            await _service.GenerateMissingDataFields(id, link.Id);
        }

        this.SetToast("ToastAdded");
        // The anchor makes the details page open on its fragment templates tab.
        return new RedirectResult(Url.Action(nameof(Details), new { id }) + "#tab-fragmenttemplates");
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> RemoveFragmentTemplate(Guid id, Guid linkId)
    {
        var tpl = await _service.Get(id, false, false, false, false, true);
        if (tpl == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, tpl, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        // Removal goes by link id, so only that one link is removed even when the same fragment
        // template is linked more than once. No Read right on the fragment template is needed
        // here.
        await _service.DeleteFragmentTemplate(id, linkId);

        this.SetToast("ToastRemoved");
        return new RedirectResult(Url.Action(nameof(Details), new { id }) + "#tab-fragmenttemplates");
    }
}
