/*
 * Form model of an Excel data provider. It carries the file, worksheet, row filter and reading
 * options, copies them into an ExcelDataProvider in Check and back out in Load, and leaves the
 * shared provider fields to the base view model. The file choice list is built when the instance
 * is created, from the upload settings passed to the constructor.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class ExcelDataProviderViewModel(IOptions<UploadSettings>? uploadSettings) : CredentialDataProviderViewModel
{
    public override string Type => "Excel";

    [Display(Name = nameof(File), ResourceType = typeof(Resources))]
    public string? File { get; set; }

    [Display(Name = nameof(Worksheet), ResourceType = typeof(Resources))]
    public string? Worksheet { get; set; }

    [Display(Name = nameof(IsFirstRowAsColumnNames), ResourceType = typeof(Resources))]
    public bool IsFirstRowAsColumnNames { get; set; } = true;

    [Display(Name = nameof(RowFilter), ResourceType = typeof(Resources))]
    public string? RowFilter { get; set; }

    [Display(Name = nameof(AlwaysRecord), ResourceType = typeof(Resources))]
    public int? AlwaysRecord { get; set; }

    [Display(Name = nameof(FailIfNoDataRetrieved), ResourceType = typeof(Resources))]
    public bool FailIfNoDataRetrieved { get; set; }

    [Display(Name = nameof(Parameters), ResourceType = typeof(Resources))]
    public uint Parameters { get; set; }

    public SelectList Files { get; set; } = GetUploadedFiles(uploadSettings);

    public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
    {
        // Without a provider, a new ExcelDataProvider is filled. A provider of another type gets
        // only the base fields, because the Excel values are copied only when the type matches.
        provider ??= new ExcelDataProvider();
        if (provider is ExcelDataProvider excel)
        {
            excel.File = File;
            excel.Worksheet = Worksheet;
            excel.IsFirstRowAsColumnNames = IsFirstRowAsColumnNames;
            excel.RowFilter = RowFilter;
            excel.AlwaysRecord = AlwaysRecord;
            excel.FailIfNoDataRetrieved = FailIfNoDataRetrieved;
            excel.Parameters = Parameters;
        }
        return base.Check(provider);
    }

    public override void Load(CredentialDataProvider provider)
    {
        // The base fields load first, then the Excel ones; loading a provider that is not Excel
        // leaves these properties as they were.
        base.Load(provider);
        if (provider is ExcelDataProvider excel)
        {
            File = excel.File;
            Worksheet = excel.Worksheet;
            IsFirstRowAsColumnNames = excel.IsFirstRowAsColumnNames;
            RowFilter = excel.RowFilter;
            AlwaysRecord = excel.AlwaysRecord;
            FailIfNoDataRetrieved = excel.FailIfNoDataRetrieved;
            Parameters = excel.Parameters;
        }
    }
}
