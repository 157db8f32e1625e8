/*
 * Lists production records for administrators in a sortable, filterable, paged table with a
 * seven-day activity chart. Records come from the service, are narrowed by message text, target
 * type and target id, and feed the chart before they are sorted and split into pages of ten. Sort
 * and filter state travels back to the view through ViewData so links can carry it into the next
 * request.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Mitevan.CredentialProvisioning.Core;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.Controllers
{
    /// <summary>
    /// Routing puts this controller in the Admin area, and only users in the Administrator role may
    /// call it.
    /// </summary>
    [Area("Admin"), Authorize(Roles = "Administrator")]
    public class ProductionRecordController : Controller
    {
        protected readonly IProductionRecordService _service;
        protected readonly UserManager<ApplicationUser> _userManager;
        protected readonly ILogger<ProductionRecordController> _logger;

        public ProductionRecordController(ILogger<ProductionRecordController> logger, UserManager<ApplicationUser> userManager, IProductionRecordService service)
        {
            _logger = logger;
            _service = service;
            _userManager = userManager;
        }

        #region Index

        public ActionResult Index(string sortOrder, string currentFilter, string targetTypeFilter, string targetIdFilter, string searchString, int? pageNumber)
        {
            var records = _service.GetAll(null);

            ViewData["Avatar"] = "graph";

            // Set view data for displaying, sorting and filtering
            ViewData["CurrentSort"] = sortOrder;
            ViewData["TargetTypes"] = new SelectList(new[] { "Credential", "ProductionSet" });
            // Each sort key flips direction when its column is already the current sort: with
            // sortOrder "Message" the link becomes "Message_desc", and anything else gives
            // "Message".
            ViewData["MessageSortParm"] = sortOrder == "Message" ? "Message_desc" : "Message";
            ViewData["DateSortParm"] = sortOrder == "Date" ? "Date_desc" : "Date";
            ViewData["TargetIdSortParm"] = sortOrder == "TargetId" ? "TargetId_desc" : "TargetId";
            ViewData["TargetTypeSortParm"] = sortOrder == "TargetType" ? "TargetType_desc" : "TargetType";
            ViewData["UserIdSortParm"] = sortOrder == "UserId" ? "UserId_desc" : "UserId";
            // A new search string restarts paging at page 1. Without one, the earlier filter from
            // currentFilter is reused so paging keeps the same filtered set.
            if (searchString != null) { pageNumber = 1; }
            else { searchString = currentFilter; }
            ViewData["CurrentFilter"] = searchString;
            ViewData["TargetTypeFilter"] = targetTypeFilter;
            ViewData["TargetIdFilter"] = targetIdFilter;

            // Apply all filters
            if(!String.IsNullOrEmpty(searchString))
            {
                records = records.Where(s => s.Message.Contains(searchString));
            }

            if(!String.IsNullOrEmpty( targetTypeFilter))
            {
                records = records.Where(s => s.TargetType == targetTypeFilter);
            }

            if(!String.IsNullOrEmpty(targetIdFilter))
            {
                // A target id that does not parse as a Guid is ignored, so the records stay
                // unfiltered by id.
                if(Guid.TryParse(targetIdFilter, out Guid targetId))
                {
                    records = records.Where(s => s.TargetId == targetId);
                }
            }

            // Prepare dataset for the chart
            var xAxis = new List<DateTime>();
            var xAxisAsLabel = new List<string>();
            var daysAgo = DateTime.UtcNow;

            // Counting i from 6 down to 0 gives seven days in UTC, oldest first and ending today;
            // if today is the 10th, the axis runs from the 4th to the 10th.
            for (int i = 6; i >= 0; i--)
            {
                var day = daysAgo.AddDays(-i);
                xAxis.Add(day);
                xAxisAsLabel.Add(day.ToShortDateString());
            }

            // The chart gets one line for each distinct pair of Action and TargetType in the
            // filtered records.
            var lines = records.Select(r => new
            {
                r.Action,
                r.TargetType
            }).Distinct().ToArray();

            var data = new List<ExpandoObject>();

            foreach (var line in lines)
            {
                var yAxis = new List<int>();
                dynamic dataset = new ExpandoObject();

                // The label joins the action and target type with a space.
                dataset.label = $"{line.Action} {line.TargetType}";

                foreach (var d in xAxis)
                {
                    // Each point counts the records of this pair whose LastUpdate falls on that
                    // calendar day, ignoring time of day. Records older than the seven days add
                    // nothing to any point.
                    yAxis.Add(records.Where(r => r.TargetType == line.TargetType && r.Action == line.Action && r.LastUpdate.Date == d.Date).Count());
                }

                // The lower-case label and data members become the properties of each dataset
                // object that the view reads.
                dataset.data = yAxis.ToArray();

                data.Add(dataset);
            }

            ViewData["StatsLabels"] = xAxisAsLabel.ToArray();
            // The chart uses every filtered record, not only the current page, because it is built
            // before sorting and paging.
            ViewData["StatsSets"] = data.ToArray();

            // Apply sorting
            switch (sortOrder)
            {
                case "Message_desc":
                    records = records.OrderByDescending(s => s.Message);
                    break;

                case "Message":
                    records = records.OrderBy(s => s.Message);
                    break;

                case "TargetType":
                    records = records.OrderBy(s => s.TargetType);
                    break;

                case "TargetType_desc":
                    records = records.OrderByDescending(s => s.TargetType);
                    break;

                case "TargetId":
                    records = records.OrderBy(s => s.TargetId);
                    break;

                case "TargetId_desc":
                    records = records.OrderByDescending(s => s.TargetId);
                    break;

                case "UserId":
                    records = records.OrderBy(s => s.UserId);
                    break;

                case "UserId_desc":
                    records = records.OrderByDescending(s => s.UserId);
                    break;

                case "Date":
                    records = records.OrderBy(s => s.LastUpdate);
                    break;

                // A null or unknown sortOrder sorts newest LastUpdate first.
                default:
                    records = records.OrderByDescending(s => s.LastUpdate);
                    break;
            }

            // A missing pageNumber falls back to page 1, and each page holds 10 records.
            return View(IndexList<ProductionRecord>.Create(records, pageNumber ?? 1, 10));
        }

        #endregion
    }
}
