using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Options;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Helpers;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.Controllers;

using Credential = Mitevan.CredentialProvisioning.Core.Models.Credential;

/// <summary>
/// Credentials of the signed-in user's teams, listed per production set: filters, paging, creation,
/// details, deletion and the CSV export and import. Each credential is authorized against its
/// owning team.
/// </summary>
[Area("Credential")]
[Authorize]
public class CredentialController : Controller
{
    /// <summary>
    /// The column of the credential's own name in a CSV file and in the import mapping.
    /// </summary>
    public const string NameField = "Name";

    protected readonly ILogger<CredentialController> _logger;
    protected readonly IAuthorizationService _authorizationService;
    protected readonly ICredentialService _service;
    protected readonly IProductionSetService _productionSetService;
    protected readonly ICredentialTemplateService _templateService;
    protected readonly ICredentialFragmentTemplateService _fragmentTemplateService;
    protected readonly IProductionRecordService _recordService;
    protected readonly ITeamService _teamService;
    protected readonly UserManager<ApplicationUser> _userManager;
    protected readonly IOptions<UploadSettings> _uploadSettings;

    public CredentialController(ILogger<CredentialController> logger,
        IAuthorizationService authorizationService,
        UserManager<ApplicationUser> userManager,
        ICredentialService service,
        IProductionSetService productionSetService,
        ICredentialTemplateService templateService,
        ICredentialFragmentTemplateService fragmentTemplateService,
        IProductionRecordService recordService,
        ITeamService teamService,
        IOptions<UploadSettings> uploadSettings)
    {
        _logger = logger;
        _authorizationService = authorizationService;
        _userManager = userManager;
        _service = service;
        _productionSetService = productionSetService;
        _templateService = templateService;
        _fragmentTemplateService = fragmentTemplateService;
        _recordService = recordService;
        _teamService = teamService;
        _uploadSettings = uploadSettings;
    }

    /// <summary>
    /// The credentials of the user's teams (of one production set when given) with the filters of
    /// the list applied, in the order asked for.
    /// </summary>
    protected IQueryable<Credential> Filter(Guid? productionSet, string? stateFilter, string? searchString,
        DateTime? creationDateAfter, DateTime? creationDateBefore, DateTime? lastUpdateAfter, DateTime? lastUpdateBefore, string? sortOrder)
    {
        var credentials = _service.GetAll(_userManager.GetUserId(User)!, withProductionSets: false, withData: true, withLocks: false).AsQueryable();

        if (productionSet.HasValue)
        {
            credentials = credentials.Where(c => c.ProductionSets.Any(p => p.Id == productionSet.Value));
        }
        // A state is given by any of its names ("Produced" and "Completed" are one state); an
        // unknown name filters nothing.
        if (!string.IsNullOrEmpty(stateFilter) && Enum.TryParse<ProvisioningState>(stateFilter, true, out var state))
        {
            credentials = credentials.Where(c => c.State == state);
        }
        if (!string.IsNullOrEmpty(searchString))
        {
            credentials = credentials.Where(c => c.Name.Contains(searchString) || c.Data.Any(d => d.Value != null && d.Value.Contains(searchString)));
        }
        // The dates are days: "before" includes the whole day given.
        if (creationDateAfter.HasValue)
            credentials = credentials.Where(c => c.CreationDate >= creationDateAfter.Value.Date);
        if (creationDateBefore.HasValue)
            credentials = credentials.Where(c => c.CreationDate < creationDateBefore.Value.Date.AddDays(1));
        if (lastUpdateAfter.HasValue)
            credentials = credentials.Where(c => c.LastUpdate >= lastUpdateAfter.Value.Date);
        if (lastUpdateBefore.HasValue)
            credentials = credentials.Where(c => c.LastUpdate < lastUpdateBefore.Value.Date.AddDays(1));

        return sortOrder switch
        {
            "State" => credentials.OrderBy(c => c.State).ThenByDescending(c => c.CreationDate),
            "State_desc" => credentials.OrderByDescending(c => c.State).ThenByDescending(c => c.CreationDate),
            "CreationDate" => credentials.OrderBy(c => c.CreationDate),
            "LastUpdate" => credentials.OrderBy(c => c.LastUpdate),
            "LastUpdate_desc" => credentials.OrderByDescending(c => c.LastUpdate),
            _ => credentials.OrderByDescending(c => c.CreationDate),
        };
    }

