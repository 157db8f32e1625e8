using System.CommandLine;
using System.Net.Sockets;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;
using Xunit;
using static Biometric.Worker.Tests.FormsHelper;

namespace Biometric.Worker.Tests;

public class ProgramTests
{
    [Fact]
    public void Command_line_overrides_only_the_options_it_names()
    {
        var configured = new Options { TemplateRepository = "configured", APIKey = "configured-key", ManagementApi = true, Systray = true };
        var repository = new Option<string>("--repository");
        var mgtapi = new Option<bool?>("--management-api");
        var apikey = new Option<string>("--api-key");
        var integritykey = new Option<string>("--integrity-key");
        var systray = new Option<bool?>("--systray");
        var root = new RootCommand { repository, mgtapi, apikey, integritykey, systray };
        Options? bound = null;
        root.SetHandler(o => bound = o, new OptionsBinder(configured, repository, mgtapi, apikey, integritykey, systray));

        root.Invoke(new[] { "--repository", "cli", "--systray", "false" });

        Assert.Equal("cli", bound!.TemplateRepository);
        Assert.False(bound.Systray);
        Assert.Equal("configured-key", bound.APIKey);
        Assert.True(bound.ManagementApi);
    }

    [Fact]
    public void Quit_in_the_tray_menu_ends_the_program()
    {
        const int port = 5397;
        Environment.SetEnvironmentVariable("BIOMETRIC_WORKER_Port", port.ToString());
        Environment.SetEnvironmentVariable("BIOMETRIC_WORKER_PipeName", "biometric-worker-quit-test");
        int? exitCode = null;
        var program = new Thread(() => exitCode = Program.Main(new[] { "--repository", Path.Combine(Path.GetTempPath(), "bio-quit-test") }));
        program.SetApartmentState(ApartmentState.STA);
        program.Start();
        try
        {
            Assert.True(WaitFor(() => Listening(port) && Application.OpenForms.OfType<MainForm>().Any(f => f.IsHandleCreated), 30000));
            var mainForm = Application.OpenForms.OfType<MainForm>().First();

            mainForm.Invoke((Action)(() => Field<ToolStripMenuItem>(mainForm, "quitToolStripMenuItem").PerformClick()));

            Assert.True(program.Join(20000));
            Assert.Equal(0, exitCode);
            Assert.False(Listening(port));
        }
        finally
        {
            Environment.SetEnvironmentVariable("BIOMETRIC_WORKER_Port", null);
            Environment.SetEnvironmentVariable("BIOMETRIC_WORKER_PipeName", null);
        }
    }

    private static bool Listening(int port)
    {
        try
        {
            using var client = new TcpClient();
            client.Connect("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
