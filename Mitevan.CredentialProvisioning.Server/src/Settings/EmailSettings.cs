namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "Email" section.
/// </summary>
public class EmailSettings
{
    /// <summary>
    /// Mail is sent (email notifications of production sets, the account pages' mails); off, nothing is sent.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// The SMTP server.
    /// </summary>
    public string Host { get; set; } = "localhost";

    public int Port { get; set; } = 25;

    /// <summary>
    /// Sender address of every mail.
    /// </summary>
    public string From { get; set; } = "credprov@localhost";

    /// <summary>
    /// Signs in to the SMTP server when set.
    /// </summary>
    public string? UserName { get; set; }

    public string? Password { get; set; }

    /// <summary>
    /// STARTTLS on the connection.
    /// </summary>
    public bool EnableSsl { get; set; }
}
