using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Newtonsoft.Json;
using System.Text;
using System.IO;

// ReSharper disable once CheckNamespace
namespace Mitevan.CredentialProvisioning.Client.Library
{
    /// <summary>
    /// This is serialized to JSON on a single line, which the listener reads with ReadLine.
    /// </summary>
    public class SingleSoftwareArguments
    {
        /// <summary>
        /// Indicates if the arguments should be received in async mode
        /// </summary>
        public bool Async { get; set; }

        /// <summary>
        /// Arguments received from the other instance
        /// </summary>
        public string[] Args { get; set; }

        public SingleSoftwareArguments()
        {
        }
    }

    /// <summary>
    /// Class to prevent multiple instances of a software and allow communication between instances.
    /// </summary>
    public class SingleSoftwareInstance : IDisposable
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
        
        /// <summary>
        /// This is set only once MaxCalls calls have been handled, and it releases WaitCallsEnd.
        /// </summary>
        private readonly AutoResetEvent _waitEnd = new AutoResetEvent(false);

        private Mutex? _mutex;
        private bool _ownsMutex;
        private bool _disposed;
        private int _calls;

        protected string _identifier;

        /// <summary>
        /// Indicates if this instance is the first instance.
        /// </summary>
        public bool IsFirstInstance => _ownsMutex;

        /// <summary>
        /// Contains the latest output of the software.
        /// </summary>
        public string? LatestOutput { get; private set; }

        /// <summary>
        /// Takes the named mutex. When it is held but the holder's pipe does not answer, the old
        /// handle is dropped and ownership is requested once more.
        /// </summary>
        public SingleSoftwareInstance(string applicationName)
        {
            _identifier = GetMutexIdentifier(applicationName);

            // Get exclusive lock - using the same identifier for both mutex and pipe
            _mutex = new Mutex(true, _identifier, out _ownsMutex);

            // check if we got the exclusive lock
            if (!_ownsMutex && !IsInstanceAlive(_identifier, timeoutMs: 1000))
            {
                // The mutex is held elsewhere, but its pipe did not accept a connection within one
                // second.
                log.Warn(
                    "Detected zombie instance (mutex held but pipe not responding). Attempting recovery...");

                // The mutex exists but the instance isn't responding - it's a zombie
                // Try to take over by releasing our handle and creating the mutex again
                if (Mutex.TryOpenExisting(_identifier, out var existingMutex))
                {
                    // Disposing only closes this process's handle to the existing mutex.
                    try
                    {
                        existingMutex?.Dispose();
                    }
                    catch (AbandonedMutexException)
                    {
                        // The mutex was abandoned - we can now take it!
                        log.Info("Abandoned mutex detected and handled.");
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error while disposing existing mutex.", ex);
                    }
                }

                // Try to create the mutex again - if the zombie is cleaned up, we might get it
                try
                {
                    _mutex?.Dispose();
                    // Ownership is requested again. _ownsMutex stays false if the other holder
                    // still has it.
                    _mutex = new Mutex(true, _identifier, out _ownsMutex);

                    if (_ownsMutex)
                    {
                        log.Info("Successfully recovered from zombie instance.");
                    }
                }
                catch (AbandonedMutexException)
                {
                    // An AbandonedMutexException here is treated as having acquired the mutex.
                    _ownsMutex = true;
                    log.Info("Acquired abandoned mutex successfully.");
                }
                catch (Exception ex)
                {
                    log.Error("Failed to recover from zombie instance.", ex);
                }
            }
        }

