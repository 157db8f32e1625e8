/*
 * Form model for a sequential data provider with start, step, stop and a reset strategy. Check
 * writes these into a SequentialDataProvider, creating one if none is given. Load copies them back
 * after the base fields are loaded. The constructor builds the list of reset strategies for the
 * view.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class SequentialDataProviderViewModel : CredentialDataProviderViewModel
{
    public SequentialDataProviderViewModel()
    {
        // The list holds every SequentialResetStrategy value, in the order Enum.GetValues returns
        // them.
        ResetStrategies = new SelectList(Enum.GetValues<SequentialResetStrategy>());
    }

    public override string Type => "Sequential";

    [Display(Name = nameof(Resources.Start), ResourceType = typeof(Resources))]
    public ulong Start { get; set; }

    [Display(Name = nameof(Resources.Step), ResourceType = typeof(Resources))]
    public uint Step { get; set; } = 1;

    [Display(Name = nameof(Resources.Stop), ResourceType = typeof(Resources))]
    public ulong Stop { get; set; }

    [Display(Name = nameof(Resources.SequentialResetStrategy), ResourceType = typeof(Resources))]
    public SequentialResetStrategy ResetStrategy { get; set; }

    public SelectList ResetStrategies { get; set; }

    public override CredentialDataProvider Check(CredentialDataProvider provider = null)
    {
        // A null provider is replaced by a new SequentialDataProvider. One of another type keeps
        // its values and still goes through base.Check.
        provider ??= new SequentialDataProvider();

        if (provider is SequentialDataProvider seq)
        {
            seq.Start = Start;
            seq.Step = Step;
            seq.Stop = Stop;
            seq.ResetStrategy = ResetStrategy;
        }

        return base.Check(provider);
    }

    public override void Load(CredentialDataProvider provider)
    {
        // The base fields load first. The four sequential values are read only from a
        // SequentialDataProvider, and other types leave the defaults in place.
        base.Load(provider);

        if (provider is SequentialDataProvider seq)
        {
            Start = seq.Start;
            Step = seq.Step;
            Stop = seq.Stop;
            ResetStrategy = seq.ResetStrategy;
        }
    }
}
