/*
 * Carries prompt text together with named, typed binary attachments uploaded with it.
 */
using System.Collections.Generic;

namespace Mitevan.CredentialProvisioning.Server.Services;

public sealed record PromptUploadContext(string Text, IReadOnlyList<PromptBinaryAttachment> Attachments);

public sealed record PromptBinaryAttachment(string FileName, string MediaType, byte[] Data);
