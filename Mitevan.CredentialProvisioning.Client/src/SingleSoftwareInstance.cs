/*
 * Keeps one running copy of an application per name and forwards command-line arguments from later
 * copies to the first one. The constructor tries to take a named mutex. The copy that gets it is
 * the first instance and calls ListenForArgumentsFromSuccessiveInstances, while later copies call
 * PassArgumentsToFirstInstance. Both sides use a named pipe with the same identifier: the client
 * sends one JSON line of arguments and reads back a success line and a Base64 output line. The
 * listener raises ArgumentsReceived for each message, counts handled calls in _calls, and sets
 * _waitEnd once MaxCalls is reached so that WaitCallsEnd returns.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace Mitevan.CredentialProvisioning.Client
{
    /// <summary>
    /// Carries the forwarded arguments to ArgumentsReceived handlers, which set Result and Output
    /// to be sent back to the calling instance. Result defaults to true, so a handler that leaves
    /// it alone reports success.
    /// </summary>
    public class ArgumentsReceivedEventArgs : EventArgs
    {
        public string[] Args { get; set; }
        public bool Result { get; set; } = true;
        public string Output { get; set; } = string.Empty;
    }

    public class SingleSoftwareInstance : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Set by the listener once MaxCalls calls have been counted; WaitCallsEnd blocks on it.
        /// </summary>
        private readonly AutoResetEvent _waitEnd = new AutoResetEvent(false);

        private Mutex _mutex;
        private readonly bool _ownsMutex;
        private bool _disposed;
        /// <summary>
        /// Number of handled messages. It is incremented with Interlocked and read with Volatile
        /// because handlers and the listener run on thread-pool threads.
        /// </summary>
        private int _calls;
        protected string _identifier;

        public SingleSoftwareInstance(string applicationName)
        {
            // Serves as both the mutex name and the pipe name, so both instances must build it
            // from the same application name; for example "tools/cli" becomes "MITEVAN_tools_cli".
            _identifier = $"MITEVAN_{applicationName.Replace('/', '_')}";
            // Requests initial ownership; _ownsMutex is true only if this call created the mutex,
            // which is what makes this the first instance.
            _mutex = new Mutex(true, _identifier, out _ownsMutex);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the owner releases the mutex; a later instance never held it, and
                // ReleaseMutex on an unowned mutex throws.
                if (_mutex != null && _ownsMutex)
                {
                    _mutex.ReleaseMutex();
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
        /// Zero means no limit; a positive value stops the listener after that many counted calls.
        /// </summary>
        public int MaxCalls { get; set; }
        public event EventHandler<ArgumentsReceivedEventArgs>? ArgumentsReceived;
        public bool IsFirstInstance => _ownsMutex;

        public void WaitCallsEnd() => _waitEnd.WaitOne();

        public bool PassArgumentsToFirstInstance(string[] args)
        {
            bool result = false;

            if (IsFirstInstance)
            {
                throw new InvalidOperationException("This is the first instance.");
            }

            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(_identifier))
                {
                    StreamWriter streamWriter = new StreamWriter(pipeClient);
                    // Waits up to 200 milliseconds for the first instance. On timeout the
                    // TimeoutException below is logged and false is returned.
                    pipeClient.Connect(200);

                    streamWriter.WriteLine(JsonConvert.SerializeObject(args));
                    streamWriter.Flush();

                    StreamReader streamReader = new StreamReader(pipeClient);
                    // The server writes the bool with WriteLine, giving "True" or "False". If the
                    // line is missing or unparsable, result stays false.
                    bool.TryParse(streamReader.ReadLine(), out result);

                    string? output = streamReader.ReadLine();

                    if (!string.IsNullOrEmpty(output))
                    {
                        // Output travels Base64-encoded so that multi-line handler output fits in
                        // the single line read here.
                        output = Encoding.UTF8.GetString(Convert.FromBase64String(output));

                        Console.WriteLine(output);
                    }
                }
            }
            catch (TimeoutException ex)
            {
                log.Error("Named Pipe Client failed with timeout.", ex);
            }
            catch (System.IO.IOException ex)
            {
                log.Error("Named Pipe Client failed with I/O error.", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                log.Error("Named Pipe Client failed with unauthorized access.", ex);
            }

            return result;
        }

        public void ListenForArgumentsFromSuccessiveInstances()
        {
            if (!IsFirstInstance)
            {
                throw new InvalidOperationException("This is not the first instance.");
            }

            ThreadPool.QueueUserWorkItem(new WaitCallback(ListenForArguments));
        }

        private void ListenForArguments(object state)
        {
            try
            {
                if (Thread.CurrentThread.Name != null)
                {
                    Thread.CurrentThread.Name = nameof(ListenForArguments);
                }

                // Grants read/write on the pipe to the current user's SID only.
                PipeSecurity pipeSecurity = new PipeSecurity();
                SecurityIdentifier sid;
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    sid = identity.User!;
                }

                pipeSecurity.AddAccessRule(new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow));

                // Allows one server instance at a time. A new pipe is created for each caller and
                // disposed after answering.
                using (NamedPipeServerStream pipeServer = NamedPipeServerStreamAcl.Create(
                    _identifier, PipeDirection.InOut, 1,
                    PipeTransmissionMode.Byte, PipeOptions.None, 1024, 1024, pipeSecurity))
                {
                    bool result = false;
                    StreamReader streamReader = new StreamReader(pipeServer);

                    pipeServer.WaitForConnection();

                    string[]? args = null;
                    if (pipeServer.IsConnected)
                    {
                        string? json = streamReader.ReadLine();
                        if (!string.IsNullOrEmpty(json))
                        {
                            args = JsonConvert.DeserializeObject<string[]>(json);
                        }
                    }

                    if (args != null)
                    {
                        string output = string.Empty;

                        // In Async mode the handler runs on another thread, so the caller
                        // immediately gets true and empty output. _calls is incremented only when
                        // that handler finishes.
                        if (true == Async)
                        {
                            ThreadPool.QueueUserWorkItem(new WaitCallback(CallOnArgumentsReceived), args);
                            result = true;
                        }
                        else
                        {
                            result = CallOnArgumentsReceived(args, out output);
                        }

                        // The reply is written only when arguments were parsed. Otherwise the
                        // client's reads get no data and it reports false.
                        StreamWriter streamWriter = new StreamWriter(pipeServer);
                        streamWriter.WriteLine(result);
                        streamWriter.WriteLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(output)));
                        streamWriter.Flush();
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                log.Error("Named Pipe Server failed with I/O error.", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                log.Error("Named Pipe Server failed with unauthorized access.", ex);
            }
            finally
            {
                // Runs after a call succeeds or after a logged failure. With MaxCalls 2, after the
                // second counted call _calls is 2, which is not below 2, so no new listener is
                // queued and _waitEnd is set.
                if (0 == MaxCalls || Volatile.Read(ref _calls) < MaxCalls)
                {
                    // looping around to listen for the next caller
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ListenForArguments));
                }
                else
                {
                    _waitEnd.Set();
                }
            }
        }

        private void CallOnArgumentsReceived(object? state)
        {
            try
            {
                if (state is string[] args)
                {
                    Thread.CurrentThread.Name = nameof(CallOnArgumentsReceived);

                    CallOnArgumentsReceived(args, out _);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from an async handler are logged here rather than escaping the
                // thread-pool thread.
                log.Error(ex);
            }
        }

        private bool CallOnArgumentsReceived(string[] args, out string output)
        {
            OnArgumentsReceived(args, out output, out bool result);

            // The call is counted after the handler returns, so a handler that throws is not
            // counted.
            Interlocked.Increment(ref _calls);

            return result;
        }

        private void OnArgumentsReceived(string[] args, out string output, out bool result)
        {
            ArgumentsReceivedEventArgs e = new ArgumentsReceivedEventArgs() { Args = args };
            // With no subscribers, the defaults of true and empty output are returned.
            ArgumentsReceived?.Invoke(this, e);

            output = e.Output;
            result = e.Result;
        }
    }
}
