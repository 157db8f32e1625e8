/*
 * Holds the shared test plumbing: ProvidersServer starts the server with its own temporary upload
 * folder, ProvisioningTests turns fields and providers into a stored template and credential
 * through the server's services, LoopbackEndpoint records requests on a loopback HTTP port, and
 * Xlsx writes a minimal workbook. Provision chains Template, NewCredential and Values, and each
 * step runs in its own DI scope, so scoped services such as the database context are new for every
 * step. Fields and providers stay plain objects until Template adds them to a template and the
 * template service saves it, with every provider set by default to run on creation.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Server.Tests;

/// <summary>
/// The server started on a fresh database, with an upload folder of its own.
/// </summary>
public class ProvidersServer : ServerFactory
{
    public string UploadPath { get; }

    /// <summary>
    /// The parameterless constructor is the one xUnit uses for the fixture; it makes a new
    /// temporary folder and adds no other settings.
    /// </summary>
    public ProvidersServer() : this(Directory.CreateTempSubdirectory("credprov-upload").FullName, []) { }

    /// <summary>
    /// The given settings are copied before Upload:Path is added, so the caller's dictionary is
    /// left unchanged and the folder overrides any Upload:Path passed in.
    /// </summary>
    protected ProvidersServer(string uploadPath, Dictionary<string, string?> settings)
        : base(new Dictionary<string, string?>(settings) { ["Upload:Path"] = uploadPath })
    {
        UploadPath = uploadPath;
    }

    protected override void Dispose(bool disposing)
    {
        // The server is disposed first; the folder and its contents are then deleted, only when
        // disposing and only if the folder still exists.
        base.Dispose(disposing);
        if (disposing && Directory.Exists(UploadPath))
            Directory.Delete(UploadPath, true);
    }
}

/// <summary>
/// Builds templates through the server's services and creates credentials from them.
/// </summary>
public abstract class ProvisioningTests(ServerFactory server)
{
    protected ServerFactory Server { get; } = server;

    /// <summary>
    /// Each call gets a new scope, disposed once the action's task completes, so entities loaded in
    /// one call are not tracked by the next.
    /// </summary>
    protected async Task<T> Scoped<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Server.Services.CreateScope();
        return await action(scope.ServiceProvider);
    }

    /// <summary>
    /// Wraps the action so it returns a value, and reuses the generic overload.
    /// </summary>
    protected Task Scoped(Func<IServiceProvider, Task> action) => Scoped(async sp => { await action(sp); return true; });

    /// <summary>
    /// Fields are always String-typed; a null default leaves the field without a value unless a
    /// provider fills it.
    /// </summary>
    protected static CredentialDataField Field(string name, string? defaultValue = null) =>
        new() { Name = name, DefaultValue = defaultValue, DataType = DataFieldType.String };

    /// <summary>
    /// Names the provider after its type, so two providers of the same type in one template get the
    /// same name.
    /// </summary>
    protected static T Provider<T>(T provider, int priority = 0,
        DataProviderExecutionTrigger trigger = DataProviderExecutionTrigger.OnCreate, string? triggerParameter = null)
        where T : CredentialDataProvider
    {
        provider.Name = typeof(T).Name;
        provider.Priority = priority;
        provider.ExecutionTrigger = trigger;
        provider.ExecutionTriggerParameter = triggerParameter;
        return provider;
    }

    /// <summary>
    /// Links the provider's value (or input) fieldName to the field; conversions apply in the given order.
    /// </summary>
    protected static void Link(CredentialDataProvider provider, string fieldName, CredentialDataField field, params FieldDataConversion[] conversions)
    {
        // Each conversion gets LastUpdate one second after the one before it (now, now + 1 s, now
        // + 2 s), so their timestamps follow the order they were passed in.
        var added = DateTime.UtcNow;
        for (var i = 0; i < conversions.Length; i++)
            conversions[i].LastUpdate = added.AddSeconds(i);
        // The link holds the field object itself, so that same instance must also be among the
        // template's fields.
        provider.FieldLinks.Add(new CredentialDataFieldLink { FieldName = fieldName, DataField = field, DataConversions = conversions.ToList() });
    }

    /// <summary>
    /// The owner is the first team in the database; the server's fresh database must already hold a
    /// team, or First throws.
    /// </summary>
    protected Task<Guid> TeamId() => Scoped(sp => Task.FromResult(
        sp.GetRequiredService<CredentialProvisioningContext>().Teams.Select(t => t.Id).First()));

    protected async Task<Guid> Template(CredentialDataField[] fields, params CredentialDataProvider[] providers)
    {
        // A GUID in the name keeps template names distinct across tests that share one server.
        var template = new CredentialTemplate { Name = "Template " + Guid.NewGuid(), OwnerId = await TeamId() };
        foreach (var field in fields) template.DataFields.Add(field);
        foreach (var provider in providers) template.DataProviders.Add(provider);
        return await Scoped(sp => sp.GetRequiredService<ICredentialTemplateService>().Create(template));
    }

    protected async Task<Guid> NewCredential(Guid templateId)
    {
        var teamId = await TeamId();
        return await Scoped(sp => sp.GetRequiredService<ICredentialService>().Create(
            new Credential { Name = "Credential", OwnerId = teamId, CredentialTemplateId = templateId }));
    }

    /// <summary>
    /// Values are keyed by field name; ToDictionary throws if two data entries share a field name.
    /// </summary>
    protected Task<Dictionary<string, string?>> Values(Guid credentialId) => Scoped(sp => Task.FromResult(
        sp.GetRequiredService<ICredentialService>().GetAllData(credentialId).ToDictionary(d => d.DataField.Name, d => d.Value)));

    /// <summary>
    /// Creates a credential from a new template and returns its values by field name.
    /// </summary>
    protected async Task<Dictionary<string, string?>> Provision(CredentialDataField[] fields, params CredentialDataProvider[] providers) =>
        await Values(await NewCredential(await Template(fields, providers)));
}

/// <summary>
/// A small HTTP endpoint on loopback that answers every request with one response and keeps the requests.
/// </summary>
public sealed class LoopbackEndpoint : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Url { get; }
    public ConcurrentQueue<(string Method, string PathAndQuery, string Body, WebHeaderCollection Headers)> Requests { get; } = new();

    public LoopbackEndpoint(string contentType, string response, int status = 200)
    {
        // A TcpListener on port 0 is started and stopped only to learn a free port number, which
        // HttpListener then takes.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        // The accept loop runs in the background; Close in Dispose makes GetContextAsync throw,
        // and the catch ends the loop.
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); } catch { return; }
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var headers = new WebHeaderCollection();
                // Headers are copied into a new collection, so they stay readable after the
                // context is closed.
                foreach (string key in context.Request.Headers) headers[key] = context.Request.Headers[key];
                // The request is recorded before the response is written, so a caller that has its
                // response already finds the request in Requests.
                Requests.Enqueue((context.Request.HttpMethod, context.Request.Url!.PathAndQuery, await reader.ReadToEndAsync(), headers));
                var bytes = Encoding.UTF8.GetBytes(response);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}

/// <summary>
/// Writes a one-sheet .xlsx workbook (cells as inline strings).
/// </summary>
public static class Xlsx
{
    /// <summary>
    /// Every cell is an inline string, so the workbook needs no shared-strings part; column letters
    /// run from A, one per cell.
    /// </summary>
    public static void Write(string path, string sheetName, params string[][] rows)
    {
        const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        const string pkg = "http://schemas.openxmlformats.org/package/2006/relationships";
        var sheet = new StringBuilder($"<worksheet xmlns=\"{main}\"><sheetData>");
        for (var r = 0; r < rows.Length; r++)
        {
            sheet.Append($"<row r=\"{r + 1}\">");
            for (var c = 0; c < rows[r].Length; c++)
                sheet.Append($"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(rows[r][c])}</t></is></c>");
            sheet.Append("</row>");
        }
        sheet.Append("</sheetData></worksheet>");

        // Create mode fails if the file already exists.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // Each entry's writer is disposed straight away, closing the entry before the next is
        // created, as Create mode allows only one open entry at a time.
        void Add(string name, string content)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(content);
        }
        // The package relationship points to the workbook, whose rId1 points to sheet1.xml, and
        // the content types cover each part a reader opens on the way.
        Add("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
            "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
            "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
            "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
            "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
        Add("_rels/.rels", $"<Relationships xmlns=\"{pkg}\"><Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        Add("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{rel}\"><sheets><sheet name=\"{sheetName}\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
        Add("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{pkg}\"><Relationship Id=\"rId1\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
        Add("xl/worksheets/sheet1.xml", sheet.ToString());
    }
}
