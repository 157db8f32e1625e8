/*
 * Carries the software, runtime, machine, process and database-provider facts shown on the admin
 * system details page, as plain settable properties.
 */
namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels;

public class SystemDetailsViewModel
{
    public string? SoftwareVersion { get; set; }
    public string? ApiVersion { get; set; }
    public string? RuntimeVersion { get; set; }
    public int ProcessorCount { get; set; }
    public string? MachineName { get; set; }
    public string? OperatingSystem { get; set; }
    public int ProcessId { get; set; }
    public string? DatabaseProvider { get; set; }
}
