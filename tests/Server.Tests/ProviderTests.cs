/*
 * Checks each data provider kind end to end: a test builds fields, a provider and links with the
 * ProvisioningTests helpers, creates a credential from a template through the server's services
 * and reads back the stored values. Outside data comes from the test itself: rows in the test
 * database, files in the server's upload folder, a LoopbackEndpoint for REST and SOAP, or a key
 * stored through the key service. Tests that call Template once and NewCredential twice check
 * state a provider keeps between credentials, while Provision makes a fresh template for a single
 * credential.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataConversion;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Npgsql;
using Xunit;

namespace Server.Tests;

/// <summary>
/// Each provider kind fills a credential created from its template.
/// </summary>
public class ProviderTests(ProvidersServer server) : ProvisioningTests(server), IClassFixture<ProvidersServer>
{
    /// <summary>
    /// The fixture is a ProvidersServer, so the cast gives the folder from which the server reads
    /// provider files.
    /// </summary>
    private string UploadPath => ((ProvidersServer)Server).UploadPath;

    [Fact]
    public async Task Random_gives_a_number_in_its_range()
    {
        var number = Field("Number");
        var provider = Provider(new RandomDataProvider { Start = 10, Stop = 20 });
        // GeneratedNumber is the provider's output name, mapped here to the Number field.
        Link(provider, "GeneratedNumber", number);

        var value = ulong.Parse((await Provision([number], provider))["Number"]!);
        // The assertion treats Stop as exclusive: with Start 10 and Stop 20 only 10 to 19 pass.
        Assert.InRange(value, 10UL, 19UL);
    }

    [Fact]
    public async Task Sequential_gives_the_next_number_to_each_credential()
    {
        var id = Field("Id");
        var provider = Provider(new SequentialDataProvider { Start = 100, Step = 5 });
        // PadLeft with 8 and 0 pads to eight characters with zeros, so 100 becomes 00000100.
        Link(provider, "GeneratedId", id, new PadLeftDataConversion { Parameters = ["8", "0"] });
        // Both credentials come from one template, so the provider's counter carries over: 100 for
        // the first, 100 + 5 = 105 for the second.
        var template = await Template([id], provider);

        Assert.Equal("00000100", (await Values(await NewCredential(template)))["Id"]);
        Assert.Equal("00000105", (await Values(await NewCredential(template)))["Id"]);
    }

    [Fact]
    public async Task DateTime_gives_the_date_with_the_day_of_the_year()
    {
        var date = Field("Date");
        // Format1 yy gives the two-digit year and AddDaysOfYear appends the day of the year as
        // three digits, in UTC.
        var provider = Provider(new DateTimeDataProvider { Format1 = "yy", AddDaysOfYear = true, UseUTC = true });
        Link(provider, "DateTime", date);

        var now = DateTime.UtcNow;
        // For example, day 36 of a year ending in 25 gives 25036.
        Assert.Equal(now.ToString("yy") + now.DayOfYear.ToString("000"), (await Provision([date], provider))["Date"]);
    }

    [Fact]
    public async Task Console_gives_the_output_of_the_application()
    {
        var name = Field("Name", "ada");
        var output = Field("Output");
        // %{PARAM0} is replaced by the value of the field linked to PARAM0, so the shell runs echo
        // hello-ada.
        var provider = Provider(new ConsoleDataProvider { Application = "/bin/sh", Arguments = "-c \"echo hello-%{PARAM0}\"", Parameters = 1 });
        Link(provider, "PARAM0", name);
        Link(provider, "Output", output);

        // The expected value has no trailing newline, so the stored output does not keep the
        // newline echo prints.
        Assert.Equal("hello-ada", (await Provision([name, output], provider))["Output"]);
    }

    [Fact]
    public async Task Database_gives_one_row_to_each_credential()
    {
        // The provider queries the same database the server uses, so the table made here is
        // visible to it.
        var connectionString = Server.ConnectionString;
        await using (var connection = new NpgsqlConnection(connectionString))
        {
            await connection.OpenAsync();
            await using var command = new NpgsqlCommand(
                "CREATE TABLE people (id int, team text, first_name text);" +
                "INSERT INTO people VALUES (1, 'blue', 'Ada'), (2, 'red', 'Alan'), (3, 'blue', 'Grace');", connection);
            await command.ExecuteNonQueryAsync();
        }
        var team = Field("Team", "blue");
        var firstName = Field("FirstName");
        var provider = Provider(new DatabaseDataProvider
        {
            Driver = DatabaseDataProviderDriver.PostgreSql,
            ConnectionString = connectionString,
            Query = "SELECT first_name AS \"FirstName\" FROM people WHERE team = '%{PARAM0}' ORDER BY id",
            Parameters = 1,
        });
        Link(provider, "PARAM0", team);
        Link(provider, "FirstName", firstName);
        // Both credentials share one template, so they get successive rows of the query: Ada and
        // then Grace, the blue rows in id order; the red row is filtered out.
        var template = await Template([team, firstName], provider);

        Assert.Equal("Ada", (await Values(await NewCredential(template)))["FirstName"]);
        Assert.Equal("Grace", (await Values(await NewCredential(template)))["FirstName"]);
    }

    [Fact]
    public async Task File_gives_the_content_of_a_file_under_the_upload_folder()
    {
        // The provider's File path is relative to the upload folder; %{PARAM0} makes it
        // badge-ada.txt.
        await File.WriteAllTextAsync(Path.Combine(UploadPath, "badge-ada.txt"), "Ada's badge");
        var name = Field("Name", "ada");
        var data = Field("Data");
        var provider = Provider(new FileDataProvider { File = "badge-%{PARAM0}.txt", ReadAsText = true, Parameters = 1 });
        Link(provider, "PARAM0", name);
        Link(provider, "Data", data);

        Assert.Equal("Ada's badge", (await Provision([name, data], provider))["Data"]);
    }

    [Fact]
    public async Task Excel_gives_the_filtered_row_of_a_workbook()
    {
        // A header row and two data rows; with IsFirstRowAsColumnNames the header names the
        // columns that RowFilter and the field link use.
        Xlsx.Write(Path.Combine(UploadPath, "people.xlsx"), "People",
            ["Team", "FirstName"], ["red", "Alan"], ["blue", "Ada"]);
        var team = Field("Team", "blue");
        var firstName = Field("FirstName");
        var provider = Provider(new ExcelDataProvider
        {
            File = "people.xlsx", Worksheet = "People", IsFirstRowAsColumnNames = true,
            RowFilter = "Team = '%{PARAM0}'", Parameters = 1,
        });
        Link(provider, "PARAM0", team);
        Link(provider, "FirstName", firstName);

        // Only the blue row passes the filter, giving Ada.
        Assert.Equal("Ada", (await Provision([team, firstName], provider))["FirstName"]);
    }

    [Fact]
    public async Task RestApi_gives_fields_of_the_response()
    {
        // The endpoint answers every request with this JSON, whatever its path.
        using var endpoint = new LoopbackEndpoint("application/json", "{\"data\":{\"badge\":\"B-42\"}}");
        var name = Field("Name", "ada");
        var badge = Field("Badge");
        var number = Field("Number", "none");
        var provider = Provider(new RestApiDataProvider
        {
            Request = new RestApiRequestConfiguration { HttpMethod = "GET", Uri = endpoint.Url + "badge?name=%{PARAM0}" },
            // A path that goes on past a text value finds nothing.
            ResponseFields = ["Badge=data.badge", "Number=data.badge.number"],
            Parameters = 1,
        });
        Link(provider, "PARAM0", name);
        Link(provider, "Badge", badge);
        Link(provider, "Number", number);

        var values = await Provision([name, badge, number], provider);
        // Badge comes from data.badge, while Number ends up null although its field default was
        // none, so the provider's empty result replaced the default.
        Assert.Equal(("B-42", null), (values["Badge"], values["Number"]));
        // Exactly one request was made, with %{PARAM0} replaced by the Name default.
        Assert.Equal("/badge?name=ada", Assert.Single(endpoint.Requests).PathAndQuery);
    }

    [Fact]
    public async Task SoapApi_gives_elements_of_the_response()
    {
        using var endpoint = new LoopbackEndpoint("text/xml",
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><GetBadgeResponse><BadgeNumber>77</BadgeNumber></GetBadgeResponse></soap:Body></soap:Envelope>");
        var name = Field("Name", "ada");
        var badge = Field("Badge");
        // The provider sends RequestXml with its parameter filled in, passes OperationName as the
        // SOAPAction header and takes BadgeNumber out of the response.
        var provider = Provider(new SoapApiDataProvider
        {
            Endpoint = endpoint.Url, OperationName = "GetBadge", RequestXml = "<GetBadge><Name>%{PARAM0}</Name></GetBadge>",
            ResponseFields = ["BadgeNumber"], Parameters = 1,
        });
        Link(provider, "PARAM0", name);
        // The link uses the response element name BadgeNumber, not the Badge field name.
        Link(provider, "BadgeNumber", badge);

        Assert.Equal("77", (await Provision([name, badge], provider))["Badge"]);
        var request = Assert.Single(endpoint.Requests);
        Assert.Equal("GetBadge", request.Headers["SOAPAction"]);
        Assert.Contains("<Name>ada</Name>", request.Body);
    }

    [Fact]
    public async Task Crypto_encrypts_with_a_stored_key()
    {
        // A random 16-byte AES-128 key, stored hex-encoded in the database under the first team.
        var keyBytes = RandomNumberGenerator.GetBytes(16);
        var teamId = await TeamId();
        var keyId = await Scoped(sp => sp.GetRequiredService<ICredentialKeyService>().Create(new CredentialKey
        {
            Name = "Key", OwnerId = teamId, KeyType = "aes128", KeyStoreType = "database", Value = Convert.ToHexString(keyBytes),
        }));
        var input = Field("Input", "00112233445566778899AABBCCDDEEFF");
        var output = Field("Output");
        var provider = Provider(new CryptoDataProvider
        {
            KeyId = keyId,
            Crypto = new CryptoProperties { Operation = CryptoOperation.Encrypt, CipherMode = CipherMode.ECB, PaddingMode = PaddingMode.None },
        });
        Link(provider, "Input", input);
        Link(provider, "Output", output);

        // The expected output is computed locally with the same key: ECB with no padding encrypts
        // exactly one 16-byte block, which the 32 hex digits of the input make up.
        using var aes = Aes.Create();
        aes.Key = keyBytes;
        var expected = aes.EncryptEcb(Convert.FromHexString(input.DefaultValue!), PaddingMode.None);
        // The comparison uses uppercase hex, the form Convert.ToHexString produces.
        Assert.Equal(Convert.ToHexString(expected), (await Provision([input, output], provider))["Output"]);
    }

    [Fact]
    public async Task CredentialReference_copies_a_field_of_the_credential()
    {
        var first = Field("First", "Ada");
        var copy = Field("Copy");
        var provider = Provider(new CredentialReferenceDataProvider());
        // With no settings, this provider copies a field of the same credential: the link named
        // First puts the First field's value into Copy.
        Link(provider, "First", copy);

        Assert.Equal("Ada", (await Provision([first, copy], provider))["Copy"]);
    }
}
