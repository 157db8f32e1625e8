/*
 * Tests the worker program. The first test binds a parsed command line through OptionsBinder over
 * already configured Options. The second test starts the built worker executable under mono as a
 * separate process, with its port and pipe name set through environment variables. It then waits
 * for the worker's listener, drives one signature capture and the tray menu with Tray's Xdo
 * commands, and checks the exit code.
 */
using System.CommandLine;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server;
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
        // Nullable bool options let an absent switch bind as null, so it can be told apart from an
        // explicit false.
        var mgtapi = new Option<bool?>("--management-api");
        var apikey = new Option<string>("--api-key");
        var integritykey = new Option<string>("--integrity-key");
        var systray = new Option<bool?>("--systray");
        var root = new RootCommand { repository, mgtapi, apikey, integritykey, systray };
        Options? bound = null;
        root.SetHandler(o => bound = o, new OptionsBinder(configured, repository, mgtapi, apikey, integritykey, systray));

        // Only repository and systray are given, so those two take the command-line values while
        // APIKey and ManagementApi keep the configured ones.
        root.Invoke(new[] { "--repository", "cli", "--systray", "false" });

        Assert.Equal("cli", bound!.TemplateRepository);
        Assert.False(bound.Systray);
        Assert.Equal("configured-key", bound.APIKey);
        Assert.True(bound.ManagementApi);
    }

    /// <summary>
    /// The worker program on the tests' display, with a tray: one signature capture, written with the
    /// mouse on the pad stand-in's on-screen pad, then Quit in the tray menu.
    /// </summary>
    [Fact]
    public void Quit_in_the_tray_menu_ends_the_program_after_a_signature_capture()
    {
        const int port = 5397;
        using var tray = new Tray();
        var exe = Path.Combine(AppContext.BaseDirectory, "Mitevan.CredentialProvisioning.Biometric.Worker.Server.exe");
        var start = new ProcessStartInfo("mono", exe + " --repository " + Path.Combine(Path.GetTempPath(), "bio-quit-test")) { UseShellExecute = false };
        start.EnvironmentVariables["BIOMETRIC_WORKER_Port"] = port.ToString();
        start.EnvironmentVariables["BIOMETRIC_WORKER_PipeName"] = "biometric-worker-quit-test";
        using var worker = Process.Start(start);
        try
        {
            // Waits up to 30000 ms until a TCP connection to the port succeeds, meaning the worker
            // is listening.
            Assert.True(WaitFor(() => Listening(port), 30000));
            // Started without awaiting: the request only completes once the signature dialog is
            // saved, which the Xdo commands below do.
            var capture = new WebClient().UploadStringTaskAsync($"http://127.0.0.1:{port}/capture?technology=Signotec", "");
            // Finds the visible window titled exactly Signature Capture and drags the mouse from
            // (40,60) through (110,140) to (200,60) inside it, drawing a stroke before Save is
            // clicked.
            Tray.Xdo("search --sync --onlyvisible --name \"^Signature Capture$\" sleep 1 mousemove --window %1 40 60 mousedown 1 "
                + "mousemove --window %1 110 140 mousemove --window %1 200 60 mouseup 1");
            Tray.Xdo("search --onlyvisible --name ^Save$ mousemove --window %1 10 10 click 1");
            // The bitmap comes back base64-encoded: "BM" is "Qk".
            Assert.StartsWith("\"Qk", capture.Result);

            Assert.True(tray.Quit(worker));
            Assert.Equal(0, worker.ExitCode);
        }
        finally
        {
            // Kills the worker when an assertion failed before it exited, so the process does not
            // outlive the test and keep the port.
            if (!worker.HasExited) worker.Kill();
        }
    }

    /// <summary>
    /// A connect that succeeds means something listens on the port; a refused connect throws
    /// SocketException and counts as not yet.
    /// </summary>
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
