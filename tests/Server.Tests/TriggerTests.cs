/*
 * Exercises the data providers end to end through the server fixture. Each test declares fields,
 * providers and links with the base class's builders, creates credentials or calls the services
 * inside a DI scope, then reads the stored values back by field name. Copy shortens the common
 * case of a reference provider that copies one field into another on a chosen trigger. UpdateValue
 * edits one stored value through ICredentialService, so the record-change triggers fire as they
 * would from a page. Error paths are checked by the exact exception type and message, and the Test
 * page is driven by calling its controller actions directly.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataConversion;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.Controllers;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The triggers the services fire, the field links' conversions, trackers, the Test page's run,
/// and the providers' rules and error paths.
/// </summary>
public class TriggerTests(ProvidersServer server) : ProvisioningTests(server), IClassFixture<ProvidersServer>
{
    /// <summary>
    /// Priority 0 and one link from the source field name to the target field. A trigger parameter
    /// narrows an OnRecordChanged trigger to one field, as the second test's assertions show; left
    /// null, any field's change fires it.
    /// </summary>
    private static CredentialReferenceDataProvider Copy(CredentialDataField to, string from,
        DataProviderExecutionTrigger trigger, string? triggerParameter = null)
    {
        var provider = Provider(new CredentialReferenceDataProvider(), 0, trigger, triggerParameter);
        Link(provider, from, to);
        return provider;
    }

    /// <summary>
    /// Runs in its own scope, so the change and the triggers it fires are finished before the
    /// caller reads values back. Single throws when the credential has no field of that name, or
    /// more than one.
    /// </summary>
    private Task UpdateValue(Guid credentialId, string field, string value) => Scoped(async sp =>
    {
        var credentials = sp.GetRequiredService<ICredentialService>();
        var data = credentials.GetAllData(credentialId).Single(d => d.DataField.Name == field);
        data.Value = value;
        await credentials.UpdateData(data);
    });

    [Fact]
    public async Task Providers_run_by_priority_and_links_apply_their_conversions_in_order()
    {
        var code = Field("Code", "");
        var hex = Field("Hex");
        // Both providers write Code through a concatenating link, so the expected "21" pins the
        // order in which their outputs land, which follows from the priorities 2 and 1. Swapping
        // the priorities or the Start values changes the result.
        var first = Provider(new SequentialDataProvider { Start = 1 }, priority: 2);
        var second = Provider(new SequentialDataProvider { Start = 2 }, priority: 1);
        Link(first, "GeneratedId", code, new ConcatDataConversion());
        Link(second, "GeneratedId", code, new ConcatDataConversion());
        var number = Provider(new SequentialDataProvider { Start = 255 });
        // The conversions run in the listed order: 255 becomes "ff", then padding on the left to
        // width 4 with '0' gives "00ff".
        Link(number, "GeneratedId", hex, new NumberToHexStringDataConversion(), new PadLeftDataConversion { Parameters = ["4", "0"] });

        var values = await Provision([code, hex], first, second, number);
        Assert.Equal("21", values["Code"]);
        Assert.Equal("00ff", values["Hex"]);
    }

    [Fact]
    public async Task A_changed_field_runs_the_providers_of_that_field_or_of_any_field()
    {
        var name = Field("Name", "Ada");
        var ofName = Field("OfName");
        var ofOther = Field("OfOther");
        var ofAny = Field("OfAny");
        var credentialId = await NewCredential(await Template([name, ofName, ofOther, ofAny],
            Copy(ofName, "Name", DataProviderExecutionTrigger.OnRecordChanged, "Name"),
            Copy(ofOther, "Name", DataProviderExecutionTrigger.OnRecordChanged, "Other"),
            Copy(ofAny, "Name", DataProviderExecutionTrigger.OnRecordChanged)));
        // Still null right after creation, so an OnRecordChanged provider does not run when the
        // credential is made.
        Assert.Null((await Values(credentialId))["OfName"]);

        // The Name change fires the provider bound to Name and the one with no parameter. The one
        // bound to Other leaves its field null.
        await UpdateValue(credentialId, "Name", "Grace");

        var values = await Values(credentialId);
        Assert.Equal("Grace", values["OfName"]);
        Assert.Null(values["OfOther"]);
        Assert.Equal("Grace", values["OfAny"]);
    }

    [Fact]
    public async Task Queueing_and_production_states_run_their_providers()
    {
        var name = Field("Name", "Ada");
        var queued = Field("Queued");
        var produced = Field("Produced");
        var failed = Field("Failed");
        var fragment = Field("Fragment");
        var template = await Template([name, queued, produced, failed, fragment],
            Copy(queued, "Name", DataProviderExecutionTrigger.OnCredentialStatusChanged),
            Copy(produced, "Name", DataProviderExecutionTrigger.PostCredentialProduced),
            Copy(failed, "Name", DataProviderExecutionTrigger.PostCredentialNotProduced),
            Copy(fragment, "Name", DataProviderExecutionTrigger.PostFragmentProduced));
        var good = await NewCredential(template);
        var bad = await NewCredential(template);

        // The first credential is queued, gets a fragment produced and is then produced itself;
        // the second only moves to Failed.
        await Scoped(async sp =>
        {
            var credentials = sp.GetRequiredService<ICredentialService>();
            var states = sp.GetRequiredService<IProductionStateService>();
            await credentials.Queued((await credentials.Get(good))!);
            var fragmentId = await credentials.AddFragment(new CredentialFragment { CredentialId = good, State = ProvisioningState.NotProduced, FragmentDescription = new FragmentDescription { Type = "rfid" } });
            await states.ChangeCredentialFragmentState(fragmentId, ProvisioningState.Produced, "encoded");
            await states.ChangeCredentialState(good, ProvisioningState.Produced, "printed");
            await states.ChangeCredentialState(bad, ProvisioningState.Failed, "jammed");
        });

        var goodValues = await Values(good);
        // The produced credential gets the name copied into Queued, Fragment and Produced, with
        // Failed left null. The failed one gets only Failed, so its move to Failed did not fill
        // Queued.
        Assert.Equal(["Ada", "Ada", "Ada", null], new[] { goodValues["Queued"], goodValues["Fragment"], goodValues["Produced"], goodValues["Failed"] });
        var badValues = await Values(bad);
        Assert.Equal([null, null, null, "Ada"], new[] { badValues["Queued"], badValues["Fragment"], badValues["Produced"], badValues["Failed"] });
    }

    [Fact]
    public async Task A_provider_keeps_one_tracker_per_credential_across_triggers()
    {
        var name = Field("Name", "Ada");
        var id = Field("Id");
        var provider = Provider(new SequentialDataProvider { Start = 1 }, 0, DataProviderExecutionTrigger.OnRecordChanged, "Name");
        Link(provider, "GeneratedId", id);
        var credentialId = await NewCredential(await Template([name, id], provider));

        // The two updates fire the trigger twice. Id staying "1" and a single tracker row show
        // that the second run did not draw number 2 for the same credential.
        await UpdateValue(credentialId, "Name", "Grace");
        await UpdateValue(credentialId, "Name", "Alan");

        Assert.Equal("1", (await Values(credentialId))["Id"]);
        // Trackers are read straight from the context in a fresh scope, filtered to this
        // credential, so rows from other tests do not count.
        var trackers = await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>()
            .CredentialDataProviderTrackers.Where(t => t.CredentialId == credentialId).ToListAsync());
        Assert.Equal(provider.Id, Assert.Single(trackers).DataProviderId);
    }

    [Fact]
    public async Task Sequential_numbers_restart_by_their_reset_strategy()
    {
        var id = Field("Id");
        // Start 1 and Stop 2 with OnLimit: three credentials draw 1, 2, then wrap back to 1.
        var onLimit = Provider(new SequentialDataProvider { Start = 1, Stop = 2, ResetStrategy = SequentialResetStrategy.OnLimit });
        Link(onLimit, "GeneratedId", id);
        var template = await Template([id], onLimit);
        var ids = new List<string?>();
        for (var i = 0; i < 3; i++)
            ids.Add((await Values(await NewCredential(template)))["Id"]);
        Assert.Equal(["1", "2", "1"], ids);

        var daily = Field("Id");
        // LatestIndex 5 dated yesterday: a per-day reset starts again at 1 instead of going on
        // from 5.
        var perDay = Provider(new SequentialDataProvider { Start = 1, ResetStrategy = SequentialResetStrategy.PerDay, LatestIndex = 5, LatestDate = DateTime.UtcNow.AddDays(-1) });
        Link(perDay, "GeneratedId", daily);
        Assert.Equal("1", (await Provision([daily], perDay))["Id"]);

        var never = Field("Id");
        // Stop 1 and no reset strategy: the first credential takes 1, and the second creation
        // throws with the end-of-sequence message.
        var ending = Provider(new SequentialDataProvider { Start = 1, Stop = 1 });
        Link(ending, "GeneratedId", never);
        var endingTemplate = await Template([never], ending);
        await NewCredential(endingTemplate);
        var error = await Assert.ThrowsAsync<Exception>(() => NewCredential(endingTemplate));
        Assert.Equal("The sequential data provider reached the end.", error.Message);
    }

    [Fact]
    public async Task Random_numbers_without_duplicates_run_out()
    {
        var number = Field("Number");
        // Start 1 and Stop 3 yield only 1 and 2, so the third draw finds nothing unused and
        // throws.
        var provider = Provider(new RandomDataProvider { Start = 1, Stop = 3 });
        Link(provider, "GeneratedNumber", number);
        var template = await Template([number], provider);

        var drawn = new[] { (await Values(await NewCredential(template)))["Number"], (await Values(await NewCredential(template)))["Number"] };
        // Order sorts the two draws, since they come out in random order.
        Assert.Equal(["1", "2"], drawn.Order());
        var error = await Assert.ThrowsAsync<Exception>(() => NewCredential(template));
        Assert.Equal("The random data provider has no unused number left.", error.Message);
    }

    [Fact]
    public async Task DateTime_falls_back_on_its_second_format()
    {
        var date = Field("Date");
        // "j" is not a standard .NET date format specifier, so formatting with it throws and the
        // provider uses Format2 instead.
        var provider = Provider(new DateTimeDataProvider { Format1 = "j", Format2 = "yyyyMMdd", UseUTC = true });
        Link(provider, "DateTime", date);

        Assert.Equal(DateTime.UtcNow.ToString("yyyyMMdd"), (await Provision([date], provider))["Date"]);
    }

    [Fact]
    public async Task Failing_sources_stop_the_creation_unless_their_code_is_handled()
    {
        var code = Field("Code");
        // /bin/sh -c "exit 3" ends with code 3. With HandleReturnCode the code comes out as the
        // ReturnCode value; without it the same exit becomes an exception.
        var handled = Provider(new ConsoleDataProvider { Application = "/bin/sh", Arguments = "-c \"exit 3\"", HandleReturnCode = true, Parameters = 0 });
        Link(handled, "ReturnCode", code);
        Assert.Equal("3", (await Provision([code], handled))["Code"]);
        var unhandled = Provider(new ConsoleDataProvider { Application = "/bin/sh", Arguments = "-c \"exit 3\"", Parameters = 0 });
        Assert.Equal("The application returned the error code `3`.",
            (await Assert.ThrowsAsync<Exception>(() => Provision([Field("Code")], unhandled))).Message);

        // The endpoint answers with status 500 for every request in this test, and using disposes
        // it at the end.
        using var endpoint = new LoopbackEndpoint("text/plain", "down", 500);
        var httpCode = Field("HttpCode");
        // With HandleHttpCode the 500 comes back as the HttpCode value. Without it the call throws
        // HttpRequestException and no credential is made.
        var handledRest = Provider(new RestApiDataProvider { Request = new RestApiRequestConfiguration { Uri = endpoint.Url, HandleHttpCode = true }, Parameters = 0 });
        Link(handledRest, "HttpCode", httpCode);
        Assert.Equal("500", (await Provision([httpCode], handledRest))["HttpCode"]);
        var unhandledRest = Provider(new RestApiDataProvider { Request = new RestApiRequestConfiguration { Uri = endpoint.Url }, Parameters = 0 });
        await Assert.ThrowsAsync<HttpRequestException>(() => Provision([Field("HttpCode")], unhandledRest));
    }

    [Fact]
    public async Task Files_outside_the_upload_folder_and_missing_rows_are_refused()
    {
        // A relative path that climbs out of the upload folder is refused with the root-folder
        // message.
        var file = Provider(new FileDataProvider { File = "../outside.txt", Parameters = 0 });
        Assert.Equal("The file is outside of the root folder",
            (await Assert.ThrowsAsync<Exception>(() => Provision([Field("Data")], file))).Message);

        // WHERE false returns no rows, and FailIfNoDataRetrieved turns that into an error naming
        // row index 0.
        var row = Provider(new DatabaseDataProvider
        {
            Driver = DatabaseDataProviderDriver.PostgreSql, ConnectionString = Server.ConnectionString,
            Query = "SELECT 'x' AS \"Value\" WHERE false", FailIfNoDataRetrieved = true,
        });
        Assert.Equal("The expected row wasn't found (index: 0).",
            (await Assert.ThrowsAsync<Exception>(() => Provision([Field("Value")], row))).Message);
    }

    [Fact]
    public async Task The_test_page_runs_a_provider_with_the_given_parameters()
    {
        // %{PARAM0} takes the first test parameter: "yes" makes the WHERE true and returns one
        // row, any other value returns none and fails. Parameters = 1 is why the Test page offers
        // exactly one parameter slot.
        var provider = Provider(new DatabaseDataProvider
        {
            Driver = DatabaseDataProviderDriver.PostgreSql, ConnectionString = Server.ConnectionString,
            Query = "SELECT 1 WHERE '%{PARAM0}' = 'yes'", FailIfNoDataRetrieved = true, Parameters = 1,
        });
        // Saving the provider in a template gives it the Id that the controller loads.
        await Template([], provider);

        // Builds the controller from the scope's services and gives it an HttpContext whose user
        // is the administrator principal, so its actions run as the signed-in administrator.
        async Task<CredentialDataProviderTestResultViewModel> Test(string parameter) => await Scoped(async sp =>
        {
            var users = sp.GetRequiredService<UserManager<ApplicationUser>>();
            var admin = await users.FindByNameAsync(ServerFactory.AdminUser);
            var controller = ActivatorUtilities.CreateInstance<CredentialDataProviderController>(sp);
            controller.ControllerContext = new ControllerContext
            {
                HttpContext = new DefaultHttpContext
                {
                    RequestServices = sp,
                    User = await sp.GetRequiredService<SignInManager<ApplicationUser>>().CreateUserPrincipalAsync(admin!),
                },
            };
            // Test renders the form with one slot. TestResult runs the provider with the posted
            // value and reports a failure as Success false with the message, rather than throwing.
            var page = Assert.IsType<CredentialDataProviderTestViewModel>(Assert.IsType<ViewResult>(await controller.Test(provider.Id)).Model);
            Assert.Single(page.Params!);
            var result = await controller.TestResult(new CredentialDataProviderTestViewModel { Id = provider.Id, Params = [parameter] });
            return Assert.IsType<CredentialDataProviderTestResultViewModel>(Assert.IsType<ViewResult>(result).Model);
        });

        Assert.True((await Test("yes")).Success);
        var failed = await Test("no");
        Assert.False(failed.Success);
        Assert.Equal("The expected row wasn't found (index: 0).", failed.Message);
    }
}
