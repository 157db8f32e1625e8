/*
 * Plays a minimal SMTP server on a loopback TcpListener that records each message's recipient and
 * body in a queue. It then starts the server twice against it, once with email enabled and once
 * disabled. Each time, a production set is created with an email notification for Completed and
 * Failed, a production token is made for it, and the set is moved to Completed. The first run must
 * leave exactly one mail, to the admin, carrying the subject and reason. The second run must add
 * none.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Xunit;

namespace Server.Tests;

/// <summary>
/// Production set mails through the SMTP sender, received by an SMTP server played on loopback.
/// </summary>
public class EmailTests
{
    [Fact]
    public async Task SetStateChangeIsMailedToTheTeamOwnerOnlyWhileEmailIsEnabled()
    {
        // Port 0 lets the OS pick a free port; the chosen port is read back from LocalEndpoint and
        // handed to the server as Email:Port.
        using var smtp = new TcpListener(IPAddress.Loopback, 0);
        smtp.Start();
        var mails = new ConcurrentQueue<(string To, string Data)>();
        // Connections are served one after another on a background task, so every message of both
        // runs lands in the same queue.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var connection = await smtp.AcceptTcpClientAsync();
                using var reader = new StreamReader(connection.GetStream(), Encoding.ASCII);
                using var writer = new StreamWriter(connection.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                // The 220 greeting comes first because an SMTP client waits for it before sending
                // its first command.
                await writer.WriteLineAsync("220 localhost");
                string to = "";
                // Every command other than DATA gets a bare 250, which is enough for the greeting,
                // sender and recipient steps; the loop ends on QUIT or a closed stream.
                for (var line = await reader.ReadLineAsync(); line != null && !line.StartsWith("QUIT"); line = await reader.ReadLineAsync())
                {
                    // "RCPT TO:" is eight characters, so "RCPT TO:<x>" yields "x"; with several
                    // recipients only the last is kept.
                    if (line.StartsWith("RCPT TO:"))
                        to = line[8..].Trim('<', '>');
                    if (line == "DATA")
                    {
                        await writer.WriteLineAsync("354 go ahead");
                        var data = new StringBuilder();
                        for (var l = await reader.ReadLineAsync(); l != "."; l = await reader.ReadLineAsync())
                            data.AppendLine(l);
                        // The mail is queued before the 250 below, so a sender that waits for that
                        // reply finds it recorded when it returns.
                        mails.Enqueue((to, data.ToString()));
                    }
                    await writer.WriteLineAsync("250 OK");
                }
                await writer.WriteLineAsync("221 bye");
            }
        });

        // Each call builds its own server with a fresh database and disposes it on return; the
        // dictionary entries become configuration keys.
        async Task ChangeState(bool enabled, string name)
        {
            using var server = new ServerFactory(new Dictionary<string, string?>
            {
                ["Email:Enabled"] = enabled.ToString(), ["Email:Host"] = "127.0.0.1", ["Email:Port"] = ((IPEndPoint)smtp.LocalEndpoint).Port.ToString(),
            });
            var admin = await server.SignIn();
            var api = server.Client(admin);
            var set = await api.PostAsJsonAsync("api/ProductionSet/Create", new ProductionSet
            {
                Name = name, OwnerId = await server.SeedTeam(admin),
                Notifications = [new EmailProductionSetNotification { States = [ProvisioningState.Completed, ProvisioningState.Failed] }],
            }).Read<Guid>();
            // The token body is put into the query as returned, and "all%20printed" decodes to the
            // "all printed" that the mail's reason line must carry.
            var token = await (await api.PostAsJsonAsync("api/ProductionToken/CreateToken", new ProductionTokenRequest { Name = "t", ProductionSetId = set })).Content.ReadAsStringAsync();
            (await api.PutAsync($"api/ProductionToken/ChangeProductionSetState?token={token}&state=Completed&stateReason=all%20printed", null)).EnsureSuccessStatusCode();
        }

        await ChangeState(true, "Batch 9");
        var mail = Assert.Single(mails);
        Assert.Equal(ServerFactory.AdminUser, mail.To);
        Assert.Contains("Subject: Production set Batch 9 changed to Completed", mail.Data);
        Assert.Contains("Reason: all printed", mail.Data);

        // The queue still holds the first mail, so Single here proves the disabled run sent
        // nothing.
        await ChangeState(false, "Batch 10");
        Assert.Single(mails);
    }
}
