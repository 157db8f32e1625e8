/*
 * Tests the station end to end against a shared StationFixture. Each test writes registry settings
 * and starts the station, either in process through ObrovanListening.Init and UnInit or as a
 * separate mono process. It then resolves the drivers by name from the fixture's naming service
 * and checks the arguments the fixture records in LastArgs, or the answer it returns. In-process
 * tests always call UnInit in a finally block, so their names are removed before the next test.
 * The collection attribute keeps these tests from running in parallel, since they share the
 * registry and naming service.
 */
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using com.obrovan.aeos;
using com.obrovan.aeos.capture;
using com.obrovan.aeos.cardprinter;
using Microsoft.Win32;
using Mitevan.CredentialProvisioning.JalmeMex;
using omg.org.CosNaming;
using Xunit;

namespace Station.Tests;

[Collection("Station")]
public class StationTests
{
    private readonly StationFixture _env;

    public StationTests(StationFixture env)
    {
        _env = env;
    }

    /// <summary>
    /// Waits until the name is listed, because registration can finish after Init returns. It then
    /// resolves a single name component with an empty kind and casts the object reference to the
    /// requested driver interface.
    /// </summary>
    private T Resolve<T>(string name) where T : class
    {
        StationFixture.WaitFor(() => _env.Naming.Names.Contains(name));
        return (T)(object)_env.Naming.resolve(new[] { new NameComponent(name, "") });
    }

    [Fact]
    public void StationRegistersBothDriversOnLoadAndQuitFromTheTrayRemovesThemAndEndsIt()
    {
        _env.WriteSettings("desk1");
        using var tray = new Tray();
        using var station = Start("Mitevan.CredentialProvisioning.JalmeMex.exe", "");
        station.BeginOutputReadLine();
        try
        {
            // SequenceEqual needs exactly these two names in this order, so a name left behind by
            // another test keeps this condition false.
            StationFixture.WaitFor(() => _env.Naming.Names.SequenceEqual(new[] { "CardPrinter_desk1", "capture_desk1" }));

            // Quitting from the tray must end the process with exit code 0 and unregister both
            // drivers.
            Assert.True(tray.Quit(station));
            Assert.Equal(0, station.ExitCode);
            Assert.Empty(_env.Naming.Names);
        }
        finally
        {
            // Kills the process only when an assertion failed before the quit, so no mono process
            // is left behind.
            if (!station.HasExited) station.Kill();
        }
    }

    /// <summary>
    /// The fixture sent a print request before starting the client; the print and capture tests send the
    /// next requests to that client.
    /// </summary>
    [Fact]
    public void ARequestWithoutAClientIsRefusedAndAClientStartedLaterIsTheFirstInstance()
    {
        // The null-conditional turns a missing refusal into a null message, which fails the
        // comparison.
        Assert.Equal("This is the first instance.", _env.PrintWithoutClient?.Message);
        Assert.True(_env.Client.IsFirstInstance);
    }

    [Theory]
    [InlineData("", "Front")]
    [InlineData("Staff", "Staff")]
    public void PrintRequestReachesTheClientAsProduce(string fixedProductionSet, string expectedLayout)
    {
        // With an empty fixed set, the request's Layout value "Front" becomes the production set.
        // With "Staff", the fixed set wins even though the request says Front.
        _env.WriteSettings("desk2", fixedProductionSet);
        var station = new ObrovanListening();
        station.Init();
        try
        {
            Resolve<PrinterDriver>("CardPrinter_desk2").print(new Hashtable { { "Layout", "Front" }, { "Name", "Ada" } });

            var args = _env.LastArgs;
            Assert.Equal(new[] { "produce", "--prodset", expectedLayout }, args.Take(3));
            var data = new List<string>();
            // The arguments after the first three come in "--data" and "key=value" pairs, so the
            // loop steps by two.
            for (var i = 3; i < args.Length; i += 2)
            {
                Assert.Equal("--data", args[i]);
                data.Add(args[i + 1]);
            }
            // Sorted because the order of a Hashtable's entries is not defined.
            Assert.Equal(new[] { "Layout=Front", "Name=Ada" }, data.OrderBy(d => d));
        }
        finally
        {
            station.UnInit();
        }
    }

    [Fact]
    public void CaptureRequestsReturnTheBytesTheClientAnswers()
    {
        _env.WriteSettings("desk3");
        var station = new ObrovanListening();
        station.Init();
        try
        {
            var capture = Resolve<CaptureDriver>("capture_desk3");
            var image = new byte[] { 0xFF, 0xD8, 0x01, 0x02 };
            // The fixture answers with these bytes in base64, and each capture call must decode
            // them back to the same array.
            _env.Answer = Convert.ToBase64String(image);

            Assert.Equal(image, capture.capturePhoto());
            Assert.Equal(new[] { "capture", "--technology", "Webcam" }, _env.LastArgs);
            Assert.Equal(image, capture.captureSignature());
            Assert.Equal(new[] { "capture", "--technology", "SignPad" }, _env.LastArgs);
        }
        finally
        {
            // Cleared so later tests do not receive this image.
            _env.Answer = "";
            station.UnInit();
        }
    }

