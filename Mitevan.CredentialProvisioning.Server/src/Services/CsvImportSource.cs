/*
 * Opens an upload as either a plain CSV or a ZIP holding exactly one CSV plus files it refers to.
 * OpenAsync buffers the whole input in memory and checks its first bytes. For a ZIP, it copies the
 * single .csv entry into its own stream and keeps the archive open. ResolveAsset can then read
 * other entries by paths relative to the CSV's folder. Dispose releases the archive, which owns
 * the buffered upload, and the CSV stream.
 */
using System.IO.Compression;

namespace Mitevan.CredentialProvisioning.Server.Services;

public sealed class CsvImportSource : IDisposable
{
    /// <summary>
    /// 32 MiB, checked against an entry's declared uncompressed length before it is opened.
    /// </summary>
    private const long MaximumEntrySize = 32 * 1024 * 1024;
    private readonly MemoryStream _csvStream;
    private readonly ZipArchive? _archive;
    /// <summary>
    /// Folder of the CSV inside the archive with no trailing slash, for example "a/b" for
    /// "a/b/c.csv"; empty for a plain CSV or a root-level one.
    /// </summary>
    private readonly string _csvDirectory;

    private CsvImportSource(MemoryStream csvStream, ZipArchive? archive, string csvDirectory)
    {
        _csvStream = csvStream;
        _archive = archive;
        _csvDirectory = csvDirectory;
    }

    public Stream CsvStream => _csvStream;

    public static async Task<CsvImportSource> OpenAsync(Stream input)
    {
        var buffer = new MemoryStream();
        await input.CopyToAsync(buffer);
        buffer.Position = 0;

        // A non-ZIP upload is the CSV itself, and with no archive ResolveAsset always returns
        // null.
        if (!IsZip(buffer))
        {
            return new CsvImportSource(buffer, null, string.Empty);
        }

        // With leaveOpen false the archive owns the buffer, so disposing the archive closes it.
        var archive = new ZipArchive(buffer, ZipArchiveMode.Read, leaveOpen: false);
        // Entries with an empty Name are folders; the extension match ignores case, so "data.CSV"
        // counts.
        var csvEntries = archive.Entries
            .Where(entry => !string.IsNullOrEmpty(entry.Name) && Path.GetExtension(entry.FullName).Equals(".csv", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Zero or several CSV files both fail, and the archive is disposed here because no
        // instance will own it.
        if (csvEntries.Count != 1)
        {
            archive.Dispose();
            throw new InvalidDataException("A ZIP import must contain exactly one CSV file.");
        }

        var csvEntry = csvEntries[0];
        using var entryStream = OpenEntry(csvEntry);
        var csvStream = new MemoryStream();
        await entryStream.CopyToAsync(csvStream);
        csvStream.Position = 0;

        return new CsvImportSource(csvStream, archive, GetDirectory(csvEntry.FullName));
    }

    public byte[]? ResolveAsset(string reference)
    {
        if (_archive is null || string.IsNullOrWhiteSpace(reference))
        {
            return null;
        }

        var normalized = NormalizeReference(reference);
        if (normalized is null)
        {
            return null;
        }

        var entry = _archive.Entries.FirstOrDefault(e => string.Equals(NormalizeEntryName(e.FullName), normalized, StringComparison.OrdinalIgnoreCase));
        if (entry is null)
        {
            return null;
        }

        using var entryStream = OpenEntry(entry);
        using var output = new MemoryStream();
        entryStream.CopyTo(output);
        return output.ToArray();
    }

    public void Dispose()
    {
        _archive?.Dispose();
        _csvStream.Dispose();
    }

    /// <summary>
    /// Rejects absolute URIs, rooted paths and anything with a colon, then resolves against the CSV
    /// folder. With folder "data" and "../img/a.png", the segments become "data", which ".." pops,
    /// then "img" and "a.png", giving "img/a.png". A ".." above the archive root returns null.
    /// </summary>
    private string? NormalizeReference(string reference)
    {
        var normalized = reference.Trim().Replace('\\', '/');
        if (Uri.TryCreate(normalized, UriKind.Absolute, out _) ||
            normalized.StartsWith('/') || normalized.Contains(':'))
        {
            return null;
        }

        var combined = string.IsNullOrEmpty(_csvDirectory)
            ? normalized
            : _csvDirectory + "/" + normalized;
        var segments = new List<string>();
        foreach (var segment in combined.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (segment == ".")
            {
                continue;
            }

            if (segment == "..")
            {
                if (segments.Count == 0)
                {
                    return null;
                }

                segments.RemoveAt(segments.Count - 1);
                continue;
            }

            segments.Add(segment);
        }

        return string.Join('/', segments);
    }

    private static string NormalizeEntryName(string name)
    {
        return name.Replace('\\', '/').TrimStart('/');
    }

    private static string GetDirectory(string name)
    {
        var normalized = NormalizeEntryName(name);
        var separator = normalized.LastIndexOf('/');
        return separator < 0 ? string.Empty : normalized[..separator];
    }

    private static Stream OpenEntry(ZipArchiveEntry entry)
    {
        if (entry.Length > MaximumEntrySize)
        {
            throw new InvalidDataException("A ZIP entry exceeds the maximum supported import size.");
        }

        return entry.Open();
    }

    /// <summary>
    /// Reads four bytes and rewinds; a stream shorter than four bytes is not taken as a ZIP.
    /// </summary>
    private static bool IsZip(Stream stream)
    {
        Span<byte> signature = stackalloc byte[4];
        var read = stream.Read(signature);
        stream.Position = 0;

        return read == 4 &&
            signature[0] == 0x50 &&
            signature[1] == 0x4b &&
            (signature[2] == 0x03 || signature[2] == 0x05 || signature[2] == 0x07) &&
            (signature[3] == 0x04 || signature[3] == 0x06 || signature[3] == 0x08);
    }
}
