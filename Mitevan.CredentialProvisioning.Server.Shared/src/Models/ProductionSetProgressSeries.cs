/*
 * Holds the dates and the success, failure and combined count arrays for a progress chart, all
 * empty by default, plus a date format that defaults to month-day.
 */
using System;

namespace Mitevan.CredentialProvisioning.Server.Shared.Models;

public class ProductionSetProgressSeries
{
    public DateTime[] Dates         { get; set; } = Array.Empty<DateTime>();
    public int[]      SuccessCounts { get; set; } = Array.Empty<int>();
    public int[]      FailureCounts { get; set; } = Array.Empty<int>();
    public int[]      CombinedCounts { get; set; } = Array.Empty<int>();

    public string DateFormat   { get; set; } = "MM-dd";
}