    // GET: Credential/Index?productionSet=...
    public async Task<IActionResult> Index(Guid? productionSet, Guid? id, string? stateFilter, string? searchString,
        DateTime? creationDateAfter, DateTime? creationDateBefore, DateTime? lastUpdateAfter, DateTime? lastUpdateBefore,
        string? sortOrder, int? pageSize, int? pageIndex)
    {
        // The production set's page links here with its id as the route id.
        productionSet ??= id;
        if (productionSet.HasValue)
        {
            var prodset = await _productionSetService.Get(productionSet.Value);
            if (prodset == null)
            {
                return NotFound();
            }
            if (!(await _authorizationService.AuthorizeAsync(User, prodset, Operations.Read)).Succeeded)
            {
                return new ForbidResult();
            }
            ViewData["ProductionSetName"] = prodset.Name;
            ViewData["ProductionSetLocked"] = prodset.Locked;
        }

        ViewData["Avatar"] = "credentials";
        ViewData["ProductionSet"] = productionSet;
        ViewData["CurrentSort"] = sortOrder;
        // Each column's link gives the order it would sort by next: ascending first, then
        // descending; the creation date, sorted newest first by default, the other way round.
        ViewData["StateSortParam"] = sortOrder == "State" ? "State_desc" : "State";
        ViewData["CreationDateSortParam"] = string.IsNullOrEmpty(sortOrder) || sortOrder == "CreationDate_desc" ? "CreationDate" : "CreationDate_desc";
        ViewData["LastUpdateSortParam"] = sortOrder == "LastUpdate" ? "LastUpdate_desc" : "LastUpdate";

        pageSize = pageSize is > 0 ? pageSize : 10;
        pageIndex = pageIndex is > 0 ? pageIndex : 1;
        var credentials = Filter(productionSet, stateFilter, searchString, creationDateAfter, creationDateBefore, lastUpdateAfter, lastUpdateBefore, sortOrder);

        var model = IndexList<Credential>.Create(credentials, pageIndex.Value, pageSize.Value);
        model.StateFilter = stateFilter;
        model.SearchString = searchString;
        model.CreationDateAfter = creationDateAfter;
        model.CreationDateBefore = creationDateBefore;
        model.LastUpdateAfter = lastUpdateAfter;
        model.LastUpdateBefore = lastUpdateBefore;
        ViewData["ImportFields"] = await GetImportFields(productionSet);

        return View(model);
    }

    /// <summary>
    /// Data fields a CSV file may fill: those of the production set's default credential template.
    /// </summary>
    protected async Task<List<CredentialDataField>> GetImportFields(Guid? productionSet)
    {
        if (productionSet.HasValue && await _productionSetService.Get(productionSet.Value) is { DefaultCredentialTemplateId: Guid templateId })
        {
            var template = await _templateService.Get(templateId, withFragments: false, withDataFields: true, withDataProviders: false, withFieldLinks: false, withOwner: false);
            if (template != null)
            {
                return template.DataFields.OrderBy(f => f.Name).ToList();
            }
        }

        return new List<CredentialDataField>();
    }

    protected CredentialViewModel FillLists(CredentialViewModel model)
    {
        var userId = _userManager.GetUserId(User)!;
        model.Teams = new SelectList(_teamService.GetAll(userId).ToList(), "Id", "Name", model.Owner);
        model.CredentialTemplates = new SelectList(_templateService.GetAll(userId).ToList(), "Id", "Name", model.CredentialTemplate);
        return model;
    }

    // GET: Credential/Create
    public async Task<IActionResult> Create(Guid? productionSet)
    {
        ViewData["ProductionSet"] = productionSet;
        var model = new CredentialViewModel
        {
            Name = string.Empty,
            Teams = null!,
            CredentialTemplates = null!
        };
        // A credential created from a production set starts with the set's team and template.
        if (productionSet.HasValue && await _productionSetService.Get(productionSet.Value) is ProductionSet prodset)
        {
            model.Owner = prodset.OwnerId;
            model.CredentialTemplate = prodset.DefaultCredentialTemplateId;
        }

        return View(FillLists(model));
    }

