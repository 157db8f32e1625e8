/*
 * Turns a posted list of production-set notifications into a list of view models, choosing a REST
 * or an e-mail model for each item. Item keys come from the posted "{prefix}.index" values when
 * there are any. Otherwise they come from counting the distinct bracketed indexes in the form.
 * Each item's Type picks the model, and then Id and States are read for both kinds. The parsing
 * helpers fall back to defaults or drop values instead of failing, so the binder adds no
 * model-state errors and always reports success.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.Binders;

public sealed class ProductionSetNotificationCollectionBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        ArgumentNullException.ThrowIfNull(bindingContext);

        string prefix = bindingContext.ModelName;
        Microsoft.Extensions.Primitives.StringValues indexes = bindingContext.ValueProvider.GetValue($"{prefix}.index").Values;
        // Posted index values are used as keys as they stand, so items may carry non-numeric keys;
        // without them, a count of n gives the keys "0" to "n-1".
        string[] keys = indexes.Count > 0
            ? indexes.ToArray()
            : Enumerable.Range(0, GetCount(bindingContext, prefix)).Select(i => i.ToString()).ToArray();
        List<ProductionSetNotificationViewModel> notifications = [];

        foreach (string key in keys)
        {
            string itemPrefix = $"{prefix}[{key}]";
            string? type = bindingContext.ValueProvider.GetValue($"{itemPrefix}.Type").FirstValue;
            // Only a Type equal to "Rest", ignoring case, yields a REST model; a missing or any
            // other Type yields an e-mail model, and no further fields are read for it.
            ProductionSetNotificationViewModel viewModel = string.Equals(type, "Rest", StringComparison.OrdinalIgnoreCase)
                ? BindRest(bindingContext, itemPrefix)
                : new EmailProductionSetNotificationViewModel();
            // These are set after construction so that both model kinds get them; a missing or
            // invalid Id becomes Guid.Empty.
            viewModel.Id = GetGuid(bindingContext, $"{itemPrefix}.Id");
            viewModel.States = GetEnumValues<ProvisioningState>(bindingContext, $"{itemPrefix}.States");
            notifications.Add(viewModel);
        }

        // Success is reported even for an empty list, which is the result when there are no index
        // values and no "].Type" form keys.
        bindingContext.Result = ModelBindingResult.Success(notifications);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Absent request fields take defaults: an empty Uri, the "POST" method, no authentication, the
    /// API key in the header, false for IgnoreInvalidSsl, and zero retries with zero delay.
    /// </summary>
    private static RestProductionSetNotificationViewModel BindRest(ModelBindingContext context, string prefix)
    {
        RestApiRequestConfiguration configuration = new()
        {
            Uri = GetString(context, $"{prefix}.Request.Uri") ?? string.Empty,
            HttpMethod = GetString(context, $"{prefix}.Request.HttpMethod") ?? "POST",
            Content = GetString(context, $"{prefix}.Request.Content"),
            HttpHeaders = GetString(context, $"{prefix}.Request.HttpHeaders"),
            AuthenticationUsername = GetString(context, $"{prefix}.Request.AuthenticationUsername"),
            AuthenticationPassword = GetString(context, $"{prefix}.Request.AuthenticationPassword"),
            AuthenticationToken = GetString(context, $"{prefix}.Request.AuthenticationToken"),
            ApiKeyName = GetString(context, $"{prefix}.Request.ApiKeyName"),
            ApiKeyValue = GetString(context, $"{prefix}.Request.ApiKeyValue"),
            IgnoreInvalidSsl = GetBool(context, $"{prefix}.Request.IgnoreInvalidSsl"),
            AuthenticationType = GetEnum(context, $"{prefix}.Request.AuthenticationType", RestApiAuthenticationType.None),
            ApiKeyLocation = GetEnum(context, $"{prefix}.Request.ApiKeyLocation", RestApiApiKeyLocation.Header),
            RetryCount = GetInt(context, $"{prefix}.Request.RetryCount"),
            RetryDelaySeconds = GetInt(context, $"{prefix}.Request.RetryDelaySeconds")
        };

        return new RestProductionSetNotificationViewModel
        {
            Request = configuration
        };
    }

    private static int GetCount(ModelBindingContext context, string prefix)
    {
        // Reads raw form keys rather than the value provider, so only form posts are counted. For
        // prefix "Notifications" and key "Notifications[3].Type", start is 14 and end is 15, which
        // gives "3".
        IEnumerable<string> keys = context.HttpContext.Request.Form.Keys
            .Where(key => key.StartsWith($"{prefix}[") && key.EndsWith("].Type", StringComparison.OrdinalIgnoreCase))
            .Select(key =>
            {
                int start = prefix.Length + 1;
                int end = key.IndexOf(']', prefix.Length);
                return key[start..end];
            })
            .Distinct(StringComparer.OrdinalIgnoreCase);

        return keys.Count();
    }

    private static string? GetString(ModelBindingContext context, string key) =>
        context.ValueProvider.GetValue(key).FirstValue;

    /// <summary>
    /// True only when the value parses as true; missing or invalid text gives false.
    /// </summary>
    private static bool GetBool(ModelBindingContext context, string key) =>
        bool.TryParse(GetString(context, key), out bool value) && value;

    private static int GetInt(ModelBindingContext context, string key) =>
        int.TryParse(GetString(context, key), out int value) ? value : 0;

    private static Guid GetGuid(ModelBindingContext context, string key) =>
        Guid.TryParse(GetString(context, key), out Guid value) ? value : Guid.Empty;

    private static T GetEnum<T>(ModelBindingContext context, string key, T fallback) where T : struct, Enum =>
        Enum.TryParse(GetString(context, key), true, out T value) ? value : fallback;

    /// <summary>
    /// Reads every posted value for the key, such as several selections, parses each one ignoring
    /// case, and silently drops those that fail.
    /// </summary>
    private static T[] GetEnumValues<T>(ModelBindingContext context, string key) where T : struct, Enum =>
        context.ValueProvider.GetValue(key).Values
            .Select(value => Enum.TryParse(value, true, out T parsed) ? parsed : (T?)null)
            .Where(value => value.HasValue)
            .Select(value => value!.Value)
            .ToArray();
}
