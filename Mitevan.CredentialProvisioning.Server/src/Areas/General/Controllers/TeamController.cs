using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Areas.General.Controllers;

using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.Areas.General.ViewModels;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// TeamController Class
/// Used for the Team database model
/// </summary>
[Area("General")]
[Authorize(Roles = "TemplateManager")]
public class TeamController : Controller
{
    protected readonly ILogger<TeamController> _logger;
    protected readonly IAuthorizationService _authorizationService;
    /// <summary>
    /// Optional. When it is null, AddMember resolves usernames through ASP.NET Identity; otherwise
    /// the entered username is stored as the user id.
    /// </summary>
    protected readonly IAuthenticationBackendService? _authBackendService;
    protected readonly ITeamService _service;
    protected readonly UserManager<ApplicationUser> _userManager;

    /// <summary>
    /// Configures the controller
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="authorizationService"></param>
    /// <param name="userManager"></param>
    /// <param name="service"></param>
    /// <param name="authBackendService"></param>
    public TeamController(ILogger<TeamController> logger, IAuthorizationService authorizationService, UserManager<ApplicationUser> userManager, ITeamService service, IAuthenticationBackendService? authBackendService = null)
    {
        _logger = logger;
        _authorizationService = authorizationService;
        _authBackendService = authBackendService;
        _service = service;
        _userManager = userManager;
    }

    /// <summary>
    /// GET: Home
    /// Returns a view of all records with the ability to search by pattern and order alphabetically
    /// </summary>
    /// <param name="sortOrder"></param>
    /// <param name="currentFilter"></param>
    /// <param name="searchString"></param>
    /// <param name="pageNumber"></param>
    /// <returns></returns>
    public ActionResult Index(string sortOrder, string currentFilter, string searchString, int? pageNumber, int? pageSize)
    {
        // The list shows each team's member count.
        IEnumerable<Team> teams = _service.GetAll(_userManager.GetUserId(HttpContext.User)).AsQueryable().Include(t => t.TeamMembers);

        ViewData["Avatar"] = "protect";
        ViewData["CurrentSort"] = sortOrder;
        // Clicking the Name header toggles the sort: "Name" becomes "Name_desc", and anything else
        // becomes "Name".
        ViewData["NameSortParm"] = sortOrder == "Name" ? "Name_desc" : "Name";
        // A new search always starts on page 1. Without a new search, the filter carried in
        // currentFilter keeps paging and sorting inside the same result set.
        if (searchString != null)
        {
            pageNumber = 1;
        }
        else
        {
            searchString = currentFilter;
        }
        ViewData["CurrentFilter"] = searchString;
        if (!String.IsNullOrEmpty(searchString))
        {
            teams = teams.Where(s => s.Name.Contains(searchString));
        }

        switch (sortOrder)
        {
            case "Name_desc":
                teams = teams.OrderByDescending(s => s.Name);
                break;
            case "Name":
                teams = teams.OrderBy(s => s.Name);
                break;
            // An unknown or empty sortOrder applies no ordering, so page contents follow the order
            // GetAll yields.
            default:
                break;
        }

        // With 25 matching teams and the default size of 10, page 3 holds 5 teams.
        pageSize ??= 10;
        ViewData["PageSize"] = pageSize;

        return View(IndexList<Team>.Create(teams, pageNumber ?? 1, pageSize.Value));
    }

    /// <summary>
    /// GET: Details
    /// Returns a view of the selected record
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<IActionResult> Details(Guid id)
    {
        var team = await _service.Get(id);
        if (team == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Read);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return View(team);
    }

    /// <summary>
    /// GET: Create
    /// Returns an empty 'Create' model
    /// </summary>
    /// <returns></returns>
    public ActionResult Create()
    {
        return View();
    }

    public ActionResult CreateModal()
    {
        return PartialView("_CreateModal");
    }