    [Fact]
    public void SettingsRoundTripThroughTheRegistry()
    {
        // Every property gets a non-default value, so the test shows each one survives the form
        // and the registry.
        var edited = new ObrovanListening
        {
            HostName = "127.0.0.1", HostPort = 4528, ClientPort = 4628, PrefixNameServiceLocation = "corbaloc",
            PostfixNameServiceLocation = "NameService", PrinterNames = "desk4,desk5", CardPrinterPrefix = "Printer_",
            ProductionSetField = "Badge", ProductionSet = "Staff", CaptureName = "cam4", CapturePrefix = "cap_",
            PhotoDataSource = "Camera", SignatureDataSource = "SignPad",
        };
        using var form = new SettingsForm();
        form.SetConfig(edited);
        var saved = new ObrovanListening();
        form.GetConfig(saved);
        saved.SaveRegistry();

        var read = new ObrovanListening();
        read.ReadRegistry();
        // Reflection compares every public property, so a new property is covered automatically
        // and must also round-trip.
        foreach (var property in typeof(ObrovanListening).GetProperties())
        {
            Assert.Equal(property.GetValue(edited), property.GetValue(read));
        }
    }

    [Fact]
    public void MissingSettingsFallBackToTheDefaults()
    {
        // Passing false means no exception is thrown when the key is already missing.
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obrovan", false);
        var station = new ObrovanListening();
        station.ReadRegistry();
        Assert.Equal("Layout", station.ProductionSetField);

        // Only HostName is set and the capture key stays empty. PrinterNames and CaptureName must
        // then fall back to the lowercase machine name.
        using (var printer = Registry.LocalMachine.CreateSubKey(StationFixture.PrinterKey))
        {
            printer.SetValue("HostName", "127.0.0.1");
        }
        using (Registry.LocalMachine.CreateSubKey(StationFixture.CaptureKey))
        {
        }
        station.ReadRegistry();
        Assert.Equal(Environment.MachineName.ToLower(), station.PrinterNames);
        Assert.Equal(Environment.MachineName.ToLower(), station.CaptureName);
    }

    // Error paths.

    [Fact]
    public void WithoutANamingServiceBindingFailsWithAConnectionError()
    {
        // Both ports are free and nothing listens on them, so binding cannot reach a naming
        // service.
        var channel = new DWebChannel
        {
            HostName = "127.0.0.1", HostPort = StationFixture.FreePort(), ClientPort = StationFixture.FreePort(),
        };
        channel.Init();
        try
        {
            Assert.Throws<ConnectionException>(() => channel.bind(new LCPCaptureDriver("Webcam", "SignPad"), "capture_desk6"));
        }
        finally
        {
            channel.Dispose();
        }
    }

    [Fact]
    public void ADriverDisabledInTheSettingsIsNotRegistered()
    {
        _env.WriteSettings("desk7");
        var station = new ObrovanListening();
        station.ReadRegistry();
        using (var form = new SettingsForm())
        {
            form.SetConfig(station);
            ((CheckBox)form.Controls.Find("chkEnableCardPrinter", true)[0]).Checked = false;
            form.GetConfig(station);
        }
        // Persists the disabled printer setting that the form edit produced.
        station.SaveRegistry();

        station.Init();
        try
        {
            StationFixture.WaitFor(() => _env.Naming.Names.Contains("capture_desk7"));
            // Waiting for the capture name first and then requiring it to be the only name shows
            // the printer was never registered.
            Assert.Equal(new[] { "capture_desk7" }, _env.Naming.Names);
        }
        finally
        {
            station.UnInit();
        }
    }

    /// <summary>
    /// The station program against the access-control stand-in program. Under Mono a named mutex does not
    /// cross processes, so the station finds no client running and refuses both requests.
    /// </summary>
    [Fact]
    public void WithoutAClientTheStationProgramRefusesTheServersRequests()
    {
        // A separate naming port keeps this server apart from the fixture's naming service.
        var namingPort = StationFixture.FreePort();
        _env.WriteSettings("desk8", namingPort: namingPort);
        var lines = new List<string>();
        var done = new ManualResetEventSlim();
        using var server = Start("AccessControlServer.exe", "--host 127.0.0.1 --port " + namingPort);
        server.OutputDataReceived += (_, e) =>
        {
            // The handler runs on another thread, so the list is locked here and when it is read.
            lock (lines) lines.Add(e.Data);
            // Null data means the output stream closed. The capture line is the last one expected,
            // so either case ends the wait.
            if (e.Data == null || e.Data.StartsWith("capture ")) done.Set();
        };
        server.BeginOutputReadLine();
        using var station = Start("Mitevan.CredentialProvisioning.JalmeMex.exe", "");
        station.BeginOutputReadLine();
        try
        {
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
            lock (lines)
            {
                Assert.Contains("registered: CardPrinter_desk8, capture_desk8", lines);
                Assert.Contains("print CardPrinter_desk8: failed: This is the first instance.", lines);
                Assert.Contains("capture capture_desk8 photo: failed: This is the first instance.", lines);
            }
        }
        finally
        {
            foreach (var process in new[] { station, server })
            {
                if (!process.HasExited) process.Kill();
            }
        }
    }

    private static Process Start(string program, string arguments)
    {
        // Runs the program through mono from the test output folder. Shell execution is turned off
        // so that standard output can be redirected and read line by line.
        return Process.Start(new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, program) + " " + arguments)
        {
            UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory,
        });
    }
}
