/*
 * Limits for prompt file uploads: 10 files, 512 KiB per file, 2 MiB per image, 5 MiB in total,
 * 200,000 extracted text characters, and an allow-list of extensions written in lower case with
 * the leading dot.
 */
namespace Mitevan.CredentialProvisioning.Server.Settings;

public class PromptUploadSettings
{
    public int MaxFiles { get; set; } = 10;
    public long MaxFileBytes { get; set; } = 512 * 1024;
    public long MaxImageBytes { get; set; } = 2 * 1024 * 1024;
    public long MaxTotalBytes { get; set; } = 5 * 1024 * 1024;
    public int MaxExtractedTextCharacters { get; set; } = 200000;
    public string[] AllowedExtensions { get; set; } = [
        ".c", ".cfg", ".conf", ".cpp", ".cs", ".css", ".csv", ".h", ".hpp", ".html", ".ini",
        ".java", ".jpg", ".jpeg", ".js", ".json", ".log", ".md", ".odt", ".ods", ".pdf", ".png",
        ".py", ".sql", ".svg", ".ts", ".txt", ".webp", ".xlsx", ".xml", ".yaml", ".yml",
        ".bmp", ".docx"
    ];
}
