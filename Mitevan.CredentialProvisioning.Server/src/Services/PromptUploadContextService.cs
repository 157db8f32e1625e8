/*
 * Turns the files uploaded with a prompt into one text context plus a list of binary attachments,
 * checking limits first and stopping at the first one passed. ReadAsync drops null and empty
 * files, then checks the file count and the total size before reading anything. For each file it
 * checks the extension against the allowed list and a size cap, which is separate for images.
 * Images and PDFs are kept as raw bytes with their media type, office documents are unzipped and
 * stripped of XML tags by ReadOfficeText, and any other file is decoded as UTF-8. The joined text
 * is finally cut to the character limit.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Reads the files uploaded with an AI prompt within the PromptUpload limits: images and PDF
/// documents become binary attachments, office documents (docx, xlsx, odt, ods) and text files
/// become text, each under a header naming the file.
/// </summary>
public class PromptUploadContextService(IOptions<PromptUploadSettings> settings)
{
    /// <summary>
    /// Only the image/ entries get the image size cap, so a PDF is held to the general file cap
    /// even though it is also sent as an attachment.
    /// </summary>
    private static readonly Dictionary<string, string> BinaryMediaTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".png"] = "image/png",
        [".jpg"] = "image/jpeg",
        [".jpeg"] = "image/jpeg",
        [".webp"] = "image/webp",
        [".bmp"] = "image/bmp",
        [".pdf"] = "application/pdf",
    };

    /// <summary>
    /// These are the ZIP entries that hold each format's text: the Word body, the Excel shared
    /// strings table, and the OpenDocument content part. For xlsx, cell values stored as numbers or
    /// inline strings are not in sharedStrings.xml, so they are not seen.
    /// </summary>
    private static readonly Dictionary<string, string[]> OfficeTextEntries = new(StringComparer.OrdinalIgnoreCase)
    {
        [".docx"] = ["word/document.xml"],
        [".xlsx"] = ["xl/sharedStrings.xml"],
        [".odt"] = ["content.xml"],
        [".ods"] = ["content.xml"],
    };

    /// <summary>
    /// The context of the files, or an error message when a limit is passed. No file gives an
    /// empty context.
    /// </summary>
    public async Task<(PromptUploadContext? Context, string? Error)> ReadAsync(IEnumerable<IFormFile>? files, string? fragmentType, CancellationToken cancellationToken)
    {
        // A null options value falls back to the defaults of PromptUploadSettings.
        var limits = settings.Value ?? new PromptUploadSettings();
        // Null and zero-length files are dropped before any limit is checked, so they neither
        // count toward MaxFiles nor produce an empty section.
        var list = files?.Where(f => f != null && f.Length > 0).ToList() ?? [];

        // The whole upload is refused before any file is read. For example, with MaxFiles 5, six
        // non-empty files give only this error.
        if (list.Count > limits.MaxFiles)
            return (null, $"At most {limits.MaxFiles} files can be uploaded.");
        if (list.Sum(f => f.Length) > limits.MaxTotalBytes)
            return (null, $"The uploaded files exceed {limits.MaxTotalBytes} bytes in total.");

        var text = new StringBuilder();
        var attachments = new List<PromptBinaryAttachment>();

        foreach (var file in list)
        {
            // Only the last path segment of the client's file name is kept, and it is used in
            // headers and error messages.
            var name = Path.GetFileName(file.FileName);
            // The extension is lowercased before the lookup, so "Scan.PNG" is checked as ".png".
            var extension = Path.GetExtension(name).ToLowerInvariant();
            if (!limits.AllowedExtensions.Contains(extension))
                return (null, $"The file type of `{name}` is not allowed.");

            // mediaType is set for PDFs too, but only an image/ type selects MaxImageBytes. For
            // example, a 3 MB .pdf is checked against MaxFileBytes.
            var isImage = BinaryMediaTypes.TryGetValue(extension, out var mediaType) && mediaType.StartsWith("image/");
            var max = isImage ? limits.MaxImageBytes : limits.MaxFileBytes;
            if (file.Length > max)
                return (null, $"The file `{name}` exceeds {max} bytes.");

            // The file is copied whole into memory, and the size checks above bound how much.
            using var stream = new MemoryStream();
            await file.CopyToAsync(stream, cancellationToken);
            var bytes = stream.ToArray();

            // Any type in BinaryMediaTypes, image or PDF, becomes an attachment and adds nothing
            // to the text.
            if (mediaType != null)
            {
                attachments.Add(new PromptBinaryAttachment(name, mediaType, bytes));
                continue;
            }

            string content;
            if (OfficeTextEntries.TryGetValue(extension, out var entries))
            {
                content = ReadOfficeText(bytes, entries);
            }
            else
            {
                // All other allowed files are decoded as UTF-8, whatever their real encoding.
                content = Encoding.UTF8.GetString(bytes);
            }

            // Each text file goes under a "--- name ---" header line, with its content on the
            // lines after it.
            text.Append("--- ").Append(name).AppendLine(" ---").AppendLine(content);
        }

        var result = text.ToString();
        // The cut counts the UTF-16 characters of the whole text, headers included, and can fall
        // in the middle of a file. Attachments are not affected.
        if (result.Length > limits.MaxExtractedTextCharacters)
            result = result[..limits.MaxExtractedTextCharacters];

        return (new PromptUploadContext(result, attachments), null);
    }

    /// <summary>
    /// The text of the document's XML parts, one paragraph or cell per line.
    /// </summary>
    private static string ReadOfficeText(byte[] bytes, string[] entries)
    {
        try
        {
            using var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
            var text = new StringBuilder();
            foreach (var entryName in entries)
            {
                var entry = zip.GetEntry(entryName);
                // A document without the expected entry adds nothing for that entry.
                if (entry == null)
                    continue;
                using var reader = new StreamReader(entry.Open());
                var xml = reader.ReadToEnd();
                // Closing tags of paragraphs (w:p, text:p), shared strings (si) and cells (c)
                // become newlines before all tags are removed, so each item keeps its own line.
                // For xlsx the strings come in shared-table order, not cell order.
                xml = Regex.Replace(xml, @"</(w:p|text:p|si|c)>", "\n");
                // Tags are removed by a pattern, not by an XML parser, and entities such as &amp;
                // are decoded only afterwards.
                text.Append(System.Net.WebUtility.HtmlDecode(Regex.Replace(xml, "<[^>]+>", string.Empty)));
            }
            return text.ToString();
        }
        catch (InvalidDataException)
        {
            // A file that is not a valid ZIP archive gives empty text instead of an error, so it
            // still gets a header with nothing under it.
            return string.Empty;
        }
    }
}
