/*
 * Keeps one process-wide IIOP remoting channel and uses it to publish .NET objects in a CORBA
 * naming service, and to remove them, through a corbaloc location. Callers set the ports, the
 * naming host and the client-address options through the properties, then call Init. Init picks an
 * address to advertise, registers the channel and maps Hashtable and ArrayList to Java collection
 * types. bind and unbind each build the location, connect a NamingContext and resolve the name
 * before changing it, wrapping failures in ConnectionException. Dispose stops the listener by
 * reflection, unregisters the channel and clears the shared instance.
 */
using System;
using System.Collections;
using Ch.Elca.Iiop;
using System.Reflection;
using Ch.Elca.Iiop.IorProfiles;
using Ch.Elca.Iiop.Idl;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
namespace com.obrovan.aeos {
    public class DWebChannel {
        /// <summary>
        /// Scheme part of the naming-service location; bind and unbind join it to the host with
        /// "::".
        /// </summary>
        private string m_prefixNameServiceLocation = "corbaloc";
        /// <summary>
        /// Path that follows the host and port in the location; it names the root naming context to
        /// bind into.
        /// </summary>
        private string m_postfixNameServiceLocation = "JBoss/Naming/root";
        private string m_strHostName;
        private int m_iHostPort;
        private int m_iClientPort;
        /// <summary>
        /// When non-empty, resolveClientIP returns this value unchanged and no address probing
        /// takes place.
        /// </summary>
        private string m_fixedOrbHost;
        /// <summary>
        /// When true, this machine's DNS host name is advertised instead of a probed IPv4 address.
        /// </summary>
        private bool m_useClientHostName;
        private string m_clientIpAddr; //The ip address the client is reachable on.

        /// <summary>
        /// The Channel
        /// </summary>
        private IiopChannel m_channel;

        /// <summary>
        /// Enable or disable debuggingpurposes
        /// </summary>
        private bool m_debug;

        ~DWebChannel() {
        }

        /// <summary>
        /// Singleton pattern for the Channel
        /// </summary>
        private static DWebChannel m_Channel;
        /// <summary>
        /// Get the Channel instace
        /// This solution allows us to use the Channel as a singleton
        /// </summary>
        /// <returns>
        /// The singleton Channel
        /// </returns>
        public static DWebChannel GetChannel() {
            // The instance is created lazily with default settings and lasts until Dispose clears
            // it; Init must still be called on it.
            if (m_Channel == null) {
                m_Channel = new DWebChannel();
            }
            return m_Channel;
        }

