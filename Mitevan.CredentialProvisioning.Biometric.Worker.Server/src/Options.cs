/*
 * Holds the server settings, filled from the "Options" configuration section by OptionsSetup and
 * partly overridden from the command line by OptionsBinder.
 */
using System.CommandLine.Binding;
using System.CommandLine;
using Mitevan.ServerHelper;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server;

public class Options
{
    public string? TemplateRepository { get; set; }
    public bool? ManagementApi { get; set; }
    public string? APIKey { get; set; }
    public string? DataIntegrityKey { get; set; }
    public bool? EnableSwagger { get; set; }
    public JwtSettings? JWT { get; set; }
    public bool? Systray { get; set; }
}
