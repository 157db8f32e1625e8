/*
 * Copies the "Options" configuration section onto Options when the options framework configures
 * it; without that section the instance is left as it was.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server;

public class OptionsSetup : IConfigureOptions<Options>
{
    private const string SectionName = "Options";

    private readonly IConfiguration _configuration;

    public OptionsSetup(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public void Configure(Options options)
    {
        var section = _configuration.GetSection(SectionName);
        if (section.Exists())
        {
            section.Bind(options);
        }
    }
}