    /// <summary>
    /// POST: Create
    /// Attempts to write a new record to database
    /// </summary>
    /// <param name="team"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create([Bind("Name")] Team team)
    {
        // The catch re-renders the empty Create view, so the entered name is not shown again.
        try
        {
            //Assign current user as the first team member with all permissions
            team.TeamMembers.Add(new TeamMember
            {
                UserId = _userManager.GetUserId(HttpContext.User),
                Permission = Permissions.Owner
            });

            //Check for authorization to write
            var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Create);
            // This check runs after the creator has been added as Owner, so it sees the team with
            // its first member already present.
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            var id = await _service.Create(team);

            this.SetToast("ToastCreated");

            return RedirectToAction("Details", new { id });
        }
        catch (Exception)
        {
            //An error occurred, return to view stating there's an error
            return View();
        }
    }

    /// <summary>
    /// GET: Edit
    /// Returns a view of the selected record
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<IActionResult> Edit(Guid id)
    {
        var team = await _service.Get(id);
        if (team == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return View(team);
    }

    /// <summary>
    /// POST: Edit
    /// Attempts to write and update to an existing record in the database
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> EditPost(Guid id)
    {
        var team = await _service.Get(id);
        if (team == null)
        {
            return NotFound();
        }

        // The empty prefix binds form fields by their plain names. Only Name is copied onto the
        // loaded team; every other field keeps its stored value.
        var success = await TryUpdateModelAsync<Team>(
            team,
            "",
            c => c.Name);
        if (success)
        {
            // Authorization runs on the edited team but before Update. A forbidden edit only
            // changes the in-memory copy and is never saved.
            var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Update);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            await _service.Update(team);

            this.SetToast("ToastSaved");

            return RedirectToAction("Details", new { id });
        }

        //If UpdateModel failed, return the same view so the User can modify the input
        return RedirectToAction("Edit", new { id });


    }

    /// <summary>
    /// GET: Delete
    /// Returns a view of the selected record
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<IActionResult> Delete(Guid id)
    {
        var team = await _service.Get(id);
        if (team == null)
        {
            return NotFound();
        }
        var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Delete);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }
        return View(team);
    }

    /// <summary>
    /// POST: Delete
    /// Attempts to delete an existing record in database
    /// </summary>
    /// <param name="id"></param>
    /// <param name="collection"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(Guid id, IFormCollection collection)
    {
        try
        {
            var team = await _service.Get(id);
            if (team == null)
            {
                return NotFound();
            }

            var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Delete);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            await _service.Delete(id);

            this.SetToast("ToastDeleted");

            return RedirectToAction("Index");
        }
        catch (Exception)
        {
            //An error occurred, return to view stating there's an error
            return View();
        }
    }

    /// <summary>
    /// POST: DeleteSelected
    /// Attempts to delete selected records in database
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteSelected(Guid[] ids)
    {

        // Distinct stops a repeated id from being fetched and deleted twice. Missing or forbidden
        // teams are skipped without any message.
        foreach (var id in ids.Distinct())
        {
            //Check if record exists
            var team = await _service.Get(id);
            if (team == null)
            {
                continue;
            }

            //Check for authorization to delete
            var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Delete);
            if (!authorizationResult.Succeeded)
            {
                continue;
            }

            // The first failure ends the loop. Teams deleted before it stay deleted, and later ids
            // are not attempted. An empty array deletes nothing and just returns to Index.
            try
            {
                await _service.Delete(id);
                this.SetToast("ToastDeleted");
            }
            catch (Exception ex)
            {
                //An error occurred, return to index to prevent further errors.
                _logger.LogWarning(ex, "Bulk deletion stopped on team {Id}.", id);
                this.SetWarningToast("ToastNotAllDeleted");
                break;
            }

        }

        return RedirectToAction("Index");
    }

    /// <summary>
    /// GET: AddMember
    /// Returns an empty 'AddMember' model
    /// </summary>
    /// <returns></returns>
    public async Task<IActionResult> AddMember(Guid id)
    {
        var team = await _service.Get(id);
        if (team == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return View(new TeamMemberViewModel
        {
            TeamId = team.Id
        });
    }

    public async Task<IActionResult> AddMemberModal(Guid id)
    {
        var team = await _service.Get(id);
        if (team == null)
        {
            return NotFound();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return PartialView("_AddMemberModal", new TeamMemberViewModel
        {
            TeamId = team.Id
        });
    }

    /// <summary>
    /// POST: AddMember
    /// Attempts to add a new user to an existing team
    /// </summary>
    /// <param name="id"></param>
    /// <param name="model"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AddMember(Guid id, [Bind("Username,Permission")] TeamMemberViewModel model)
    {
        //Check if record exists
        var team = await _service.Get(id);
        if (team == null)
        {
            return NotFound();
        }

        // An omitted permission defaults to Read before validation, so only a supplied value can
        // be rejected.
        if (string.IsNullOrEmpty(model.Permission))
        {
            model.Permission = Permissions.Read;
        }

        // Input is validated before authorization, so malformed requests get 400 even from users
        // without update rights.
        if (string.IsNullOrEmpty(model.Username) || !Permissions.IsValid(model.Permission))
        {
            return BadRequest();
        }

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        string? userId = null;
        if (_authBackendService == null)
        {
            var user = await _userManager.FindByNameAsync(model.Username);
            if (user != null)
            {
                userId = user.Id.ToString();
            }
        }
        else
        {
            // With a backend service, the username is not looked up here; the text is stored as
            // the member's UserId.
            userId = model.Username;
        }
        if (!string.IsNullOrEmpty(userId))
        {
            // if user is already a member, return an error
            if (!team.TeamMembers.Any(t => t.UserId == userId))
            {
                await _service.AddMember(new TeamMember
                {
                    TeamId = team.Id,
                    UserId = userId,
                    Permission = model.Permission
                });

                this.SetToast("ToastAdded");

                return RedirectToAction(nameof(Details), new { id });
            }
            else
            {
                ModelState.AddModelError("Username", "The user is already a member of this team.");
            }
        }
        else
        {
            ModelState.AddModelError("Username", "The user cannot be found.");
        }

        // TeamId is excluded from Bind, so it is restored from the route before the view is
        // re-rendered.
        model.TeamId = id;

        return View(model);
    }

    /// <summary>
    /// GET: GetUsernames
    /// Returns user suggestions
    /// </summary>
    /// <param name="term"></param>
    /// <returns></returns>
    [HttpGet]
    public async Task<IActionResult> GetUsernames(string term)
    {
        // A null or whitespace-only term returns an empty list without querying users.
        term = term?.Trim() ?? string.Empty;

        if (string.IsNullOrEmpty(term))
        {
            return Json(Array.Empty<string>());
        }

        //Admins can view all usernames
        var isAdmin = User.IsInRole("Administrator");

        var allUsers = _userManager.Users;

        if (isAdmin)
        {
            // Administrators get at most 10 matches from all users. Task.FromResult only wraps a
            // query that runs synchronously.
            var usernames = await Task.FromResult(allUsers
                .Where(u => u.UserName != null && u.UserName.Contains(term))
                .Select(u => u.UserName)
                .Distinct()
                .Take(10)
                .ToArray()
            );

            return Json(usernames);
        }

        // Non-administrators only see usernames of people who already share a team with them,
        // capped at 50.
        var userId = _userManager.GetUserId(HttpContext.User);
        var teams = _service.GetAll(userId).ToList();

        var memberIds = teams
            .SelectMany(t => t.TeamMembers)
            .Select(m => m.UserId)
            .Distinct()
            .ToList();

        // A user who belongs to no team has no one to suggest.
        if (!memberIds.Any())
        {
            return Json(Array.Empty<string>());
        }

        var teamMemberUsernames = await Task.FromResult(allUsers
            .Where(u => memberIds.Contains(u.Id) && u.UserName != null && u.UserName.Contains(term))
            .Select(u => u.UserName)
            .Distinct()
            .Take(50)
            .ToArray()
        );

        return Json(teamMemberUsernames);
    }

    /// <summary>
    /// GET: DeleteMember
    /// Returns a view of the selected record
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<IActionResult> DeleteMember(Guid id)
    {
        //Check if record exists
        var member = await _service.GetMember(id);
        if (member == null)
        {
            return NotFound();
        }

        var team = await _service.Get(member.TeamId);
        if (team == null)
        {
            return NotFound();
        }

        //Check for authorization to write
        var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Update);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return View(member);
    }

    /// <summary>
    /// POST: DeleteMember
    /// Attempts to delete an existing team member in database
    /// </summary>
    /// <param name="id"></param>
    /// <param name="collection"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteMember(Guid id, IFormCollection collection)
    {
        try
        {
            var member = await _service.GetMember(id);
            if (member == null)
            {
                return NotFound();
            }

            var team = await _service.Get(member.TeamId);
            if (team == null)
            {
                return NotFound();
            }

            //Check for authorization to delete
            var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Update);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            await _service.DeleteMember(id);

            this.SetToast("ToastRemoved");

            return RedirectToAction("Details", new { id = member.TeamId });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Cannot delete team member.");

            // On failure the confirmation page is shown again for the same member id.
            return RedirectToAction("DeleteMember", new { id });
        }
    }

    /// <summary>
    /// GET: Clone
    /// Returns an empty 'Create' model, prepopulated with clone's data
    /// </summary>
    /// <param name="id">Guid of the source object</param>
    /// <returns></returns>
    public async Task<IActionResult> Clone(Guid id)
    {
        Team? team = await _service.Get(id);

        if (team == null)
        {
            return NotFound();
        }

        // Showing the clone form requires Read on the source and Create rights, as the POST does.
        var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Read);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Create);
        if (!authorizationResult.Succeeded)
        {
            return new ForbidResult();
        }

        return View(team);
    }

    /// <summary>
    /// POST: Clone
    /// Attempts to clone an existing record
    /// </summary>
    /// <param name="id"></param>
    /// <param name="collection"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Clone(Guid id, IFormCollection collection)
    {
        ArgumentNullException.ThrowIfNull(collection, nameof(collection));

        Team? team = null;

        try
        {
            team = await _service.Get(id);
            if (team == null)
            {
                return NotFound();
            }

            // Both Read on the source and Create are required before anything is copied.
            var authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Read);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            authorizationResult = await _authorizationService.AuthorizeAsync(User, team, Operations.Create);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            Guid? cloneId = await _service.Clone(id);

            this.SetToast("ToastCloned");

            // After cloning, the user lands on the copy's Edit page so it can be renamed.
            return Redirect(Url.Action("Edit", new { id = cloneId })!);
        }
        catch
        {
            // team is still null here if Get itself threw.
            return View(team);
        }
    }
}
