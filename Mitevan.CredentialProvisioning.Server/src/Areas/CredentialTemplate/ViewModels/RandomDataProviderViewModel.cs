/*
 * Form model for a random data provider that copies Start, Stop and AllowDuplicate between the
 * form and the domain object. Check writes form values into a provider, and Load reads a provider
 * back into the form.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class RandomDataProviderViewModel : CredentialDataProviderViewModel
{
    public override string Type => "Random";

    [Display(Name = nameof(Resources.Start), ResourceType = typeof(Resources))]
    public ulong Start { get; set; }

    [Display(Name = nameof(Resources.Stop), ResourceType = typeof(Resources))]
    public ulong Stop { get; set; }

    [Display(Name = nameof(Resources.AllowDuplicate), ResourceType = typeof(Resources))]
    public bool AllowDuplicate { get; set; }

    public override CredentialDataProvider Check(CredentialDataProvider provider = null)
    {
        // With no provider passed in, Check builds a new RandomDataProvider, so a create form and
        // an edit form share this one method.
        provider ??= new RandomDataProvider();

        // A provider of another type skips the copy but still goes through base.Check, so its own
        // values stay as they were.
        if (provider is RandomDataProvider rand)
        {
            rand.Start = Start;
            rand.Stop = Stop;
            rand.AllowDuplicate = AllowDuplicate;
        }

        return base.Check(provider);
    }

    public override void Load(CredentialDataProvider provider)
    {
        // The base fields load first, then the random-specific values, and only when the provider
        // really is a RandomDataProvider.
        base.Load(provider);

        if (provider is RandomDataProvider rand)
        {
            Start = rand.Start;
            Stop = rand.Stop;
            AllowDuplicate = rand.AllowDuplicate;
        }
    }
}
