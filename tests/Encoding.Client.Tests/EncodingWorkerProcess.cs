/*
 * Starts the built encoding worker as a separate dotnet process for the test class, waits until it
 * accepts TCP connections, and kills it when the class is done. Its output and error lines are
 * gathered into Log, which is added to the failure raised when startup does not complete.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Encoding.Client.Tests;

/// <summary>
/// The encoding worker stand-in started as the README says, on a free loopback port, with an API key
/// and a short wait for a card.
/// </summary>
public sealed class EncodingWorkerProcess : IDisposable
{
    public const string ApiKey = "encoding-test-key";
    public const int InsertionTimeout = 300;

    private readonly Process _worker;
    private readonly StringBuilder _log = new();

    public string Address { get; }

    public EncodingWorkerProcess()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the test binaries to the directory holding the solution file, from which
        // the worker's build output is located.
        while (!File.Exists(Path.Combine(root, "Mitevan.CredentialProvisioning.sln")))
            root = Path.GetDirectoryName(root)!;
        // Binding port 0 lets the OS choose a free port. The listener is stopped right away so the
        // worker can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Address = $"http://127.0.0.1:{port}";

        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each argument on its own, so paths with spaces need no quoting.
        foreach (var arg in new[] { Path.Combine(root, "stubs", "EncodingWorker", "bin", "Debug", "net10.0", "EncodingWorker.dll"),
                     "--urls", Address, "--api-key", ApiKey, "--insertion-timeout", InsertionTimeout.ToString() })
            start.ArgumentList.Add(arg);
        _worker = Process.Start(start)!;
        // The handlers run on other threads, so appends to _log and reads of it share one lock.
        _worker.OutputDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
        _worker.ErrorDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
        _worker.BeginOutputReadLine();
        _worker.BeginErrorReadLine();

        // Polls every 200 ms for up to 60 seconds, and stops early if the process exits.
        var end = DateTime.UtcNow.AddSeconds(60);
        while (!Connects(port))
        {
            if (DateTime.UtcNow > end || _worker.HasExited)
                throw new InvalidOperationException($"The encoding worker did not start.\n{Log}");
            Thread.Sleep(200);
        }
    }

    public string Log
    {
        get { lock (_log) return _log.ToString(); }
    }

    private static bool Connects(int port)
    {
        try
        {
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, and the wait of up to 10 seconds lets the exit
        // complete.
        if (!_worker.HasExited)
            _worker.Kill(true);
        _worker.WaitForExit(10000);
    }
}