    // POST: Credential/Create
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(CredentialViewModel model, Guid? productionSet)
    {
        ViewData["ProductionSet"] = productionSet;
        ModelState.Remove(nameof(CredentialViewModel.Teams));
        ModelState.Remove(nameof(CredentialViewModel.CredentialTemplates));
        if (string.IsNullOrWhiteSpace(model.Name))
        {
            ModelState.AddModelError(nameof(CredentialViewModel.Name), "The credential requires a name.");
        }
        if (model.Owner == null || model.Owner == Guid.Empty)
        {
            ModelState.AddModelError(nameof(CredentialViewModel.Owner), "The credential requires a team's owner.");
        }
        if (!ModelState.IsValid)
        {
            return View(FillLists(model));
        }

        ProductionSet? prodset = null;
        if (productionSet.HasValue)
        {
            prodset = await _productionSetService.Get(productionSet.Value);
            if (prodset == null)
            {
                return NotFound();
            }
            if (!(await _authorizationService.AuthorizeAsync(User, prodset, Operations.Update)).Succeeded)
            {
                return new ForbidResult();
            }
            if (prodset.Locked)
            {
                ModelState.AddModelError(string.Empty, "The production set is locked.");
                return View(FillLists(model));
            }
        }

        var credential = new Credential
        {
            Name = model.Name,
            OwnerId = model.Owner!.Value,
            CredentialTemplateId = model.CredentialTemplate,
            State = ProvisioningState.Queued
        };
        if (!(await _authorizationService.AuthorizeAsync(User, credential, Operations.Create)).Succeeded)
        {
            return new ForbidResult();
        }

        var id = await _service.Create(credential);
        if (prodset != null)
        {
            await _productionSetService.AddCredential(prodset.Id, id);
        }
        await Record(ProductionRecordAction.Created, credential, $"Credential `{credential.Name}` created.");

        this.SetToast("ToastCreated");
        return RedirectToAction(nameof(Details), new { id, productionSet });
    }

    // GET: Credential/Details/5
    public async Task<IActionResult> Details(Guid id, Guid? productionSet)
    {
        var credential = await _service.Get(id, withProductionSets: true, withData: true, withLocks: true);
        if (credential == null)
        {
            return NotFound();
        }
        if (!(await _authorizationService.AuthorizeAsync(User, credential, Operations.Read)).Succeeded)
        {
            return new ForbidResult();
        }

        ViewData["ProductionSet"] = productionSet;
        ViewData["Data"] = credential.Data
            .OrderBy(d => d.DataField?.Name)
            .Select(d => new CredentialDataValueViewModel
            {
                Id = d.Id,
                LastUpdate = d.LastUpdate,
                Name = d.DataField?.Name ?? string.Empty,
                Value = d.Value ?? string.Empty,
                DataType = d.DataField?.DataType,
                OverrideRendering = d.DataField?.OverrideRendering,
                CredentialId = credential.Id
            })
            .ToList();

        // The fragment templates behind the credential's fragments, each once.
        var fragmentTemplates = new List<CredentialFragmentTemplate>();
        foreach (var templateId in credential.Fragments.Select(f => f.FragmentTemplateLink?.FragmentTemplateId).OfType<Guid>().Distinct())
        {
            if (await _fragmentTemplateService.Get(templateId) is CredentialFragmentTemplate template)
            {
                fragmentTemplates.Add(template);
            }
        }

        return View(new CredentialFragmentViewModel
        {
            Credential = credential,
            FragmentTemplates = fragmentTemplates
        });
    }

