/*
 * Starts a private Xvfb display and the worker under mono, then blocks until both are ready. The
 * worker gets its API key, a template folder and a generated finger bitmap from arguments and
 * environment variables. xUnit creates one instance for the "biometric worker" collection and
 * disposes it after the last test. Dispose stops the worker, then Xvfb, then deletes the temp
 * folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Worker.API.Tests;

/// <summary>
/// The biometric worker (005) started as its README says, with mono on an X display of its own,
/// an API key, and the fingerprint stand-in's finger image; it serves on its own pipe name.
/// </summary>
public sealed class BiometricWorkerProcess : IDisposable
{
    public const string ApiKey = "worker-test-key";

    private readonly Process _xvfb;
    private readonly Process _worker;
    /// <summary>
    /// Holds the finger image and the template repository; Dispose deletes it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("bio-worker-test").FullName;
    private readonly StringBuilder _log = new();

    public string PipeName { get; } = $"biometric-worker-test-{Environment.ProcessId}";

    /// <summary>
    /// Clients reach the worker through this pipe name; the TCP port is only probed to tell when
    /// the worker is ready.
    /// </summary>
    public string Address => "http://pipe:/" + PipeName;

    public string Display { get; }

    public BiometricWorkerProcess()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the test output folder until it finds the solution file, then finds the
        // worker's Debug net48 build from there.
        while (!File.Exists(Path.Combine(root, "Mitevan.CredentialProvisioning.sln")))
            root = Path.GetDirectoryName(root)!;
        var exe = Path.Combine(root, "Mitevan.CredentialProvisioning.Biometric.Worker.Server", "bin", "Debug", "net48", "Mitevan.CredentialProvisioning.Biometric.Worker.Server.exe");

        // Takes the first display number from 90 to 189 that has neither an X lock file nor a
        // socket, so it does not clash with a running X server.
        var display = Enumerable.Range(90, 100).First(n => !File.Exists($"/tmp/.X{n}-lock") && !File.Exists($"/tmp/.X11-unix/X{n}"));
        Display = ":" + display;
        _xvfb = Process.Start(new ProcessStartInfo("Xvfb", $"{Display} -screen 0 1280x1024x24 -nolisten tcp") { RedirectStandardError = true })!;
        Wait(() => File.Exists($"/tmp/.X11-unix/X{display}"), "Xvfb");

        var finger = Path.Combine(_folder, "finger.bmp");
        File.WriteAllBytes(finger, FingerImage(120, 160));
        // Binding to port 0 makes the OS pick a free port. The listener is closed at once and the
        // worker is told the number through BIOMETRIC_WORKER_Port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var start = new ProcessStartInfo("mono")
        {
            WorkingDirectory = Path.GetDirectoryName(exe)!,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var arg in new[] { exe, "--api-key", ApiKey, "--repository", Path.Combine(_folder, "templates") })
            start.ArgumentList.Add(arg);
        start.Environment["DISPLAY"] = Display;
        start.Environment["BIOMETRIC_WORKER_Port"] = port.ToString();
        start.Environment["BIOMETRIC_WORKER_PipeName"] = PipeName;
        start.Environment["MORPHO_FINGER_IMAGE"] = finger;
        _worker = Process.Start(start)!;
        // The output and error events arrive on other threads, so every write to _log and every
        // read of it takes the same lock.
        _worker.OutputDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
        _worker.ErrorDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
        _worker.BeginOutputReadLine();
        _worker.BeginErrorReadLine();
        // Ready means the port accepts connections and the pipe's socket file, CoreFxPipe_ plus
        // the name, exists in the temp folder.
        Wait(() => Connects(port) && File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeName)), "the worker");
    }

    public string Log
    {
        get { lock (_log) return _log.ToString(); }
    }

    private void Wait(Func<bool> ready, string what)
    {
        // Polls every 200 ms for up to 60 s. It gives up early if the worker has exited. During
        // the Xvfb wait _worker is still null, so only the timeout applies. The thrown message
        // carries the captured log.
        var end = DateTime.UtcNow.AddSeconds(60);
        while (!ready())
        {
            if (DateTime.UtcNow > end || (_worker?.HasExited ?? false))
                throw new InvalidOperationException($"{what} did not start.\n{Log}");
            Thread.Sleep(200);
        }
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

    /// <summary>
    /// A 24-bit BMP of concentric rings, the finger the reader stand-in sees.
    /// </summary>
    private static byte[] FingerImage(int width, int height)
    {
        // Each BMP row is padded to a multiple of 4 bytes. At width 120 a row is 360 bytes, which
        // needs no padding, so the image is 54 + 360 × 160 = 57654 bytes.
        var stride = (width * 3 + 3) & ~3;
        var image = new byte[54 + stride * height];
        var header = new BinaryWriter(new MemoryStream(image));
        // The 14-byte file header followed by the 40-byte info header (24 bits, no compression)
        // make up the 54-byte offset to the pixels.
        header.Write((byte)'B'); header.Write((byte)'M'); header.Write(image.Length); header.Write(0); header.Write(54);
        header.Write(40); header.Write(width); header.Write(height); header.Write((short)1); header.Write((short)24);
        header.Write(0); header.Write(stride * height); header.Write(3780); header.Write(3780); header.Write(0); header.Write(0);
        for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
            {
                // Grey level 128 + 120·sin(d/3), where d is the distance from (60, 90), stays
                // between 8 and 248, so it always fits a byte. It draws rings about 19 pixels
                // apart.
                var v = (byte)(128 + 120 * Math.Sin(Math.Sqrt((x - 60) * (x - 60) + (y - 90) * (y - 90)) / 3));
                image[54 + y * stride + x * 3] = image[54 + y * stride + x * 3 + 1] = image[54 + y * stride + x * 3 + 2] = v;
            }
        return image;
    }

    public void Dispose()
    {
        // Kill(true) also ends the worker's child processes. The worker is stopped before the
        // folder is deleted because it uses the repository and the finger file.
        if (!_worker.HasExited)
            _worker.Kill(true);
        _worker.WaitForExit(10000);
        // Ended with SIGTERM, so Xvfb removes its lock and socket.
        if (!_xvfb.HasExited)
            Process.Start("kill", _xvfb.Id.ToString())!.WaitForExit();
        _xvfb.WaitForExit(10000);
        Directory.Delete(_folder, true);
    }
}

[CollectionDefinition("biometric worker")]
public class BiometricWorkerCollection : ICollectionFixture<BiometricWorkerProcess>
{
}