        /// <summary>
        /// Checks if an instance of the application is already running.
        /// </summary>
        /// <param name="applicationName">Application identifier</param>
        /// <returns>Flag indicating if instance already running</returns>
        public static bool IsAlreadyRunning(string applicationName)
        {
            var identifier = GetMutexIdentifier(applicationName);
            // This only tests that the mutex exists, not that its holder answers on the pipe.
            if (Mutex.TryOpenExisting(identifier, out var mutex))
            {
                mutex?.Dispose();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if an instance is actually alive and responding by attempting to connect to its named pipe.
        /// </summary>
        /// <param name="identifier">The application identifier</param>
        /// <param name="timeoutMs">Maximum time to wait for connection</param>
        /// <returns>True if instance is alive and responding, false if it's dead or not responding</returns>
        private static bool IsInstanceAlive(string identifier, int timeoutMs = 1000)
        {
            try
            {
                using var client = new NamedPipeClientStream(identifier);
                // The probe connects and closes without writing. The listener reads no line, sends
                // no reply, counts no call and starts listening again.
                client.Connect(timeoutMs);
                return true; // We were able to connect, so the instance is alive
            }
            catch (TimeoutException)
            {
                // Can't connect within timeout - instance might be hung or dead
                log.Warn($"Named pipe connection timeout for {identifier} - instance appears to be a zombie.");
                return false;
            }
            catch (IOException)
            {
                // Pipe doesn't exist or other I/O error - instance is dead
                log.Warn($"Named pipe I/O error for {identifier} - instance appears to be a zombie.");
                return false;
            }
            catch (Exception ex)
            {
                // Any other error - assume instance is not responding
                log.Warn($"Error testing instance liveness for {identifier}: {ex.Message}");
                return false;
            }
        }

        private static string GetMutexIdentifier(string applicationName)
        {
            // The same name serves as mutex and pipe name, e.g. "A/B" gives "MITEVAN_A_B".
            return string.Format("MITEVAN_{0}", applicationName.Replace('/', '_'));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the owner releases. ReleaseMutex must run on the thread that owns the
                // mutex, so the finalizer thread leaves it to the system to free at exit. The handle
                // is closed too: while any handle is open, the next instance is not the first.
                if (disposing && _mutex is not null)
                {
                    if (_ownsMutex)
                        _mutex.ReleaseMutex();
                    _mutex.Dispose();
                    _mutex = null;
                }

                _disposed = true;
            }
        }

        ~SingleSoftwareInstance()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool Async { get; set; }

        /// <summary>
        /// Zero means no limit, so listening never ends and WaitCallsEnd never returns.
        /// </summary>
        public int MaxCalls { get; set; }

        /// <summary>
        /// This blocks until the listener stops after reaching MaxCalls.
        /// </summary>
        public void WaitCallsEnd()
        {
            _waitEnd.WaitOne();
        }

        /// <summary>
        /// Uses the Async property as the mode.
        /// </summary>
        public bool PassArgumentsToFirstInstance(string[] args)
        {
            return PassArgumentsToFirstInstance(args, Async);
        }

        /// <summary>
        /// Sends the provided arguments to the first instance of the application.
        /// </summary>
        /// <param name="args">The arguments to send.</param>
        /// <param name="async">Flag indicating if the arguments should be sent asynchronously.</param>
        /// <returns>Flag indicating if the arguments were successfully sent.</returns>
        /// <exception cref="InvalidOperationException">This is the first instance</exception>
        public bool PassArgumentsToFirstInstance(string[] args, bool async)
        {
            var result = false;
            LatestOutput = null;
            // A first instance has no one to send to, so this throws before any pipe I/O.
            if (IsFirstInstance)
            {
                throw new InvalidOperationException("This is the first instance.");
            }

            try
            {
                using var client = new NamedPipeClientStream(_identifier);
                var streamWriter = new StreamWriter(client);
                // The client gets only 200 ms to reach the listener, which serves one connection
                // at a time.
                client.Connect(200);

                streamWriter.WriteLine(JsonConvert.SerializeObject(new SingleSoftwareArguments
                    { Async = async, Args = args }));
                streamWriter.Flush();

                var streamReader = new StreamReader(client);
                // The server writes "True" or "False", which bool.TryParse accepts. A missing or
                // unparseable line leaves result false.
                bool.TryParse(streamReader.ReadLine(), out result);
                var latestOutput = streamReader.ReadLine();
                // An empty output line leaves LatestOutput null, as set at the start of the call.
                if (!string.IsNullOrEmpty(latestOutput))
                {
                    latestOutput = Encoding.UTF8.GetString(Convert.FromBase64String(latestOutput));
                    LatestOutput = latestOutput;
                }
            }
            catch (TimeoutException exception)
            {
                log.Error("Named Pipe Client failed with timeout.", exception);
            }
            catch (System.IO.IOException exception)
            {
                log.Error("Named Pipe Client failed with I/O error.", exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                log.Error("Named Pipe Client failed with unauthorized access.", exception);
            }

            return result;
        }

        /// <summary>
        /// Listens for arguments from successive instances of the application.
        /// </summary>
        /// <exception cref="InvalidOperationException">This is not the first instance</exception>
        public void ListenForArgumentsFromSuccessiveInstances()
        {
            if (!IsFirstInstance)
            {
                throw new InvalidOperationException("This is not the first instance.");
            }

            // Listening runs on a pool thread, so this returns at once.
            ThreadPool.QueueUserWorkItem(ListenForArguments);
        }

        private void ListenForArguments(object? state)
        {
            if (Thread.CurrentThread.Name is null)
                Thread.CurrentThread.Name = "ListenForArguments";

            // Windows pipes grant read/write only to the current user's SID, so other accounts
            // cannot connect; elsewhere the pipe is a socket file of the current user.
            PipeSecurity? security = null;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                security = new PipeSecurity();

                using var currentIdentity = WindowsIdentity.GetCurrent();
                var sid = currentIdentity.User!;

                security.AddAccessRule(new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            }

            // The server allows a single pipe instance, so concurrent senders wait or time out. It
            // stays open between connections, so a sender never meets a closing pipe.
#if NETFRAMEWORK
            using var server = new NamedPipeServerStream(_identifier, PipeDirection.InOut, 1,
                PipeTransmissionMode.Byte, PipeOptions.None, 1024, 1024, security);
#else
            using var server = security is null
                ? new NamedPipeServerStream(_identifier, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 1024, 1024)
                : NamedPipeServerStreamAcl.Create(_identifier, PipeDirection.InOut, 1,
                    PipeTransmissionMode.Byte, PipeOptions.None, 1024, 1024, security);
#endif

            // Each connection is followed by a fresh listen unless MaxCalls is set and reached.
            // Connections that carry no arguments or fail never raise _calls.
            do
            {
                ListenForArgumentsOnce(server);
            }
            while (MaxCalls == 0 || Volatile.Read(ref _calls) < MaxCalls);

            _waitEnd.Set();
        }

        private void ListenForArgumentsOnce(NamedPipeServerStream server)
        {
            try
            {
                var result = false;

                var streamReader = new StreamReader(server);

                server.WaitForConnection();
                SingleSoftwareArguments? receivedArguments = null;
                if (server.IsConnected)
                {
                    var text = streamReader.ReadLine();
                    if (!string.IsNullOrEmpty(text))
                    {
                        receivedArguments = JsonConvert.DeserializeObject<SingleSoftwareArguments>(text);
                    }
                }

                // Nothing is written back when the line is empty or deserializes to null. The
                // client then reads null and reports false.
                if (receivedArguments is not null)
                {
                    string output = string.Empty;

                    // In async mode the reply is always true with empty output, sent before the
                    // handler has run.
                    if (receivedArguments.Async)
                    {
                        ThreadPool.QueueUserWorkItem(CallOnArgumentsReceived, receivedArguments.Args);
                        result = true;
                    }
                    else
                    {
                        result = CallOnArgumentsReceived(receivedArguments.Args, out output);
                    }

                    var streamWriter = new StreamWriter(server);
                    streamWriter.WriteLine(result);
                    // Output is Base64 so multi-line text fits on the single line the client
                    // reads. Empty output encodes to an empty line.
                    streamWriter.WriteLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(output)));
                    streamWriter.Flush();
                }
            }
            catch (System.IO.IOException exception)
            {
                log.Error("Named Pipe Server failed with I/O error.", exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                log.Error("Named Pipe Server failed with unauthorized access.", exception);
            }
            finally
            {
                if (server.IsConnected)
                    server.Disconnect();
            }
        }

        private void CallOnArgumentsReceived(object? state)
        {
            try
            {
                // Any other state type is ignored.
                if (state is string[] args)
                {
                    // A pool thread keeps its first name, and renaming it throws on .NET Framework.
                    if (Thread.CurrentThread.Name is null)
                        Thread.CurrentThread.Name = "CallOnArgumentsReceived";
                    // Handler exceptions are logged here, because nothing else observes this pool
                    // thread.
                    CallOnArgumentsReceived(args, out _);
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        private bool CallOnArgumentsReceived(string[] args, out string output)
        {
            OnArgumentsReceived(args, out output, out var result);
            // _calls rises only after a handler returns without throwing. On the async path this
            // happens on a worker thread, possibly after the listener has checked the limit.
            Interlocked.Increment(ref _calls);
            return result;
        }


        /// <summary>
        /// Raised when a new instance is started and sends its parameters to the main instance.
        /// </summary>
        public event EventHandler<ArgumentsReceivedEventArgs> ArgumentsReceived;


        private void OnArgumentsReceived(string[] args, out string output, out bool result)
        {
            var eventArgs = new ArgumentsReceivedEventArgs()
            {
                Args = args,
            };
            // With no subscribers the defaults apply, giving result true and empty output.
            ArgumentsReceived?.Invoke(this, eventArgs);

            output = eventArgs.Output;
            result = eventArgs.Result;
        }
    }
}
