/*
 * Runs a crypto data provider for one credential, only when it gets its own tracker type and the
 * provider has a key id. It resolves the key through the key service and decodes the IV and Input
 * provider values to bytes. It runs the provider's crypto with the key, input and IV, and unless
 * the run is dry, writes the result to the Output credential field.
 */
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Crypto;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class CryptoDataProviderExecutionService
    : CredentialDataProviderExecutionService<CryptoDataProvider>
{
    private const string FIELD_IV = "IV";
    private const string FIELD_INPUT = "Input";
    private const string FIELD_OUTPUT = "Output";

    protected readonly ICredentialKeyService _keyService;

    public CryptoDataProviderExecutionService(CryptoDataProvider provider, ICredentialService credService, ICredentialKeyService keyService, ILogger logger) 
        : base(provider, credService, logger)
    {
        _keyService = keyService;
    }

    public override CredentialDataProviderTracker CreateTracker()
    {
        return new CryptoDataProviderTracker()
        {
            DataProvider = _provider,
            DataProviderId = _provider.Id
        };
    }

    public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
    {
        // Any other tracker type, or a provider with no key id, makes Execute return without work
        // or error.
        if(tracker is CryptoDataProviderTracker)
        {
            if(_provider.KeyId.HasValue)
            {
                var key = await _keyService.Get(_provider.KeyId.Value) 
                    ?? throw new Exception("Cannot resolve key reference.");

                byte[]? iv = null;
                // The lambda assigns the captured local, so iv stays null unless the callback runs
                // with a value.
                SetToDataProviderValues(tracker, FIELD_IV, (field, value) => SetBinaryValue(out iv, value));

                byte[]? data = null;
                SetToDataProviderValues(tracker, FIELD_INPUT, (field, value) => SetBinaryValue(out data, value));

                // A missing IV is passed on as null, but missing input stops the run.
                if(data is null)
                {
                    throw new Exception("No data to compute.");
                }

                var output = _provider.Crypto.Run(key, data, iv);

                if(!runDry)
                {
                    await SetToCredentialValues(tracker, FIELD_OUTPUT, output);
                }
            }
        }
    }

    /// <summary>
    /// Byte arrays pass through as they are; any other value is turned to text and parsed as hex,
    /// so "0aFF" gives 0x0A, 0xFF, and odd-length or non-hex text makes Convert.FromHexString
    /// throw.
    /// </summary>
    private static void SetBinaryValue(out byte[]? data, object? value)
    {
        if(value is not null)
        {
            if(value is byte[] bytes)
            {
                data = bytes;
            }
            else
            {
                data = Convert.FromHexString(value.ToString()!);            
            }
        }
        else
        {
            data = null;
        }
    }

    public override async Task<string[]> GetFieldNames()
    {
        // Base names come first, followed by IV, Input and Output in that order.
        var fields = new List<string>(await base.GetFieldNames());

        fields.Add(FIELD_IV);
        fields.Add(FIELD_INPUT);
        fields.Add(FIELD_OUTPUT);

        return fields.ToArray();
    }
}
