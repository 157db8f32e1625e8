/*
 * Binds command-line values onto an Options instance for System.CommandLine. Each of the five
 * options given on the command line replaces the matching property. The rest, including
 * EnableSwagger and JWT, keep the values already set, such as those bound from configuration.
 */
using System.CommandLine.Binding;
using System.CommandLine;
using BindingContext = System.CommandLine.Binding.BindingContext;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server;

public class OptionsBinder : BinderBase<Options>
{
    private readonly Options _options;
    private readonly Option<string> _repositoryOption;
    private readonly Option<bool?> _mgtapiOption;
    private readonly Option<string> _apikeyOption;
    private readonly Option<string> _integritykeyOption;
    private readonly Option<bool?> _systrayOption;

    public OptionsBinder(Options options, Option<string> repositoryOption, Option<bool?> mgtapiOption, Option<string> apikeyOption, Option<string> integritykeyOption, Option<bool?> systrayOption)
    {
        _options = options;
        _repositoryOption = repositoryOption;
        _mgtapiOption = mgtapiOption;
        _apikeyOption = apikeyOption;
        _integritykeyOption = integritykeyOption;
        _systrayOption = systrayOption;
    }

    protected override Options GetBoundValue(BindingContext bindingContext)
    {
        // The instance passed to the constructor is changed and returned, so the caller sees the
        // command-line values in it; a new Options is made only if none was given.
        var result = _options ?? new Options();
        // An option not given on the command line yields null and keeps the earlier value.
        result.TemplateRepository = bindingContext.ParseResult.GetValueForOption(_repositoryOption) ?? result.TemplateRepository;
        // Since the option is bool?, an explicit false overrides a configured true, while an
        // absent flag keeps it.
        result.ManagementApi = bindingContext.ParseResult.GetValueForOption(_mgtapiOption) ?? result.ManagementApi;
        result.APIKey = bindingContext.ParseResult.GetValueForOption(_apikeyOption) ?? result.APIKey;
        result.DataIntegrityKey = bindingContext.ParseResult.GetValueForOption(_integritykeyOption) ?? result.DataIntegrityKey;
        result.Systray = bindingContext.ParseResult.GetValueForOption(_systrayOption) ?? result.Systray;
        return result;
    }
}
