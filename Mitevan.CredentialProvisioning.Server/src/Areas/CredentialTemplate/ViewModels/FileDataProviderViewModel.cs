/*
 * Edits a file data provider: Check copies the form's File path, ReadAsText flag and Parameters
 * count onto a FileDataProvider, Load reads them back from one, and Files offers the uploaded
 * files to pick from.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class FileDataProviderViewModel(IOptions<UploadSettings>? uploadSettings) : CredentialDataProviderViewModel
{
    public override string Type => "File";

    /// <summary>
    /// Path of the file under the upload folder; may hold %{PARAMn} placeholders.
    /// </summary>
    [Display(Name = nameof(File), ResourceType = typeof(Resources))]
    public string? File { get; set; } = "file_%{PARAM0}.png";

    [Display(Name = nameof(ReadAsText), ResourceType = typeof(Resources))]
    public bool ReadAsText { get; set; }

    [Display(Name = nameof(Parameters), ResourceType = typeof(Resources))]
    public uint Parameters { get; set; } = 1;

    /// <summary>
    /// Filled once, when the view model is built, from the upload settings, which may be null.
    /// </summary>
    public SelectList Files { get; set; } = GetUploadedFiles(uploadSettings);

    public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
    {
        // With no provider given, a new FileDataProvider is filled; a provider of another type is
        // passed to base.Check unchanged.
        provider ??= new FileDataProvider();
        if (provider is FileDataProvider file)
        {
            file.File = File;
            file.ReadAsText = ReadAsText;
            file.Parameters = Parameters;
        }
        return base.Check(provider);
    }

    public override void Load(CredentialDataProvider provider)
    {
        // The base values load first, then the file fields, and only when the provider is a
        // FileDataProvider.
        base.Load(provider);
        if (provider is FileDataProvider file)
        {
            File = file.File;
            ReadAsText = file.ReadAsText;
            Parameters = file.Parameters;
        }
    }
}
