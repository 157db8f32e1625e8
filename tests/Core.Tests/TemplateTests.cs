/*
 * Checks how a credential template's object graph is copied, serialized and reset. Template builds
 * one graph in which a single field link is shared by a data field and a sequential provider and
 * carries one pad conversion. The field is referenced again through a dynamic fragment template,
 * and a fragment template is attached through a join object. Each test then compares a clone, a
 * JSON round trip or a reset against that graph.
 */
using System.Text.Json;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataConversion;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Xunit;

namespace Core.Tests;

public class TemplateTests
{
    private static CredentialTemplate Template()
    {
        var template = new CredentialTemplate { Id = Guid.NewGuid(), Name = "Employee", Notes = "n" };
        var provider = new SequentialDataProvider { Id = Guid.NewGuid(), Name = "Counter", Start = 100, Step = 2, LatestIndex = 7 };
        var field = new CredentialDataField { Id = Guid.NewGuid(), Name = "CardNumber", DataType = DataFieldType.Number };
        // Both ends of the link point at one object, and both FieldLinks collections contain it,
        // so a copy has to keep that sharing rather than copy the link twice.
        var link = new CredentialDataFieldLink
        {
            Id = Guid.NewGuid(), FieldName = "value", DataField = field, DataFieldId = field.Id,
            DataProvider = provider, DataProviderId = provider.Id,
            DataConversions = [new PadLeftDataConversion { Parameters = ["8", "0"] }]
        };
        field.FieldLinks.Add(link);
        provider.FieldLinks.Add(link);
        template.DataFields.Add(field);
        template.DataProviders.Add(provider);
        template.DynamicFragmentTemplates.Add(new DynamicFragmentTemplate { DataField = field, DataFieldId = field.Id });
        var fragmentTemplate = new CredentialFragmentTemplate { Id = Guid.NewGuid(), Name = "Badge" };
        template.FragmentTemplates.Add(new CredentialTemplateFragmentTemplate { FragmentTemplateId = fragmentTemplate.Id, FragmentTemplate = fragmentTemplate });
        return template;
    }

    [Fact]
    public void CloneRewiresFieldsProvidersLinksAndDynamicTemplates()
    {
        var source = Template();
        // The clone must rewire references to its own objects. The link reached from the cloned
        // field is the one in the cloned provider's FieldLinks, and its DataProvider is that
        // cloned provider.
        var clone = (CredentialTemplate)source.Clone();

        var field = Assert.Single(clone.DataFields);
        var provider = Assert.IsType<SequentialDataProvider>(Assert.Single(clone.DataProviders));
        var link = Assert.Single(field.FieldLinks);
        Assert.NotSame(source.DataFields.Single(), field);
        Assert.Same(provider, link.DataProvider);
        Assert.Same(link, Assert.Single(provider.FieldLinks));
        Assert.Equal("8", Assert.Single(link.DataConversions).Parameters[0]);
        // Conversions are copied rather than shared, but they keep their parameters.
        Assert.NotSame(source.DataFields.Single().FieldLinks.Single().DataConversions.Single(), link.DataConversions.Single());
        // The dynamic fragment template points at the cloned field, not at the source field.
        Assert.Same(field, Assert.Single(clone.DynamicFragmentTemplates).DataField);
        // The join's CredentialTemplate points at the clone even though the source join never set
        // it.
        Assert.Same(clone, Assert.Single(clone.FragmentTemplates).CredentialTemplate);
        Assert.Equal((ulong)100, provider.Start);
    }

    [Fact]
    public void TemplateRoundTripsThroughJson()
    {
        // The helper's options carry the "$type" discriminator checked below, which is what brings
        // back SequentialDataProvider and PadLeftDataConversion as their concrete types.
        var options = LCPSerializationHelper.CreateSerializerOptions();
        var json = JsonSerializer.Serialize(Template(), options);
        var read = JsonSerializer.Deserialize<CredentialTemplate>(json, options)!;

        Assert.Equal("Employee", read.Name);
        var provider = Assert.IsType<SequentialDataProvider>(Assert.Single(read.DataProviders));
        Assert.Equal((ulong)2, provider.Step);
        // LatestIndex, 7 in the source, reads back as 0, while Step survives the round trip.
        Assert.Equal((ulong)0, provider.LatestIndex);
        var link = Assert.Single(Assert.Single(read.DataFields).FieldLinks);
        Assert.Equal(provider.Id, link.DataProviderId);
        Assert.IsType<PadLeftDataConversion>(Assert.Single(link.DataConversions));
        // The join keeps its FragmentTemplateId through serialization.
        Assert.NotEqual(Guid.Empty, Assert.Single(read.FragmentTemplates).FragmentTemplateId);
        Assert.Contains("\"$type\":\"sequential\"", json);
    }

    [Fact]
    public void NewTemplateHasEveryCollectionAndProviderResetClearsItsState()
    {
        var template = new CredentialTemplate();
        // A new template starts with its dynamic fragment template collection created, so Add
        // needs no null check.
        Assert.NotNull(template.DynamicFragmentTemplates);
        var provider = new SequentialDataProvider { LatestIndex = 9 };
        // Reset returns the provider's LatestIndex to 0.
        provider.Reset();
        Assert.Equal((ulong)0, provider.LatestIndex);
    }

    [Fact]
    public void FragmentCloneHasItsOwnDescription()
    {
        var fragment = new CredentialFragment { FragmentDescription = new FragmentDescription { Type = "RFID" } };
        var clone = (CredentialFragment)fragment.Clone();
        // FragmentDescription is copied into a new object with the same Type, so changing the
        // clone's description leaves the source's alone.
        Assert.NotSame(fragment.FragmentDescription, clone.FragmentDescription);
        Assert.Equal("RFID", clone.FragmentDescription.Type);
    }
}
