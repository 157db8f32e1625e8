using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Worker;

/// <summary>
/// Serves the worker on a named pipe (a Unix socket outside Windows) by relaying each pipe
/// connection to the worker's loopback port, since the web server listens on TCP only.
/// </summary>
public class PipeRelay : IDisposable
{
    private readonly string _pipeName;
    private readonly int _port;
    private readonly ILogger? _logger;
    private readonly CancellationTokenSource _stop = new();
    private NamedPipeServerStream? _waiting;

    public PipeRelay(string pipeName, int port, ILogger? logger = null)
    {
        _pipeName = pipeName;
        _port = port;
        _logger = logger;
    }

    public void Start()
    {
        Task.Run(AcceptLoop);
    }

    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            var pipe = _waiting = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try
            {
                await Task.Factory.FromAsync(pipe.BeginWaitForConnection, pipe.EndWaitForConnection, null);
            }
            catch (Exception e)
            {
                pipe.Dispose();
                if (!_stop.IsCancellationRequested)
                    _logger?.LogError(e, "Pipe `{Pipe}` stopped accepting connections.", _pipeName);
                return;
            }
            _ = Task.Run(() => Relay(pipe));
        }
    }

    private async Task Relay(NamedPipeServerStream pipe)
    {
        using (pipe)
        using (var tcp = new TcpClient())
        {
            try
            {
                await tcp.ConnectAsync(IPAddress.Loopback, _port);
                var network = tcp.GetStream();
                var toServer = Task.Run(async () =>
                {
                    await pipe.CopyToAsync(network);
                    tcp.Client.Shutdown(SocketShutdown.Send);
                });
                var toClient = network.CopyToAsync(pipe);
                // The server ends its side after the client ended its own, or on its own (the
                // pipe is then closed).
                if (await Task.WhenAny(toServer, toClient) == toServer)
                    await toClient;
            }
            catch (Exception e)
            {
                _logger?.LogDebug(e, "Pipe connection closed.");
            }
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _waiting?.Dispose();
    }
}
