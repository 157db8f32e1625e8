using System.Globalization;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.ServerHelper;
using Microsoft.Extensions.Logging.Abstractions;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Base of the execution services of the data providers. A provider exchanges values with the
/// credential through its field links: a link whose FieldName is a value the provider produces
/// receives that value (after the link's data conversions); a link whose FieldName is an input of
/// the provider (a parameter PARAM0, PARAM1, ..., or a named input) feeds it from the credential.
/// Parameters are written %{PARAM0} in the provider's texts.
/// </summary>
public abstract class CredentialDataProviderExecutionService<T> : ICredentialDataProviderExecutionService
    where T : CredentialDataProvider
{
    public const string PARAMETER_PREFIX = "PARAM";

    protected readonly T _provider;
    protected readonly ICredentialService _credService;
    protected readonly ILogger _logger;

    protected CredentialDataProviderExecutionService(T provider, ICredentialService credService, ILogger? logger)
    {
        _provider = provider;
        _credService = credService;
        _logger = logger ?? NullLogger.Instance;
        var count = provider is ICredentialDataProviderWithParameters withParameters ? (int)withParameters.Parameters : 0;
        Parameters = new string[count];
    }

    /// <summary>
    /// The parameter values, by position. SyncParameters fills them from the credential; the test
    /// page sets them by hand.
    /// </summary>
    public string[] Parameters { get; }

    public static string GetParameterName(int index) => PARAMETER_PREFIX + index;

    /// <summary>
    /// The names a field link can use: the parameters. Derived services add their own values.
    /// </summary>
    public virtual Task<string[]> GetFieldNames()
    {
        return Task.FromResult(Enumerable.Range(0, Parameters.Length).Select(GetParameterName).ToArray());
    }

    public abstract CredentialDataProviderTracker CreateTracker();

    public abstract Task Execute(CredentialDataProviderTracker tracker, bool runDry = false);

    /// <summary>
    /// Serializes the providers sharing state (such as a latest index) across requests.
    /// </summary>
    protected void AcquireLock() => ResourceLocker.Acquire(_provider.Id);

    protected void ReleaseLock() => ResourceLocker.Release(_provider.Id);

    /// <summary>
    /// Reads each parameter from the credential field linked to it. A parameter without a linked
    /// value keeps the value it had (as set on the test page).
    /// </summary>
    protected void SyncParameters(CredentialDataProviderTracker tracker)
    {
        for (var i = 0; i < Parameters.Length; i++)
        {
            var index = i;
            SetToDataProviderValues(tracker, GetParameterName(i), (field, value) =>
            {
                if (value != null)
                    Parameters[index] = ToText(value);
            });
        }
    }

    /// <summary>
    /// Replaces %{PARAMn} in the text by the parameter's value. A null text stays null.
    /// </summary>
    protected string? SetParameters(string? text, Credential? credential)
    {
        if (text == null)
            return null;

        for (var i = 0; i < Parameters.Length; i++)
        {
            text = text.Replace("%{" + GetParameterName(i) + "}", Parameters[i] ?? string.Empty);
        }
        return text;
    }

    /// <summary>
    /// Writes the value to every credential field linked to the provider's value fieldName.
    /// </summary>
    protected async Task SetToCredentialValues(CredentialDataProviderTracker tracker, string fieldName, object? value)
    {
        foreach (var link in GetLinks(fieldName))
        {
            await SetToCredentialValue(link, tracker, value);
        }
    }

    /// <summary>
    /// Applies the link's data conversions in order (each gets the field's current value and the
    /// result of the one before) and stores the result as the credential's value of the linked field.
    /// </summary>
    protected async Task SetToCredentialValue(CredentialDataFieldLink link, CredentialDataProviderTracker tracker, object? value)
    {
        var credential = await GetCredential(tracker);
        if (credential == null)
        {
            _logger.LogWarning("No credential to write the data provider value to.");
            return;
        }

        var data = credential.Data.FirstOrDefault(d => d.DataFieldId == link.DataFieldId);
        if (data == null)
        {
            data = new CredentialDataValue
            {
                CredentialId = credential.Id,
                DataFieldId = link.DataFieldId,
            };
            credential.Data.Add(data);
        }

        object? converted = value;
        foreach (var conversion in GetConversions(link))
        {
            converted = conversion.Convert(data.Value, converted);
        }

        data.Value = ToText(converted);
        data.LastUpdate = DateTime.UtcNow;
    }

    /// <summary>
    /// Calls the action with each credential field linked to the provider's input fieldName and
    /// its value (after the link's data conversions); a field without a value gives null.
    /// </summary>
    protected void SetToDataProviderValues(CredentialDataProviderTracker tracker, string fieldName, Action<CredentialDataField, object?> action)
    {
        var links = GetLinks(fieldName).ToList();
        if (links.Count == 0)
            return;

        var data = tracker.Credential?.Data?.ToList();
        if ((data == null || data.Count == 0) && tracker.CredentialId != Guid.Empty)
        {
            data = _credService.GetAllData(tracker.CredentialId).ToList();
        }
        data ??= [];

        foreach (var link in links)
        {
            var value = data.FirstOrDefault(d => d.DataFieldId == link.DataFieldId);
            var field = link.DataField ?? value?.DataField;
            if (field == null)
                continue;

            object? converted = value?.Value;
            foreach (var conversion in GetConversions(link))
            {
                converted = conversion.Convert(null, converted);
            }
            action(field, converted);
        }
    }

    /// <summary>
    /// A link's conversions in the order they were added (they are only added and removed, so
    /// LastUpdate is their creation time); the database gives no order of its own.
    /// </summary>
    private static IEnumerable<FieldDataConversion> GetConversions(CredentialDataFieldLink link) =>
        (link.DataConversions ?? []).OrderBy(c => c.LastUpdate);

    private IEnumerable<CredentialDataFieldLink> GetLinks(string fieldName) =>
        (_provider.FieldLinks ?? []).Where(l => l.FieldName == fieldName);

    private async Task<Credential?> GetCredential(CredentialDataProviderTracker tracker)
    {
        if (tracker.Credential == null && tracker.CredentialId != Guid.Empty)
        {
            tracker.Credential = await _credService.Get(tracker.CredentialId, false, true, false);
        }
        return tracker.Credential;
    }

    /// <summary>
    /// Values are stored as text: binary as hexadecimal, dates in the round-trip format, numbers
    /// in the invariant culture, codes (such as an HTTP status) as their number.
    /// </summary>
    protected static string? ToText(object? value) => value switch
    {
        null => null,
        string s => s,
        byte[] bytes => Convert.ToHexString(bytes),
        Enum code => code.ToString("D"),
        DateTime date => date.ToString("o", CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };
}
