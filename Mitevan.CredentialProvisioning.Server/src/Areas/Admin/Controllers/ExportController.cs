/*
 * Admin-only controller that exports chosen production sets, credential templates, fragment
 * templates and keys as a downloadable JSON package, and imports such packages in several steps.
 * An uploaded file or a repository project is loaded into a package and parked in the draft store
 * under a GUID. A review page then lets the user untick items. If a remaining fragment template
 * has parameters, a customization page collects values before the import service runs. Each later
 * step finds the draft by that id, and the draft is removed just before the import is executed.
 */
#nullable enable
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using System.Text.Json;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.Controllers;

[Area("Admin")]
[Authorize(Roles = "Administrator")]
public class ExportController : Controller
{
    protected readonly ILogger<ExportController> _logger;

    /// <summary>
    /// Handles export building, parsing of uploaded packages and the final import.
    /// </summary>
    protected readonly ExportService _service;
    protected readonly IProductionSetService _prodsetService;
    protected readonly ICredentialTemplateService _credentialTemplateService;
    protected readonly ICredentialFragmentTemplateService _fragmentTplService;
    protected readonly ICredentialKeyService _keyService;
    protected readonly ITeamService _teamService;
    /// <summary>
    /// Supplies named project repositories, which are the second import source besides file upload
    /// and the source of the GetProjects listing.
    /// </summary>
    protected readonly ProjectRepositoryFactory _repositoryFactory;
    protected readonly UserManager<ApplicationUser> _userManager;

    // Temporary storage for import review/customization flows.
    protected readonly ImportDraftStore _draftStore;

    public ExportController(ILogger<ExportController> logger,
        UserManager<ApplicationUser> userManager,
        ICredentialTemplateService credentialTemplateService,
        IProductionSetService prodsetService,
        ICredentialFragmentTemplateService fragmentTplService,
        ICredentialKeyService keyService,
        ITeamService teamService,
        ProjectRepositoryFactory repositoryFactory,
        ExportService service,
        ImportDraftStore draftStore)
    {
        _logger = logger;
        _service = service;
        _prodsetService = prodsetService;
        _credentialTemplateService = credentialTemplateService;
        _fragmentTplService = fragmentTplService;
        _keyService = keyService;
        _repositoryFactory = repositoryFactory;
        _teamService = teamService;
        _userManager = userManager;
        _draftStore = draftStore;
    }

    /// <summary>
    /// Builds the export form's four pick lists from the current user's items, using Id as the
    /// option value and Name as the text; the three trailing arguments to the fragment and key
    /// lookups are passed as null.
    /// </summary>
    protected ExportViewModel CreateExportViewModel()
    {
        return new ExportViewModel
        {
            ProductionSets = new SelectList(_prodsetService.GetAll(_userManager.GetUserId(HttpContext.User!)!), "Id", "Name"),
            CredentialTemplates =
                new SelectList(_credentialTemplateService.GetAll(_userManager.GetUserId(HttpContext.User!)!), "Id",
                    "Name"),
            FragmentTemplates =
                new SelectList(_fragmentTplService.GetAll(_userManager.GetUserId(HttpContext.User!)!, null, null, null), "Id",
                    "Name"),
            Keys = new SelectList(_keyService.GetAll(_userManager.GetUserId(HttpContext.User!)!, null, null, null), "Id", "Name")
        };
    }

    /// <summary>
    /// The repository SelectList is built without value or text field names, so each entry's string
    /// form serves as both.
    /// </summary>
    protected ImportViewModel CreateImportViewModel()
    {
        return new ImportViewModel
        {
            Teams = new SelectList(_teamService.GetAll(_userManager.GetUserId(HttpContext.User!)!), "Id", "Name"),
            Repositories = new SelectList(_repositoryFactory.GetRepositories())
        };
    }

    public ActionResult Export()
    {
        ViewData["Avatar"] = "export";
        var model = CreateExportViewModel();
        return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Export(ExportViewModel model)
    {
        try
        {
            // Content-Disposition marks the JSON response as an attachment named lcpexport.json,
            // so the browser offers a download instead of showing it.
            Response.Headers.Append("Content-Disposition", "attachment; filename=\"lcpexport.json\"");

            var username = _userManager.GetUserName(HttpContext.User);
            // Name is asserted non-null here; the four selected id lists go straight to the
            // service, which assembles the package.
            var package = await _service.Export(model.Name!,
                model.Description,
                username!,
                model.SelectedProductionSets,
                model.SelectedCredentialTemplates,
                model.SelectedFragmentTemplates,
                model.SelectedKeys);

            // MaxDepth caps the serialized object graph at 64 levels of nesting.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                MaxDepth = 64,
            };
            return Json(package, options);
        }
        catch
        {
            // Any exception re-renders the form with freshly loaded lists; the submitted
            // selections are not carried back.
            return View(CreateExportViewModel());
        }
    }