    /// <summary>
    /// An image of a credential's data kept as a file: referenceType "upload" names a file under the
    /// upload folder (Upload:Path), given relative to it.
    /// </summary>
    public IActionResult GetImage(string referenceType, string reference)
    {
        var root = _uploadSettings.Value?.Path;
        if (!string.Equals(referenceType, "upload", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(root) || string.IsNullOrEmpty(reference))
        {
            return NotFound();
        }

        var rootPath = Path.GetFullPath(root);
        var path = Path.GetFullPath(Path.Combine(rootPath, reference));
        // The reference stays inside the upload folder.
        if (!path.StartsWith(rootPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !System.IO.File.Exists(path))
        {
            return NotFound();
        }

        var bytes = System.IO.File.ReadAllBytes(path);
        return File(bytes, WorkerCredentialBase.DetectMimeTypeFromBytes(bytes) ?? "application/octet-stream");
    }

    // GET: Credential/Delete/5
    [Authorize(Roles = HelperConstant.CredentialManagementRole)]
    public async Task<IActionResult> Delete(Guid id, Guid? productionSet)
    {
        var credential = await _service.Get(id);
        if (credential == null)
        {
            return NotFound();
        }
        if (!(await _authorizationService.AuthorizeAsync(User, credential, Operations.Delete)).Succeeded)
        {
            return new ForbidResult();
        }

        ViewData["ProductionSet"] = productionSet;
        return View(credential);
    }

    // POST: Credential/Delete/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    [ActionName(nameof(Delete))]
    [Authorize(Roles = HelperConstant.CredentialManagementRole)]
    public async Task<IActionResult> DeleteConfirmed(Guid id, Guid? productionSet)
    {
        var credential = await _service.Get(id);
        if (credential == null)
        {
            return NotFound();
        }
        if (!(await _authorizationService.AuthorizeAsync(User, credential, Operations.Delete)).Succeeded)
        {
            return new ForbidResult();
        }

        await _service.Delete(id);
        await Record(ProductionRecordAction.Delete, credential, $"Credential `{credential.Name}` deleted.");

        this.SetToast("ToastDeleted");
        return RedirectToAction(nameof(Index), new { productionSet });
    }

    /// <summary>
    /// Deletes the credentials of the listed page (filters, search, order, page size and index as
    /// listed). Credentials the user may not delete are left; the first failure stops the deletion.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    [Authorize(Roles = HelperConstant.CredentialManagementRole)]
    public async Task<IActionResult> DeleteAll(Guid? productionSet, string? stateFilter, string? searchString,
        DateTime? creationDateAfter, DateTime? creationDateBefore, DateTime? lastUpdateAfter, DateTime? lastUpdateBefore,
        string? sortOrder, int? pageSize, int? pageIndex)
    {
        var ids = IndexList<Credential>.Create(Filter(productionSet, stateFilter, searchString, creationDateAfter, creationDateBefore, lastUpdateAfter, lastUpdateBefore, sortOrder),
                pageIndex is > 0 ? pageIndex.Value : 1, pageSize is > 0 ? pageSize.Value : 10)
            .Items.Select(c => c.Id)
            .ToList();

        this.SetToast("ToastDeleted");
        foreach (var id in ids)
        {
            var credential = await _service.Get(id);
            if (credential == null || !(await _authorizationService.AuthorizeAsync(User, credential, Operations.Delete)).Succeeded)
            {
                this.SetWarningToast("ToastNotAllDeleted");
                continue;
            }

            try
            {
                await _service.Delete(id);
                await Record(ProductionRecordAction.Delete, credential, $"Credential `{credential.Name}` deleted.");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Bulk deletion stopped on credential {Id}.", id);
                this.SetWarningToast("ToastNotAllDeleted");
                break;
            }
        }

        return RedirectToAction(nameof(Index), new { productionSet, stateFilter, pageSize });
    }

    /// <summary>
    /// The listed credentials as a CSV file: a Name column, then one column per data field (the
    /// production set's import fields first). With no credential it is the template of an import.
    /// </summary>
    public async Task<IActionResult> ExportCsv(Guid? productionSet, string? stateFilter, string? searchString,
        DateTime? creationDateAfter, DateTime? creationDateBefore, DateTime? lastUpdateAfter, DateTime? lastUpdateBefore,
        string? sortOrder)
    {
        var credentials = Filter(productionSet, stateFilter, searchString, creationDateAfter, creationDateBefore, lastUpdateAfter, lastUpdateBefore, sortOrder).ToList();
        var fields = (await GetImportFields(productionSet)).Select(f => f.Name)
            .Concat(credentials.SelectMany(c => c.Data).Select(d => d.DataField.Name).Distinct().OrderBy(n => n))
            .Distinct()
            .ToList();

        var csv = new StringBuilder();
        csv.AppendLine(string.Join(",", new[] { NameField }.Concat(fields).Select(CsvEscape)));
        foreach (var credential in credentials)
        {
            var values = credential.Data.GroupBy(d => d.DataField.Name).ToDictionary(g => g.Key, g => g.First().Value);
            csv.AppendLine(string.Join(",", new[] { credential.Name }
                .Concat(fields.Select(f => values.TryGetValue(f, out var value) ? value : null))
                .Select(CsvEscape)));
        }

        return File(new UTF8Encoding(true).GetBytes(csv.ToString()), "text/csv", "credentials.csv");
    }

    /// <summary>
    /// The header of an uploaded CSV file (or of the CSV inside a ZIP file), for the mapping of its
    /// columns to the credential fields.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> PreviewCsvMapping(IFormFile? csvFile)
    {
        if (csvFile == null || csvFile.Length == 0)
        {
            return BadRequest();
        }

        try
        {
            using var source = await CsvImportSource.OpenAsync(csvFile.OpenReadStream());
            using var reader = new StreamReader(source.CsvStream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            var header = ReadCsv(reader).FirstOrDefault();
            return Json(header ?? new List<string>());
        }
        catch (InvalidDataException ex)
        {
            return BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Imports a CSV file (or a ZIP file holding one CSV file and the files it names) into a
    /// production set: each row is a credential of the set's team and default template, its columns
    /// mapped to fields by csvColumns[i] -> importFields[i]. With a unique identifier field, a row
    /// whose value of that field matches a credential of the set updates it instead.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    [RequestSizeLimit(256 * 1024 * 1024)]
    [RequestFormLimits(MultipartBodyLengthLimit = 256 * 1024 * 1024)]
    public async Task<IActionResult> ImportCsv(IFormFile? csvFile, string[]? csvColumns, string[]? importFields,
        string? uniqueIdentifierField, Guid? productionSet)
    {
        if (!productionSet.HasValue)
        {
            return BadRequest("The import requires a production set.");
        }
        var prodset = await _productionSetService.Get(productionSet.Value, withCredentials: false, withProdTokens: false, withOwner: true);
        if (prodset == null)
        {
            return NotFound();
        }
        if (!(await _authorizationService.AuthorizeAsync(User, prodset, Operations.Update)).Succeeded)
        {
            return new ForbidResult();
        }
        if (prodset.Locked)
        {
            this.SetWarningToast("ToastProductionSetLocked");
            return RedirectToAction(nameof(Index), new { productionSet });
        }
        if (csvFile == null || csvFile.Length == 0)
        {
            this.SetWarningToast("ToastImportFailed");
            return RedirectToAction(nameof(Index), new { productionSet });
        }

        var fields = (await GetImportFields(productionSet)).ToDictionary(f => f.Name);
        // field -> CSV column; columns left unmapped (empty) and unknown fields are dropped.
        var mapping = new Dictionary<string, string>();
        for (var i = 0; i < Math.Min(csvColumns?.Length ?? 0, importFields?.Length ?? 0); i++)
        {
            if (!string.IsNullOrEmpty(csvColumns![i]) && (importFields![i] == NameField || fields.ContainsKey(importFields[i])))
            {
                mapping[importFields[i]] = csvColumns[i];
            }
        }

        int created = 0, updated = 0;
        try
        {
            using var source = await CsvImportSource.OpenAsync(csvFile.OpenReadStream());
            using var reader = new StreamReader(source.CsvStream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            List<string>? header = null;
            var existing = (await _productionSetService.Get(prodset.Id, withCredentials: true, withProdTokens: false, withOwner: false)).Credentials.Select(c => c.Id).ToHashSet();

            foreach (var row in ReadCsv(reader))
            {
                if (header == null)
                {
                    header = row;
                    // Without a mapping, columns are taken by their names.
                    if (mapping.Count == 0)
                    {
                        foreach (var column in header.Where(h => h == NameField || fields.ContainsKey(h)))
                            mapping[column] = column;
                    }
                    continue;
                }
                if (row.All(string.IsNullOrEmpty))
                {
                    continue;
                }

                string? Value(string field)
                {
                    var index = mapping.TryGetValue(field, out var column) ? header.IndexOf(column) : -1;
                    return index >= 0 && index < row.Count ? row[index] : null;
                }

                Credential? credential = null;
                if (!string.IsNullOrEmpty(uniqueIdentifierField) && Value(uniqueIdentifierField) is string key && key.Length > 0)
                {
                    credential = _service.GetAll(null!, withProductionSets: false, withData: true, withLocks: false)
                        .Where(c => existing.Contains(c.Id))
                        .AsEnumerable()
                        .FirstOrDefault(c => uniqueIdentifierField == NameField
                            ? c.Name == key
                            : c.Data.Any(d => d.DataField.Name == uniqueIdentifierField && d.Value == key));
                }

                if (credential == null)
                {
                    var name = Value(NameField);
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }
                    credential = new Credential
                    {
                        Name = name,
                        OwnerId = prodset.OwnerId,
                        CredentialTemplateId = prodset.DefaultCredentialTemplateId,
                        State = ProvisioningState.Queued
                    };
                    await _service.Create(credential);
                    await _productionSetService.AddCredential(prodset.Id, credential.Id);
                    existing.Add(credential.Id);
                    created++;
                }
                else
                {
                    if (Value(NameField) is string name && name.Length > 0)
                    {
                        credential.Name = name;
                        await _service.Update(credential);
                    }
                    updated++;
                }

                foreach (var field in mapping.Keys.Where(f => f != NameField))
                {
                    var data = _service.GetAllData(credential.Id).FirstOrDefault(d => d.DataField.Name == field);
                    if (data == null)
                    {
                        continue;
                    }
                    var value = Value(field);
                    data.Value = ImportValue(data.DataField, value, source);
                    await _service.UpdateData(data);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "CSV import refused.");
            this.SetWarningToast("ToastImportFailed");
            return RedirectToAction(nameof(Index), new { productionSet });
        }

        await _recordService.CreateAndNotify(new ProductionRecord
        {
            LastUpdate = DateTime.UtcNow,
            Action = ProductionRecordAction.Updated,
            Client = ProductionRecord.WebUI,
            TargetType = "ProductionSet",
            TargetId = prodset.Id,
            Message = $"{created} credentials created and {updated} updated from `{csvFile.FileName}` in Production Set `{prodset.Name}`.",
            UserId = _userManager.GetUserId(User)
        }, prodset.OwnerId);

        this.SetToast("ToastImported");
        return RedirectToAction(nameof(Index), new { productionSet });
    }

    /// <summary>
    /// A CSV value as stored: for a file of the ZIP named by the value, binary fields get its bytes
    /// in hexadecimal, file references a copy under the upload folder.
    /// </summary>
    protected string? ImportValue(CredentialDataField field, string? value, CsvImportSource source)
    {
        if (string.IsNullOrEmpty(value) || (field.DataType != DataFieldType.Binary && field.DataType != DataFieldType.BlobRef))
        {
            return value;
        }
        var bytes = source.ResolveAsset(value);
        if (bytes == null)
        {
            return value;
        }
        if (field.DataType == DataFieldType.Binary)
        {
            return Convert.ToHexString(bytes);
        }

        var root = _uploadSettings.Value?.Path;
        if (string.IsNullOrEmpty(root))
        {
            return value;
        }
        var reference = Path.Combine("credentials", Guid.NewGuid().ToString("N") + Path.GetExtension(value)).Replace('\\', '/');
        var path = Path.Combine(root, reference);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllBytes(path, bytes);
        return reference;
    }

    protected async Task Record(ProductionRecordAction action, Credential credential, string message)
    {
        await _recordService.CreateAndNotify(new ProductionRecord
        {
            LastUpdate = DateTime.UtcNow,
            Action = action,
            Client = ProductionRecord.WebUI,
            TargetType = "Credential",
            TargetId = credential.Id,
            Message = message,
            UserId = _userManager.GetUserId(User)
        }, credential.OwnerId);
    }

    /// <summary>
    /// Records of a comma-separated file: values may be quoted ("" is a quote inside quotes) and
    /// quoted values may hold commas and line breaks.
    /// </summary>
    public static IEnumerable<List<string>> ReadCsv(TextReader reader)
    {
        var record = new List<string>();
        var value = new StringBuilder();
        var quoted = false;
        var any = false;
        int c;
        while ((c = reader.Read()) != -1)
        {
            any = true;
            if (quoted)
            {
                if (c == '"')
                {
                    if (reader.Peek() == '"')
                    {
                        value.Append('"');
                        reader.Read();
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else
                {
                    value.Append((char)c);
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                record.Add(value.ToString());
                value.Clear();
            }
            else if (c == '\r' || c == '\n')
            {
                if (c == '\r' && reader.Peek() == '\n')
                {
                    reader.Read();
                }
                record.Add(value.ToString());
                value.Clear();
                yield return record;
                record = new List<string>();
                any = false;
            }
            else
            {
                value.Append((char)c);
            }
        }
        if (any)
        {
            record.Add(value.ToString());
            yield return record;
        }
    }

    protected static string CsvEscape(string? value)
    {
        value ??= string.Empty;
        return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0
            ? "\"" + value.Replace("\"", "\"\"") + "\""
            : value;
    }
}
