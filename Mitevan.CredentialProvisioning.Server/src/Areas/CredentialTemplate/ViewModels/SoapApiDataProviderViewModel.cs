/*
 * Maps the SOAP API data provider form to a SoapApiDataProvider and back, and lists uploaded files
 * for the view. Check copies the connection, request and parameter settings across and turns the
 * multi-line ResponseFieldsRaw text into the provider's ResponseFields array. Load joins that
 * array back into one line per entry, so a Load followed by a Check keeps the same fields.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class SoapApiDataProviderViewModel(IOptions<UploadSettings>? uploadSettings) : CredentialDataProviderViewModel
{
    public override string Type => "SOAP API";

    [Display(Name = "Endpoint")]
    public string? Endpoint { get; set; }

    [Display(Name = nameof(Username), ResourceType = typeof(Resources))]
    public string? Username { get; set; }

    [Display(Name = nameof(Password), ResourceType = typeof(Resources))]
    public string? Password { get; set; }

    [Display(Name = nameof(IgnoreInvalidSsl), ResourceType = typeof(Resources))]
    public bool IgnoreInvalidSsl { get; set; }

    /// <summary>
    /// Defaults to 30 seconds; the value is passed on without a range check.
    /// </summary>
    [Display(Name = nameof(TimeoutSeconds), ResourceType = typeof(Resources))]
    public int TimeoutSeconds { get; set; } = 30;

    [Display(Name = "Operation name")]
    public string? OperationName { get; set; }

    [Display(Name = "Request XML")]
    public string? RequestXml { get; set; }

    [Display(Name = "Envelope")]
    public string? Envelope { get; set; }

    [Display(Name = nameof(Parameters), ResourceType = typeof(Resources))]
    public uint Parameters { get; set; }

    /// <summary>
    /// Response fields, one per line (field=path).
    /// </summary>
    [Display(Name = "Response fields (field=path, one per line)")]
    public string? ResponseFieldsRaw { get; set; }

    /// <summary>
    /// Built once at construction from the upload settings, which may be null.
    /// </summary>
    public SelectList Files { get; set; } = GetUploadedFiles(uploadSettings);

    public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
    {
        // A missing provider is replaced by a new SoapApiDataProvider; any other type is left to
        // base.Check.
        provider ??= new SoapApiDataProvider();
        if (provider is SoapApiDataProvider soap)
        {
            soap.Endpoint = Endpoint;
            soap.Username = Username;
            soap.Password = Password;
            soap.IgnoreInvalidSsl = IgnoreInvalidSsl;
            soap.TimeoutSeconds = TimeoutSeconds;
            soap.OperationName = OperationName;
            soap.RequestXml = RequestXml;
            soap.Envelope = Envelope;
            soap.Parameters = Parameters;
            // Splits on both CR and LF, so either line ending works, then trims each entry and
            // drops blank lines: "a=x", CR, LF, a line of spaces, then " b = y " gives ["a=x", "b
            // = y"]. Spaces around the = inside an entry stay.
            soap.ResponseFields = (ResponseFieldsRaw ?? string.Empty)
                .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToArray();
        }
        return base.Check(provider);
    }

    public override void Load(CredentialDataProvider provider)
    {
        base.Load(provider);
        if (provider is SoapApiDataProvider soap)
        {
            Endpoint = soap.Endpoint;
            Username = soap.Username;
            Password = soap.Password;
            IgnoreInvalidSsl = soap.IgnoreInvalidSsl;
            TimeoutSeconds = soap.TimeoutSeconds;
            OperationName = soap.OperationName;
            RequestXml = soap.RequestXml;
            Envelope = soap.Envelope;
            Parameters = soap.Parameters;
            // A null array loads as an empty string; entries are joined with LF alone.
            ResponseFieldsRaw = soap.ResponseFields != null ? string.Join("\n", soap.ResponseFields) : string.Empty;
        }
    }
}