    public ActionResult Import()
    {
        ViewData["Avatar"] = "package";
        var model = CreateImportViewModel();
        return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Import(ImportViewModel model)
    {
        try
        {
            // An uploaded file takes precedence; the repository source is used only when no file
            // was sent and both the repository name and the project are non-empty.
            ProjectPackage? package = null;

            if (model.File != null)
                using (var stream = model.File.OpenReadStream())
                {
                    package = stream != null ? await _service.LoadPackage(stream) : null;
                }
            else if (!string.IsNullOrEmpty(model.Repository) && !string.IsNullOrEmpty(model.Project))
            {
                // Create can return null for a name it does not know, which leaves package null
                // and falls through to the form below.
                var repository = _repositoryFactory.Create(model.Repository);

                package = repository != null ? await repository.Get(model.Project) : null;
            }

            if (package == null)
            {
                // Neither source produced a package, so the user gets an empty import form again.
                return View(CreateImportViewModel());
            }

            // The draft keeps the package together with owner, options and the uploading user's
            // id, and ImportPackage later passes all four to the service.
            var draftId = _draftStore.Add(package, model.Owner, model.Options, _userManager.GetUserId(HttpContext.User!)!);

            // Redirecting to a GET keyed by the draft id means refreshing the review page does not
            // resend the upload.
            return RedirectToAction(nameof(Review), new { id = draftId });
        }
        catch
        {
            return View(CreateImportViewModel());
        }
    }

    [HttpGet]
    public IActionResult Review(Guid id)
    {
        // An unparseable route id binds to an empty Guid, and an id with no draft returns 404
        // rather than an empty review.
        if (!_draftStore.TryGet(id, out var draft) || draft == null)
        {
            return NotFound();
        }

        ViewData["Avatar"] = "package";
        var model = CreateReviewViewModel(id, draft);

        return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Review(ImportReviewViewModel model)
    {
        // DraftId travels through the form as a string; a value that fails to parse or matches no
        // draft yields 404.
        if (!Guid.TryParse(model.DraftId, out var id) || !_draftStore.TryGet(id, out var draft) || draft == null)
        {
            return NotFound();
        }

        // Filters draft.Package in place, so the customization check and the import in this
        // request both work on the reduced content.
        ApplySelection(draft.Package, model);

        // Customization is offered only when some remaining credential template links a fragment
        // template with parameters; otherwise the import runs immediately.
        if (HasCustomizableParameters(draft.Package))
        {
            return View("Customize", CreateCustomizationViewModel(id, draft));
        }

        return await ExecuteImport(id, draft);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Customize(ImportCustomizationViewModel model)
    {
        if (!Guid.TryParse(model.DraftId, out var id) || !_draftStore.TryGet(id, out var draft) || draft == null)
        {
            return NotFound();
        }

        // Writes the posted values into the matching template links before importing.
        ApplyParameterValues(draft.Package, model.Parameters);

        return await ExecuteImport(id, draft);
    }

    private async Task<IActionResult> ExecuteImport(Guid id, ImportDraft draft)
    {
        // The draft is dropped before the import runs, so a second post with the same id gets 404.
        // If Import throws, the exception leaves this method and the draft is already gone.
        _draftStore.Remove(id);

        await ImportPackage(draft);

        return Redirect("~/");
    }

    private async Task ImportPackage(ImportDraft draft)
    {
        await _service.Import(draft.Package, draft.Owner, draft.Options, draft.UserId);
    }

    /// <summary>
    /// Every item starts ticked. Fragment templates come both from the package's standalone list
    /// and from links inside credential templates, then are de-duplicated by Id keeping the first.
    /// For example, a standalone F1 plus a link to F1 yields one F1 row, taken from the standalone
    /// list.
    /// </summary>
    private ImportReviewViewModel CreateReviewViewModel(Guid id, ImportDraft draft)
    {
        return new ImportReviewViewModel
        {
            DraftId = id.ToString(),
            Options = draft.Options,
            ProductionSets = draft.Package.Content.ProductionSets?
                .Select(x => new ImportReviewItemViewModel
                {
                    Id = x.Id,
                    Name = x.Name,
                    Selected = true,
                })
                .ToList() ?? [],
            CredentialTemplates = draft.Package.Content.CredentialTemplates?
                .Select(x => new ImportReviewItemViewModel
                {
                    Id = x.Id,
                    Name = x.Name,
                    Selected = true,
                })
                .ToList() ?? [],
            FragmentTemplates = (draft.Package.Content.FragmentTemplates ?? Array.Empty<CredentialFragmentTemplate>())
                .Concat(draft.Package.Content.CredentialTemplates?
                    .SelectMany(x => x.FragmentTemplates ?? [])
                    .Where(x => x.FragmentTemplate != null)
                    .Select(x => x.FragmentTemplate!) ?? Array.Empty<CredentialFragmentTemplate>())
                .GroupBy(x => x.Id)
                .Select(x => x.First())
                .Select(x => new ImportReviewItemViewModel
                {
                    Id = x.Id,
                    Name = x.Name,
                    Selected = true,
                })
                .ToList(),
            Keys = draft.Package.Content.Keys?
                .Select(x => new ImportReviewItemViewModel
                {
                    Id = x.Id,
                    Name = x.Name,
                    Selected = true,
                })
                .ToList() ?? [],
        };
    }

    /// <summary>
    /// Emits one row per effective parameter of every link whose fragment template is loaded. Each
    /// row carries the credential template, fragment template and parameter ids so
    /// ApplyParameterValues can route the edited value back to the same link.
    /// </summary>
    private ImportCustomizationViewModel CreateCustomizationViewModel(Guid id, ImportDraft draft)
    {
        var parameters = new List<ImportParameterViewModel>();

        foreach (var template in draft.Package.Content.CredentialTemplates ?? Array.Empty<Core.Models.CredentialTemplate>())
        {
            foreach (var link in template.FragmentTemplates?.Where(x => x.FragmentTemplate != null) ?? Array.Empty<CredentialTemplateFragmentTemplate>())
            {
                parameters.AddRange(link.EffectiveParameters.Select(parameter => new ImportParameterViewModel
                {
                    CredentialTemplateId = template.Id,
                    FragmentTemplateId = link.FragmentTemplateId,
                    ParameterId = parameter.Id,
                    CredentialTemplateName = template.Name,
                    FragmentTemplateName = link.FragmentTemplate!.Name,
                    Name = parameter.Name,
                    Description = parameter.Description,
                    Value = parameter.Value
                }));
            }
        }

        return new ImportCustomizationViewModel
        {
            DraftId = id.ToString(),
            Parameters = parameters
        };
    }

    /// <summary>
    /// Looks at the fragment template's own Parameters count, not the link's effective parameters.
    /// The == true comparison turns a null credential template list into false.
    /// </summary>
    private static bool HasCustomizableParameters(ProjectPackage package)
    {
        return package.Content.CredentialTemplates?
            .SelectMany(x => x.FragmentTemplates ?? [])
            .Any(x => x.FragmentTemplate?.Parameters.Count > 0) == true;
    }

    private static void ApplySelection(ProjectPackage package, ImportReviewViewModel model)
    {
        // Only ticked ids survive; a collection that is null in the package stays null.
        var selected = new HashSet<Guid>(model.ProductionSets.Where(x => x.Selected).Select(x => x.Id));
        package.Content.ProductionSets = package.Content.ProductionSets?.Where(x => selected.Contains(x.Id)).ToArray();

        selected = new HashSet<Guid>(model.Keys.Where(x => x.Selected).Select(x => x.Id));
        package.Content.Keys = package.Content.Keys?.Where(x => selected.Contains(x.Id)).ToArray();

        selected = new HashSet<Guid>(model.FragmentTemplates.Where(x => x.Selected).Select(x => x.Id));
        package.Content.FragmentTemplates = package.Content.FragmentTemplates?
            .Where(x => selected.Contains(x.Id))
            .ToArray();

        // Links are pruned against the ticked fragment templates from the review list before
        // credential templates are filtered. For example, if template T links F1 and F2 and the
        // user unticks F2, T keeps only its F1 link even though F2 may still exist elsewhere. A
        // null link list becomes empty.
        selected = new HashSet<Guid>(model.CredentialTemplates.Where(x => x.Selected).Select(x => x.Id));
        if (package.Content.CredentialTemplates != null)
        {
            foreach (var credentialTemplate in package.Content.CredentialTemplates)
            {
                credentialTemplate.FragmentTemplates = credentialTemplate.FragmentTemplates?
                        .Where(x => model.FragmentTemplates.Any(f => f.Selected && f.Id == x.FragmentTemplateId))
                        .ToList()
                    ?? [];
            }

            package.Content.CredentialTemplates = package.Content.CredentialTemplates
                .Where(x => selected.Contains(x.Id))
                .ToArray();
        }
    }

    private static void ApplyParameterValues(ProjectPackage package, IEnumerable<ImportParameterViewModel> values)
    {
        // Grouping by credential template and fragment template pair gives each link a single
        // SetParameters call with all of its posted values.
        foreach (var group in values.GroupBy(x => new { x.CredentialTemplateId, x.FragmentTemplateId }))
        {
            var template = package.Content.CredentialTemplates?.FirstOrDefault(x => x.Id == group.Key.CredentialTemplateId);
            var link = template?.FragmentTemplates?.FirstOrDefault(x => x.FragmentTemplateId == group.Key.FragmentTemplateId);
            // Rows whose template or link is missing, or whose link has no loaded fragment
            // template, are skipped silently.
            if (link?.FragmentTemplate == null)
            {
                continue;
            }

            // Passes the posted values together with the fragment template's declared parameters;
            // how the two are merged is decided by SetParameters.
            link.SetParameters(group.Select(x => new CredentialFragmentTemplateParameter
            {
                Id = x.ParameterId,
                Name = x.Name,
                Description = x.Description,
                Value = x.Value
            }), link.FragmentTemplate.Parameters);
        }
    }

    /// <summary>
    /// Returns the projects of the named repository as a JSON array, passing the optional filter
    /// through. An unknown repository name gives 404.
    /// </summary>
    public async Task<IActionResult> GetProjects(string repository, string? filter = null)
    {
        var repo = _repositoryFactory.Create(repository);
        if (repo == null)
            return NotFound();

        var data = await repo.GetAll(filter);
        return Json(data.ToArray());
    }
}
