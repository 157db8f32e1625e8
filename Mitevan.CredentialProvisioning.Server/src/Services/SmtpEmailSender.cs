/*
 * Sends mail through System.Net.Mail using the Email settings. The Identity UI overload wraps its
 * arguments in a MailRequest without attachments. The MailRequest overload builds an HTML message,
 * attaches the uploaded files, and authenticates only when a user name is set.
 */
using System.Net;
using System.Net.Mail;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.Extensions.Options;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Settings;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Sends mail (HTML bodies) through the SMTP server of the "Email" settings; while they are not
/// enabled nothing is sent.
/// </summary>
public class SmtpEmailSender(IOptions<EmailSettings> settings, ILogger<SmtpEmailSender> logger) : IEmailSender
{
    public Task SendEmailAsync(string email, string subject, string htmlMessage) =>
        SendEmailAsync(new MailRequest { ToEmail = email, Subject = subject, Body = htmlMessage });

    public async Task SendEmailAsync(MailRequest request)
    {
        var email = settings.Value;
        // Disabled settings make both overloads return without sending or logging, so callers
        // cannot tell a skipped mail from a sent one.
        if (!email.Enabled)
            return;

        // Disposing the message at the end of the method also disposes its attachments and the
        // upload streams they read from.
        using var message = new MailMessage(email.From, request.ToEmail!, request.Subject, request.Body) { IsBodyHtml = true };
        foreach (var file in request.Attachments ?? [])
            message.Attachments.Add(new Attachment(file.OpenReadStream(), file.FileName, file.ContentType));
        using var client = new SmtpClient(email.Host, email.Port) { EnableSsl = email.EnableSsl };
        // Without a user name, no credentials are set and the server is contacted without
        // authentication.
        if (!string.IsNullOrEmpty(email.UserName))
            client.Credentials = new NetworkCredential(email.UserName, email.Password);
        // A send failure throws to the caller and skips the log line below.
        await client.SendMailAsync(message);
        logger.LogInformation("Mail `{Subject}` sent to {To}.", request.Subject, request.ToEmail);
    }
}
