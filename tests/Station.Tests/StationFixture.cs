using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using AccessControlServer;
using Ch.Elca.Iiop;
using com.obrovan.aeos.cardprinter;
using Microsoft.Win32;
using Mitevan.CredentialProvisioning.Client.Library;
using Xunit;

namespace Station.Tests;

/// <summary>
/// What the station meets: the access-control stand-in's naming service on a loopback port, and the
/// client's first instance listening as the client's App does, started after the station was sent a
/// print request while no client ran. Settings go to a registry store of the tests' own
/// (MONO_REGISTRY_PATH, also seen by the processes the tests start).
/// </summary>
public sealed class StationFixture : IDisposable
{
    public const string PrinterKey = @"Software\Obrovan\AEOS_CardPrinter";
    public const string CaptureKey = @"Software\Obrovan\AEOS_Capture";

    private readonly string _registry = Path.Combine(Path.GetTempPath(), "station-tests-" + Guid.NewGuid().ToString("N"));

    public NamingService Naming { get; } = new NamingService();
    public int NamingPort { get; } = FreePort();
    public SingleSoftwareInstance Client { get; }
    public Exception PrintWithoutClient { get; }
    public string[] LastArgs { get; private set; }
    public string Answer { get; set; } = "";

    public StationFixture()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _registry);
        ChannelServices.RegisterChannel(new IiopChannel(new Hashtable { { "port", NamingPort }, { "bindTo", "127.0.0.1" } }), false);
        RemotingServices.Marshal(Naming, "JBoss/Naming/root");

        PrintWithoutClient = Record.Exception(() => new LCPPrinterDriver("desk0", "Layout", "").print(new Hashtable { { "Layout", "Front" } }));
        Client = new SingleSoftwareInstance("lcp/client-windows");
        Client.ArgumentsReceived += (_, e) => { LastArgs = e.Args; e.Output = Answer; };
        if (Client.IsFirstInstance) Client.ListenForArgumentsFromSuccessiveInstances();
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Station settings as an installer writes them, pointed at the naming service on loopback.</summary>
    public void WriteSettings(string name, string productionSet = "", int namingPort = 0)
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obrovan", false);
        using (var printer = Registry.LocalMachine.CreateSubKey(PrinterKey))
        {
            printer.SetValue("PrinterDriver", "com.obrovan.aeos.cardprinter.LCPPrinterDriver");
            printer.SetValue("Name", name);
            printer.SetValue("ProductionSet", productionSet);
            printer.SetValue("HostName", "127.0.0.1");
            printer.SetValue("HostPortNr", namingPort == 0 ? NamingPort : namingPort, RegistryValueKind.DWord);
            printer.SetValue("PortNr", FreePort(), RegistryValueKind.DWord);
        }
        using (var capture = Registry.LocalMachine.CreateSubKey(CaptureKey))
        {
            capture.SetValue("CaptureDriver", "com.obrovan.aeos.capture.LCPCaptureDriver");
            capture.SetValue("Name", name);
            capture.SetValue("SignatureDataSource", "SignPad");
        }
    }

    public static void WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
        {
            Thread.Sleep(100);
        }
        Assert.True(condition());
    }

    public void Dispose()
    {
        if (Directory.Exists(_registry))
        {
            Directory.Delete(_registry, true);
        }
    }
}

[CollectionDefinition("Station")]
public class StationCollection : ICollectionFixture<StationFixture>
{
}