        // this is to make sure that IIOP is initialized before it is used
        public void Init() {
            try {
                // Makes this instance the shared one, so GetChannel returns it even when it was
                // constructed directly.
                m_Channel = this;
                // HostName, HostPort, FixedOrbHost and UseClientHostName must be set before Init,
                // because the probe connects to the naming host with them.
                m_clientIpAddr = resolveClientIP();
                if (m_clientIpAddr != null) {
                    // With an address chosen, the channel is built from a property table so that
                    // address is passed as the machine name together with the listening port.
                    Hashtable props = new Hashtable();
                    props["port"] = m_iClientPort;
                    props["machineName"] = m_clientIpAddr;
                    m_channel = new IiopChannel(props);
                } else {
                    // Null means no address was chosen; the channel gets only the client port and
                    // keeps its own default host.
                    m_channel = new IiopChannel(m_iClientPort);
                }
                bool ensureSecurity = false;
                // Registers the channel with .NET remoting without requesting security, which
                // RemotingServices.Connect in bind and unbind relies on.
                ChannelServices.RegisterChannel(m_channel, ensureSecurity);
                // Hashtable and ArrayList values then marshal as Java HashMap and ArrayList; if a
                // type cannot be loaded, Init throws after the channel is already registered.
                AddMapping("System.Collections.Hashtable",
                    "java.util.HashMap,javacollections", "Ch.Elca.Iiop.JavaCollectionMappers.HashMapMapper");
                AddMapping("System.Collections.ArrayList",
                    "java.util.ArrayList,javacollections", "Ch.Elca.Iiop.JavaCollectionMappers.ArrayListMapper");
            }
            catch (Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Stops the server side of the channel by reading private fields of the channel classes
        /// through reflection. If a field is not found, the remaining stop steps are skipped and
        /// the channel is still unregistered.
        /// </summary>
        public void Dispose() {
            if (m_channel != null) {
                try {
                    // Close the server connection listener thread and the remoting port by reference
                    FieldInfo fiServerChannel = m_channel.GetType().GetField("m_serverChannel",
                                                        BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fiServerChannel != null) {
                        IiopServerChannel serverChannel = fiServerChannel.GetValue(m_channel) as IiopServerChannel;
                        if (serverChannel != null) {
                            fiServerChannel = serverChannel.GetType().GetField("m_connectionListener",
                                                        BindingFlags.NonPublic | BindingFlags.Instance);
                            if (fiServerChannel != null) {
                                IServerConnectionListener connectionListener = fiServerChannel.GetValue(serverChannel)
                                                                                    as IServerConnectionListener;
                                if (connectionListener != null) {
                                    fiServerChannel = connectionListener.GetType().GetField("m_listenerActive",
                                                        BindingFlags.NonPublic | BindingFlags.Instance);
                                    // The stop steps run only while the listener flag reads true,
                                    // and the flag is set to false before the socket and the
                                    // thread are touched.
                                    if (fiServerChannel != null && (bool) fiServerChannel.GetValue(connectionListener)) {
                                        fiServerChannel.SetValue(connectionListener, false);
                                        fiServerChannel = connectionListener.GetType().GetField("m_listener",
                                                            BindingFlags.NonPublic | BindingFlags.Instance);
                                        TcpListener listener = fiServerChannel != null
                                                ? fiServerChannel.GetValue(connectionListener) as TcpListener : null;
                                        if (listener != null) {
                                            // Stopping the TcpListener closes the listening socket
                                            // and frees the client port; a one-second wait follows
                                            // before the thread is handled.
                                            listener.Stop();
                                            Thread.Sleep(1000);
                                        }
                                        fiServerChannel = connectionListener.GetType().GetField("m_listenerThread",
                                                            BindingFlags.NonPublic | BindingFlags.Instance);
                                        Thread listenerThread = fiServerChannel != null
                                                ? fiServerChannel.GetValue(connectionListener) as Thread : null;
                                        if (listenerThread != null) {
                                            // Interrupt wakes the thread if it is blocked in a
                                            // wait, sleep or join, and Join then blocks until that
                                            // thread has ended.
                                            listenerThread.Interrupt();
                                            listenerThread.Join();
                                        }
                                        Thread.Sleep(1000);
                                    }
                                }
                            }
                        }
                    }
                    // Reached whether or not reflection found anything to stop, but skipped if an
                    // earlier step threw.
                    ChannelServices.UnregisterChannel(m_channel);
                }
                catch (Exception ex) {
                    // Errors are only traced, so Dispose never throws from this block.
                    Trace.WriteLine("Error when unregistering the channel: " + ex.Message);
                }
                // Both references are cleared even if unregistering failed, so the next GetChannel
                // creates a fresh instance that needs its properties set and Init called again.
                m_channel = null;
                m_Channel = null;
            }
        }

        /// <summary>
        /// A getter and setter for ClientPort
        /// </summary>
        public int ClientPort {
            // Port the local IIOP channel listens on; only Init reads it, so a change takes effect
            // only at the next Init.
            get { return m_iClientPort; }
            set { m_iClientPort = value; }
        }
        /// <summary>
        /// A getter and setter for HostPort
        /// </summary>
        public int HostPort {
            // Port of the naming service, used both in the corbaloc location and for the address
            // probe.
            get { return m_iHostPort; }
            set { m_iHostPort = value; }
        }
        /// <summary>
        /// A getter and setter for HostName
        /// </summary>
        public string HostName {
            // Naming host; bind and unbind refuse to run while it is null or empty.
            get { return m_strHostName; }
            set { m_strHostName = value; }
        }

        /// <summary>
        /// A getter and setter for debug
        /// </summary>
        public bool Debugging {
            get { return m_debug; }
            set { m_debug = value; }
        }

        /// <summary>
        /// Prefix of the name service location
        /// </summary>
        public string PrefixNameServiceLocation {
            get { return m_prefixNameServiceLocation; }
            set { m_prefixNameServiceLocation = value; }
        }

        public string FixedOrbHost {
            set { m_fixedOrbHost = value; }
            get { return m_fixedOrbHost; }
        }

        public bool UseClientHostName {
            set { m_useClientHostName = value; }
            get { return m_useClientHostName; }
        }

        /// <summary>
        /// Postfix of the name service location
        /// </summary>
        public string PostfixNameServiceLocation {
            get { return m_postfixNameServiceLocation; }
            set { m_postfixNameServiceLocation = value; }
        }

        /// <summary>
        /// Publishes oObject under strObject. If the name already resolves, that binding is left as
        /// it is and oObject is not bound.
        /// </summary>
        public void bind(MarshalByRefObject oObject, string strObject) {
            debug("bind");

            // Only HostName is checked here; HostPort is used as it stands, even when zero.
            if (m_strHostName == null || "".Equals(m_strHostName)) {
                throw new ConnectionException("Namingservice not yet defined...");
            }

            // Example: HostName h, HostPort 3528 and the default prefix and postfix give
            // corbaloc::h:3528/JBoss/Naming/root.
            string location = m_prefixNameServiceLocation + "::" + m_strHostName + ":" + m_iHostPort.ToString()
                              + "/" + m_postfixNameServiceLocation;

            try {
                // Connect only builds a proxy; reaching the service happens at the first remote
                // call, which is why resolve has its own handlers.
                omg.org.CosNaming.NamingContext aNamingContext =
                        (omg.org.CosNaming.NamingContext)RemotingServices.Connect(
                        typeof (omg.org.CosNaming.NamingContext), location);

                // Define the client object reference
                omg.org.CosNaming.NameComponent[] nameC = new omg.org.CosNaming.NameComponent[1];
                // A single-component name whose id is strObject and whose kind is empty, so the
                // object sits directly in the root context.
                nameC[0] = new omg.org.CosNaming.NameComponent(strObject, "");

                try {
                    // Look for the service in the server name service
                    aNamingContext.resolve(nameC);
                }
                catch (omg.org.CORBA.TRANSIENT tEx) {
                    // TRANSIENT is caught before the general handler and reported as a connection
                    // failure rather than a failed resolve.
                    debug("Could not connect to Namingservice <" + location + "> ; ErrorMess = " + tEx.Message);
                    throw new ConnectionException("Could not connect to Namingservice <" + location + "> ; ErrorMess = "
                                                    + tEx.Message);
                }
                catch (Exception ex) {
                    // NotFound, either directly or as the inner exception, means the name is free
                    // and gets bound; any other failure is reported as a failed resolve.
                    if (exceptionIsNameNotFound(ex)) {
                        try {
                            // Service not found (throws a NotFound Exception we try to bind it first)
                            Trace.WriteLine("rebind(" + strObject + ")");
                            // rebind replaces any binding under the name, so an entry created
                            // between resolve and this call is overwritten instead of raising
                            // AlreadyBound.
                            aNamingContext.rebind(nameC, oObject);
                        }
                        catch (Exception ex2) {
                            debug("Could not (re-)bind to Namingservice <" + location + "> ; ErrorMess = " + ex2.Message);
                            throw new ConnectionException("Could not (re-)bind to Namingservice <" + location +
                                                        "> ; ErrorMess = " + ex2.Message);
                        }
                    }
                    else {
                        debug("Could not invoke resolve(" + strObject + ", aRemoteCallableObj) method on Namingservice <"
                                + location + "> ; ErrorMess = " + ex.Message);
                        throw new ConnectionException("Could not invoke resolve(" + strObject +
                                                    ", aRemoteCallableObj) method on Namingservice <" + location
                                                    + "> ; ErrorMess = " + ex.Message);
                    }
                }
            }
            catch (ConnectionException ex) {
                // ConnectionExceptions from the inner handlers are rethrown here so the general
                // catch below does not wrap them a second time.
                throw ex;
            }
            catch (Exception ex) {
                // Anything else, such as RemotingServices.Connect failing, is wrapped with the
                // location in its message.
                debug("Could not call RemotingServices.Connect to Namingservice <" + location + "> ; ErrorMess = "
                        + ex.Message);
                throw new ConnectionException("Could not call RemotingServices.Connect to Namingservice <"
                        + location + "> ; ErrorMess = " + ex.Message);
            }
        }

        /// <summary>
        /// Removes an object from the Namingservice
        /// </summary>
        /// <param name="strObject">The name the object is bound under</param>
        public void unbind(string strObject) {
            debug("unbind");

            if (m_strHostName == null || "".Equals(m_strHostName)) {
                throw new ConnectionException("Namingservice not yet defined...");
            }

            string location = m_prefixNameServiceLocation + "::" + m_strHostName + ":" + m_iHostPort.ToString()
                              + "/" + m_postfixNameServiceLocation;

            try {
                omg.org.CosNaming.NamingContext aNamingContext =
                    (omg.org.CosNaming.NamingContext)RemotingServices.Connect(typeof (omg.org.CosNaming.NamingContext),
                                                                            location);

                // Define the client object reference
                omg.org.CosNaming.NameComponent[] nameC = new omg.org.CosNaming.NameComponent[1];
                nameC[0] = new omg.org.CosNaming.NameComponent(strObject, "");
                try {
                    // Look for the service in the server name service
                    aNamingContext.resolve(nameC);
                    // Reached only when resolve succeeded; NotFound from either call falls to the
                    // handler below and is ignored.
                    aNamingContext.unbind(nameC);
                }
                catch (omg.org.CORBA.TRANSIENT tEx) {
                    debug("Could not connect to Namingservice <" + location + "> ; ErrorMess = " + tEx.Message);
                    throw new ConnectionException("Could not connect to Namingservice <" + location + "> ; ErrorMess = "
                                                    + tEx.Message);
                }
                catch (Exception ex) {
                    if (!exceptionIsNameNotFound(ex)) {
                        // A NamingContext_package.NotFound exception is thrown when item does not exist
                        debug("Could not invoke unbind(" + strObject + ") method on Namingservice <" + location +
                                "> ; ErrorMess = " + ex.Message);
                        throw new ConnectionException("Could not invoke unbind(" + strObject +
                                                        ") method on Namingservice <" + location
                                                        + "> ; ErrorMess = " + ex.Message);
                    }
                }
            }
            catch (ConnectionException ex) {
                // Same rule as in bind: keeps the inner ConnectionException from being wrapped
                // again.
                throw ex;
            }
            catch (Exception ex) {
                debug("Could not call RemotingServices.Connect to Namingservice <" + location + "> ; ErrorMess = "
                        + ex.Message);
                throw new ConnectionException("Could not call RemotingServices.Connect to Namingservice <"
                        + location + "> ; ErrorMess = " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the .NET type, the Java-side type and the mapper by assembly-qualified name;
        /// passing true makes an unknown name throw instead of returning null. The mapper needs a
        /// public parameterless constructor for Activator.CreateInstance.
        /// </summary>
        private void AddMapping(String localtype, String idltype, String map) {
            try {
                Type t = Type.GetType(localtype, true);
                Type t2 = Type.GetType(idltype, true);
                ICustomMapper mapper = (ICustomMapper)Activator.CreateInstance(Type.GetType(map, true));
                // The mapping goes into the library-wide registry singleton, so it applies to
                // every IIOP call in the process.
                CustomMapperRegistry.GetSingleton().AddMapping(t, t2, mapper);
            }
            catch (Exception e) {
                // The failure is printed to the console and rethrown to Init.
                Console.WriteLine("custom mapper not loadable: " + e);
                throw e;
            }
        }

        /// <summary>
        /// Chooses the address to advertise. A fixed ORB host is used as it stands; otherwise each
        /// IPv4 address of this machine is tried by connecting from it to the naming host and port,
        /// and the first address that connects is kept.
        /// </summary>
        private String resolveClientIP() {
            string result = null;
            int nResults = 0;

            // Is a fixed ORB host supplied?
            if (!string.IsNullOrEmpty(m_fixedOrbHost)) {
                result = m_fixedOrbHost; // Just use the supplied fixed orb host
            }
            else {
                // Every IPv4 address is counted, even after a working one is found, because the
                // count decides the outcome below.
                foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName())) {
                    if (ip.AddressFamily == AddressFamily.InterNetwork) {
                        nResults++;
                        if (result == null) {
                            // Binding the probe socket to this local address, with port 0 for any
                            // free port, makes the connection leave from that address.
                            TcpClient controlClient = new TcpClient(new IPEndPoint(IPAddress.Parse(ip.ToString()), 0));
                            try {
                                // A failed connect is traced and the next address is tried.
                                controlClient.Connect(m_strHostName, m_iHostPort);
                                // On success the result is the host name if UseClientHostName is
                                // set, otherwise the address text.
                                result = m_useClientHostName ? Dns.GetHostName() : ip.ToString();
                                controlClient.Close();
                            }
                            catch (Exception ex) {
                                Trace.WriteLine("resolveClientIP: Connection fails using " + ip
                                                    + " due to: " + ex.Message); //just skip this IP
                            }
                        }
                    }
                }
                // With no working address or only one IPv4 address, the result is dropped.
                // Example: addresses A and B, A fails, B connects, UseClientHostName false: B is
                // returned. With a single address that connects, null is returned and Init uses
                // the port-only channel.
                if (result == null || nResults == 1) {
                    Trace.WriteLine("resolveClientIP done");
                    return(m_useClientHostName ? Dns.GetHostName() : null);
                }
                else {
                    Trace.WriteLine("resolveClientIP: Connection succesfull using " + result);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes to Trace only when Debugging is true; the rebind trace in bind is written either
        /// way.
        /// </summary>
        private void debug(string mess) {
            if (m_debug) {
                Trace.WriteLine(mess);
            }
        }

        /// <summary>
        /// True only when e is exactly NotFound or its direct inner exception is; subclasses and
        /// deeper nesting are not recognised.
        /// </summary>
        private bool exceptionIsNameNotFound(Exception e) {
            return e.GetType() == typeof (omg.org.CosNaming.NamingContext_package.NotFound)
                                || (e.InnerException != null &&
                                    e.InnerException.GetType() ==
                                        typeof (omg.org.CosNaming.NamingContext_package.NotFound));
        }
    }
}
