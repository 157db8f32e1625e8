/*
 * Carries one outgoing mail: its recipient, subject, body and optional uploaded attachments.
 */
using Microsoft.AspNetCore.Http;

namespace Mitevan.CredentialProvisioning.Server.Data
{
    public class MailRequest
    {
        public string? ToEmail { get; set; }
        public string? Subject { get; set; }
        public string? Body { get; set; }
        public List<IFormFile>? Attachments { get; set; }
    }
}
