/*
 * Checks how a server credential becomes the worker's dynamic data and the helpers behind that.
 * Each data value is keyed by its field's name, and binary values marked for image rendering
 * become data URIs. UpdateData reports how many entries actually changed.
 */
using System.Dynamic;
using Mitevan.CredentialProvisioning.Core.Models;
using Xunit;

namespace Core.Tests;

public class WorkerCredentialTests
{
    /// <summary>
    /// Every value gets its own field and the same fixed last-update date, so the latest change
    /// date is known in advance.
    /// </summary>
    private static CredentialDataValue Value(string name, string? value, DataFieldType type = DataFieldType.String, string? rendering = null) =>
        new() { DataField = new CredentialDataField { Name = name, DataType = type, OverrideRendering = rendering }, Value = value, LastUpdate = new DateTime(2024, 1, 1) };

    [Fact]
    public void ServerCredentialBecomesWorkerDataAndUpdatesCountOnlyChanges()
    {
        var credential = new Credential { Name = "Alice", Signature = "sig" };
        credential.Data.Add(Value("FirstName", "Alice"));
        credential.Data.Add(Value("Photo", "FFD8FFE0", DataFieldType.Binary, "image"));

        var worker = WorkerCredentialBase.FromServerCredential(credential);
        var data = (IDictionary<string, object>)worker.Data;
        Assert.Equal("Alice", data["FirstName"]);
        // The hex bytes are Base64 encoded into a data URI whose media type is detected from the
        // bytes. LastUpdate is the latest of the values' dates.
        Assert.Equal("data:image/jpeg;base64,/9j/4A==", data["Photo"]);
        Assert.Equal("sig", worker.Signature);
        Assert.Equal(new DateTime(2024, 1, 1), worker.LastUpdate);

        // Equal text in a different string instance counts as unchanged, while the new Uid key
        // counts, so the total is 1. Repeating the same Uid changes nothing and returns 0.
        var count = worker.UpdateData(new Dictionary<string, object> { ["FirstName"] = new string("Alice".ToCharArray()), ["Uid"] = 42L }, new DateTime(2025, 1, 1));
        Assert.Equal(1, count);
        Assert.Equal(0, worker.UpdateData(new Dictionary<string, object> { ["Uid"] = 42L }));
        // The date passed to the first update stays, because the second call passes no date and
        // changes nothing.
        Assert.Equal(new DateTime(2025, 1, 1), worker.LastUpdate);
    }

    [Fact]
    public void ImageRenderingFallsBackToTheStoredValue()
    {
        // "Image" works here as "image" did above. Non-hex text falls back to the stored value,
        // bytes with no recognised type get an empty media type, and a String field ignores the
        // rendering.
        Assert.Equal("not hex", WorkerCredentialBase.GetValue(Value("Photo", "not hex", DataFieldType.Binary, "Image")));
        Assert.Equal("data:;base64,AQI=", WorkerCredentialBase.GetValue(Value("Photo", "0102", DataFieldType.Binary, "Image")));
        Assert.Equal("0102", WorkerCredentialBase.GetValue(Value("Photo", "0102", DataFieldType.String, "Image")));
    }

    [Fact]
    public void RawDictionaryKeysValuesByFieldName()
    {
        // The value with no DataField has no name and is left out of the dictionary.
        var data = new[] { Value("A", "1"), Value("B", "2"), new CredentialDataValue { Value = "orphan" } };
        Assert.Equal(new Dictionary<string, object> { ["A"] = "1", ["B"] = "2" }, data.ToRawDictionary());
        Assert.Equal(new DateTime(2024, 1, 1), data.Take(2).GetLatestChangeDate());
        // An empty sequence has no latest date and returns null.
        Assert.Null(Array.Empty<CredentialDataValue>().GetLatestChangeDate());
    }
}
