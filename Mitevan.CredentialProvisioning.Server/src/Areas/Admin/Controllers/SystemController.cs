/*
 * Serves the admin area's system pages: a details view of runtime and build facts, a
 * development-only components page, licence registration through MaintenancePlan, and viewing or
 * downloading the log file. The two log actions share GetLogFilePath, which reads the path from
 * configuration. Both check the AllowLogsView feature flag before touching the file. Registration
 * is a GET that prepares a view model and a POST that passes the submitted key and code to the
 * plan.
 */
using Mitevan.CredentialProvisioning.Core.Properties;
using Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels;
using Mitevan.CredentialProvisioning.Server.Controllers;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.ServerHelper;
using Mitevan.SharedServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.Controllers
{
  /// <summary>
  /// The Authorize attribute applies to every action here, so only users in the Administrator role
  /// reach any of them.
  /// </summary>
  [Area("Admin")]
  [Authorize(Roles = "Administrator")]
  public class SystemController : Controller
  {
    protected readonly ILogger<SystemController> _logger;
    protected readonly MaintenancePlan _plan;
    protected readonly UserManager<ApplicationUser> _userManager;
    protected readonly IOptions<FeaturesSettings> _featuresSettings;
    protected readonly IOptions<DatabaseSettings> _databaseSettings;
    protected readonly IConfiguration _configuration;
    protected readonly IWebHostEnvironment _environment;

    public SystemController(
      ILogger<SystemController> logger,
      UserManager<ApplicationUser> userManager,
      MaintenancePlan plan,
      IOptions<FeaturesSettings> featuresSettings,
      IOptions<DatabaseSettings> databaseSettings,
      IConfiguration configuration,
      IWebHostEnvironment environment)
    {
      this._logger = logger;
      this._plan = plan;
      this._userManager = userManager;
      this._featuresSettings = featuresSettings;
      this._databaseSettings = databaseSettings;
      this._configuration = configuration;
      this._environment = environment;
    }

    public ActionResult Details()
    {
      // Reports the file version of the assembly that defines Resources, not necessarily the
      // assembly this controller lives in.
      var fileVersionInformation = FileVersionInfo.GetVersionInfo(typeof(Resources).Assembly.Location);

      return View(new SystemDetailsViewModel()
      {
        SoftwareVersion = fileVersionInformation?.FileVersion,
        ApiVersion = ServerInfoController.API_VERSION,
        RuntimeVersion = Environment.Version.ToString(),
        ProcessorCount = Environment.ProcessorCount,
        MachineName = Environment.MachineName,
        OperatingSystem = Environment.OSVersion.VersionString,
        ProcessId = Environment.ProcessId,
        DatabaseProvider = this._databaseSettings.Value.Provider
      });
    }

    public ActionResult Components()
    {
      // Outside the Development environment the page answers 404, so it looks absent rather than
      // forbidden.
      if (!_environment.IsDevelopment())
      {
        return NotFound();
      }

      return View();
    }

    public ActionResult Register()
    {
      return View(new RegisterViewModel()
      {
        UUID = MaintenancePlan.GetUUID(4)
      });
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult Register(RegisterViewModel model)
    {
      try
      {
        // The second argument is passed as null, and any exception thrown by the plan counts as a
        // failed registration.
        _plan.RegisterPlan(model.LicenseKey, null, model.VerificationCode);
        return Redirect("~/");
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Licence registration failed.");
        // The error is attached to the VerificationCode field so the re-rendered form shows it
        // beside that input, with the submitted values kept.
        ModelState.AddModelError(nameof(RegisterViewModel.VerificationCode), "Licence registration failed.");
        return View(model);
      }
    }

    public ActionResult Logs()
    {
      // When the feature flag is off, the action returns 401 without ever resolving the log path.
      if (!this._featuresSettings.Value.AllowLogsView)
      {
        return Unauthorized();
      }

      var logs = GetLogFilePath();

      // HasLogs is false both when no path is configured and when the configured file does not
      // exist, so the view handles both cases the same way.
      var model = new LogsViewModel() { HasLogs = !string.IsNullOrEmpty(logs) && System.IO.File.Exists(logs) };

      if (model.HasLogs)
      {
        var reverseReader = new ReverseLineReader(logs);
        // At most 150 lines are taken from the reverse reader.
        model.LatestLines = reverseReader.Take(150);
      }
      
      return View(model);
    }

    public IActionResult DownloadLogs()
    {
      if (!this._featuresSettings.Value.AllowLogsView)
      {
        return Unauthorized();
      }

      var logs = GetLogFilePath();

      if (string.IsNullOrWhiteSpace(logs) || !System.IO.File.Exists(logs))
      {
        return NotFound("Log file not found");
      }

      // The attachment header makes browsers save the response under a fixed file name, whatever
      // the log file is called on disk.
      this.Response.Headers.Append("Content-Disposition", $"attachment; filename=\"mitevan-cps.log\"");

      // FileShare.ReadWrite lets the file open while a logger still holds it for writing, and
      // FileStreamResult disposes the stream once the response is sent.
      var stream = new FileStream(logs, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

      return new FileStreamResult(stream, "text/plain");
    }

    private string GetLogFilePath()
    {
      var loggingSection = this._configuration.GetSection("Logging");

      if (loggingSection == null)
      {
        return null;
      }

      var file = loggingSection.GetSection("File");

      if (file == null)
      {
        return null;
      }

      // Reads the Logging:File:Path key, and if that key is absent the result is null, which both
      // callers treat as no log file.
      return file.GetValue<string>("Path");
    }
  }
}
