/*
 * Reads station settings from the local machine registry, creates card-printer and capture driver
 * objects by reflection, publishes them through .NET Remoting and keeps them bound on a channel
 * from a background thread. Init runs ReadRegistry, then ConfigureDWebChanel, then builds the
 * drivers named by the PrinterDriver and CaptureDriver type names, and starts the binding thread
 * only if at least one driver was created. The thread and UnInit share the driver dictionary, the
 * capture driver and its URI, the channel and the volatile run flag. UnInit clears the flag and
 * waits for the thread before it disconnects the drivers and disposes the channel. SaveRegistry
 * writes the settings back, and GetRegistryState reports which registry path holds a key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Reflection;
using System.Threading;
using log4net;
using Microsoft.Win32;
using System.Windows.Forms;
using com.obrovan.aeos;
using com.obrovan.aeos.cardprinter;
using com.obrovan.aeos.capture;

namespace Mitevan.CredentialProvisioning.JalmeMex
{
    public class ObrovanListening
    {
        /// <summary>
        /// The logger is named after the declaring type, so log4net configuration can filter this
        /// class's output by that name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Set by ConfigureDWebChanel during Init and released and set to null by UnInit; the
        /// binding thread reads it on every pass.
        /// </summary>
        private DWebChannel m_DWeb_Channel;
        /// <summary>
        /// Maps each published object URI to its printer driver; the same key is used for Remoting,
        /// bind and unbind. UnInit replaces it with a new, empty dictionary.
        /// </summary>
        private IDictionary<string, PrinterDriver> m_printServices = new Dictionary<string, PrinterDriver>();
        private CaptureDriver m_captureService;
        /// <summary>
        /// Stays null while no capture driver is published, which is how UnbindServices knows to
        /// skip the capture unbind.
        /// </summary>
        private string m_capture_objectUri;
        private Thread m_threadServer;
        /// <summary>
        /// Volatile because UnInit writes it on the caller's thread while the binding thread polls
        /// it once a second.
        /// </summary>
        private volatile bool m_bThreadrunning;

        /// <summary>
        /// A type name that Init resolves with Type.GetType; a name that is not assembly-qualified
        /// only resolves to types in the calling assembly or mscorlib.
        /// </summary>
        public string PrinterDriver { get; set; }
        public string CaptureDriver { get; set; }
        public string CardPrinterPrefix { get; set; }
        /// <summary>
        /// A comma-separated list; each entry becomes one printer driver and one object URI.
        /// </summary>
        public string PrinterNames { get; set; }
        public string CapturePrefix { get; set; }
        public string CaptureName { get; set; }

        /// <summary>
        /// Both values are handed to every printer driver constructor, in the order printer name,
        /// field, set.
        /// </summary>
        public string ProductionSetField { get; set; }
        public string ProductionSet { get; set; }



        /// <summary>
        /// Connection settings copied into the channel by ConfigureDWebChanel; ReadRegistry
        /// replaces empty or zero values with defaults.
        /// </summary>
        public string HostName { get; set; }
        public int HostPort { get; set; }
        public int ClientPort { get; set; }
        public string PrefixNameServiceLocation { get; set; }
        public string PostfixNameServiceLocation { get; set; }

        /// <summary>
        /// Passed, photo first, to the capture driver constructor.
        /// </summary>
        public string PhotoDataSource { get; set; }
        public string SignatureDataSource { get; set; }

        /// <summary>
        /// Defaults that stay in force for any value whose registry key is missing; by default
        /// there is one printer and one capture object, both named after the lower-cased machine
        /// name.
        /// </summary>
        public ObrovanListening()
        {
            PrinterDriver = typeof(LCPPrinterDriver).FullName;
            CardPrinterPrefix = "CardPrinter_";
            CaptureDriver = typeof(LCPCaptureDriver).FullName;
            CapturePrefix = "capture_";
            CaptureName = PrinterNames = Environment.MachineName.ToLower();
            ProductionSetField = "Layout";

            PhotoDataSource = "Webcam";
            SignatureDataSource = "Signotec";
        }

        /// <summary>
        /// Must be called once before the drivers are reachable; the registry has to be read first
        /// because ConfigureDWebChanel copies the connection settings it produces.
        /// </summary>
        public void Init()
        {
            ReadRegistry();
            ConfigureDWebChanel();
            if (!string.IsNullOrEmpty(PrinterDriver))
            {
                // A null result, such as for a name that does not resolve or an empty registry
                // value, takes the else branch and is only logged.
                Type printDrvType = Type.GetType(PrinterDriver);
                if ( printDrvType != null && printDrvType.IsClass)
                {
                    // A class outside the card printer namespace is skipped without a log entry,
                    // so no printer is published.
                    if (@"com.obrovan.aeos.cardprinter".Equals(printDrvType.Namespace))
                    {
                        // Example: "p1,p2" with the default prefix gives URIs "CardPrinter_p1" and
                        // "CardPrinter_p2". Entries are not trimmed, so "p1, p2" gives
                        // "CardPrinter_ p2".
                        string[] printNames = PrinterNames.Split(',');
                        foreach (var printName in printNames)
                        {
                            object[] param = {printName, ProductionSetField, ProductionSet};
                            try
                            {
                                log.Info(@"Create instance of " + PrinterDriver);
                                // MissingMethodException means the type has no constructor taking
                                // three strings; TargetInvocationException wraps an exception
                                // thrown inside that constructor. Either one skips only this
                                // printer name.
                                PrinterDriver printDrv = (PrinterDriver) Activator.CreateInstance(printDrvType, param);

                                string objectUri = CardPrinterPrefix + printName;
                                RemotingServices.Marshal(printDrv, objectUri);
                                // A repeated printer name produces a key that is already present,
                                // so Add throws ArgumentException if Marshal has not thrown first;
                                // neither is caught here, so it ends Init.
                                m_printServices.Add(objectUri, printDrv);
                            }
                            catch (MissingMethodException except)
                            {
                                log.Error(@"Create instance of " + PrinterDriver + @" FAILED.", except);
                            }
                            catch (TargetInvocationException e)
                            {
                                log.Error(@"Create instance of " + PrinterDriver + @" FAILED.", e);
                            }
                        }
                    }
                }
                else
                {
                    log.Error(PrinterDriver + @" is not a known class");
                }
            }

            if (!string.IsNullOrEmpty(CaptureDriver))
            {
                Type captureDrvType = Type.GetType(CaptureDriver);
                if (captureDrvType != null && captureDrvType.IsClass)
                {
                    // As with printers, a capture class from another namespace is ignored
                    // silently.
                    if (@"com.obrovan.aeos.capture".Equals(captureDrvType.Namespace))
                    {
                        object[] param = {PhotoDataSource, SignatureDataSource};
                        try
                        {
                            log.Info(@"Create instance of " + CaptureDriver);
                            m_captureService = (CaptureDriver)Activator.CreateInstance(captureDrvType, param);

                            // Unlike printer URIs, the capture URI is lower-cased: prefix
                            // "capture_" and name "Desk" give "capture_desk".
                            m_capture_objectUri = (CapturePrefix + CaptureName).ToLower();
                            RemotingServices.Marshal(m_captureService, m_capture_objectUri);
                        }
                        catch (MissingMethodException except)
                        {
                            log.Error(@"Create instance of " + CaptureDriver + @" FAILED.", except);
                        }
                        catch(TargetInvocationException e)
                        {
                            log.Error(@"Create instance of " + CaptureDriver + @" FAILED.", e);
                        }
                    }
                }
                else
                {
                    log.Error(CaptureDriver + @" is not a known class");
                }
            }
            // The binding thread is only started when at least one driver was published.
            if (m_printServices.Count > 0 || m_captureService != null)
            {
                m_threadServer = new Thread(ThreadServer);
                m_threadServer.Name = "Obrovan station";
                m_bThreadrunning = true;
                m_threadServer.Start();
            }
            // With nothing published, the flag is still false, and UnInit releases the channel
            // that ConfigureDWebChanel already opened.
            if (!m_bThreadrunning)
                UnInit();
        }

        /// <summary>
        /// Each value comes from the card-printer key or the capture key, first under the normal
        /// path and then under the Wow6432Node path, where the 32-bit view of the key lives on
        /// 64-bit Windows.
        /// </summary>
        public void ReadRegistry()
        {
            log.Info(@"ReadRegistry()");
            using (RegistryKey regLocalMachine = Registry.LocalMachine)
            {
                RegistryKey stationKey = regLocalMachine.OpenSubKey(@"Software\Obrovan\AEOS_CardPrinter");

                #region Check AEOS_CardPrinter

                // If <Software\Obrovan\AEOS_CardPrinter> not exist check <Software\Wow6432Node\Obrovan\AEOS_CardPrinter>
                if (stationKey == null)
                {
                    log.Warn(@"ReadRegistry(): Open <Software\Obrovan\AEOS_CardPrinter>  FAILED");
                    stationKey = regLocalMachine.OpenSubKey(@"Software\Wow6432Node\Obrovan\AEOS_CardPrinter");
                    if (stationKey != null)
                    {
                        log.Info(
                            @"ReadRegistry(): Open <Software\Wow6432Node\Obrovan\AEOS_CardPrinter>  SUCCESSFULL");
                    }
                    else
                    {
                        log.Warn(
                            @"ReadRegistry(): Open <Software\Wow6432Node\Obrovan\AEOS_CardPrinter>  FAILED");
                    }


                }
                else
                {
                    log.Info(@"ReadRegistry(): Open <Software\Obrovan\AEOS_CardPrinter>  SUCCESSFULL");
                }
                if (stationKey != null)
                {
                    // When the card-printer key exists but has no PrinterDriver value, the default
                    // type name is kept, so the key alone enables printing.
                    PrinterDriver = (string)stationKey.GetValue(@"PrinterDriver", typeof(LCPPrinterDriver).FullName);
                    CardPrinterPrefix = (string)stationKey.GetValue(@"Prefix", @"CardPrinter_");
                    PrinterNames = (string)stationKey.GetValue(@"Name", Environment.MachineName.ToLower());

                    ProductionSetField = (string)stationKey.GetValue(@"ProductionSetField", @"Layout");
                    // Defaults to an empty string here, while ProductionSet stays null when the
                    // key is missing altogether.
                    ProductionSet = (string)stationKey.GetValue(@"ProductionSet", @"");

                    HostName = (string)stationKey.GetValue(@"HostName", @"localhost");
                    // Convert.ToInt32 accepts the DWORD that SaveRegistry writes as well as a
                    // numeric string value.
                    HostPort = Convert.ToInt32(stationKey.GetValue(@"HostPortNr", 3528));
                    ClientPort = Convert.ToInt32(stationKey.GetValue(@"PortNr", 3628));
                    PrefixNameServiceLocation = (string)stationKey.GetValue(@"PrefixNameServiceLocation", @"corbaloc");
                    PostfixNameServiceLocation =
                        (string)stationKey.GetValue(@"PostfixNameServiceLocation", @"JBoss/Naming/root");

                    stationKey.Dispose();
                }

                
                #endregion

                #region Check AEOS_Capture

                // If <Software\Obrovan\AEOS_Capture> not exist check <Software\Wow6432Node\Obrovan\AEOS_Capture>
                RegistryKey captureKey = regLocalMachine.OpenSubKey(@"Software\Obrovan\AEOS_Capture");
                if (captureKey == null)
                {
                    log.Warn(@"ReadRegistry(): Open <Software\Obrovan\AEOS_Capture>  FAILED");
                    captureKey = regLocalMachine.OpenSubKey(@"Software\Wow6432Node\Obrovan\AEOS_Capture");
                    if (captureKey != null)
                    {
                        log.Info(
                            @"ReadRegistry(): Open <Software\Wow6432Node\Obrovan\AEOS_Capture>  SUCCESSFULL");
                    }
                    else
                    {
                        log.Warn(
                            @"ReadRegistry(): Open <Software\Wow6432Node\Obrovan\AEOS_Capture>  FAILED");
                    }
                }
                else
                {
                    log.Info(@"ReadRegistry(): Open <Software\Obrovan\AEOS_Capture>  SUCCESSFULL");
                }
                if (captureKey != null)
                {
                    // Here the default is empty, so a capture key without a CaptureDriver value
                    // turns capture off; if the key is missing, the constructor's capture driver
                    // type stays.
                    CaptureDriver = (string)captureKey.GetValue(@"CaptureDriver", @"");
                    CapturePrefix = (string)captureKey.GetValue(@"Prefix", @"capture_");
                    CaptureName = (string)captureKey.GetValue(@"Name", Environment.MachineName.ToLower());

                    // If AEOS_CardPrinter not Open, than get the ConnectionSettings under AEOS_Capture
                    if (stationKey == null)
                    {
                        HostName = (string)captureKey.GetValue(@"HostName", @"localhost");
                        HostPort = Convert.ToInt32(captureKey.GetValue(@"HostPortNr", 3528));
                        // A station configured only through the capture key defaults its client
                        // port to 3629, while the card-printer key defaults to 3628.
                        ClientPort = Convert.ToInt32(captureKey.GetValue(@"PortNr", 3629));
                        PrefixNameServiceLocation =
                            (string)captureKey.GetValue(@"PrefixNameServiceLocation", @"corbaloc");
                        PostfixNameServiceLocation =
                            (string)captureKey.GetValue(@"PostfixNameServiceLocation", @"JBoss/Naming/root");
                    }

                    PhotoDataSource = (string)captureKey.GetValue(@"PhotoDataSource", @"Webcam");
                    SignatureDataSource = (string)captureKey.GetValue(@"SignatureDataSource", @"Signotec");

                    captureKey.Dispose();
                }
                #endregion
            }

            // Covers values stored as empty or zero and the null or 0 left when neither key
            // exists; a host name of only spaces also becomes "localhost".
            if (HostName == null || HostName.Trim().Length == 0)
            {
                HostName = @"localhost";
            }
            if (HostPort == 0)
            {
                HostPort = 3528;
            }
            if (ClientPort == 0)
            {
                ClientPort = 3628;
            }
            if (string.IsNullOrEmpty(PrefixNameServiceLocation))
            {
                PrefixNameServiceLocation = @"corbaloc";
            }
            if (string.IsNullOrEmpty(PostfixNameServiceLocation))
            {
                PostfixNameServiceLocation = @"JBoss/Naming/root";
            }
        }

        /// <summary>
        /// CreateSubKey opens an existing key or creates it, so the Wow6432Node path is only tried
        /// when the normal path cannot be opened or created.
        /// </summary>
        public void SaveRegistry()
        {
            log.Info(@"SaveRegistry()");
            using (RegistryKey regLocalMachine = Registry.LocalMachine)
            {
                RegistryKey subKey = regLocalMachine.CreateSubKey(@"Software\Obrovan\AEOS_CardPrinter");
                if (subKey == null)
                {
                    log.Warn(@"SaveRegistry(): Open <Software\Obrovan\AEOS_CardPrinter>  FAILED");
                    // If <Software\Obrovan\AEOS_CardPrinter> not exist try <Software\Wow6432Node\Obrovan\AEOS_CardPrinter>
                    subKey = regLocalMachine.CreateSubKey(@"Software\Wow6432Node\Obrovan\AEOS_CardPrinter");
                    if (subKey != null)
                    {
                        log.Info(
                            @"SaveRegistry(): Open <Software\Wow6432Node\Obrovan\AEOS_CardPrinter>  SUCCESSFULL");
                    }
                    else
                    {
                        log.Warn(
                            @"SaveRegistry(): Open <Software\Wow6432Node\Obrovan\AEOS_CardPrinter>  FAILED");
                    }
                }
                else
                {
                    log.Info(@"SaveRegistry(): Open <Software\Obrovan\AEOS_CardPrinter>  SUCCESSFULL");
                }

                if (subKey != null)
                {
                    // All printer settings are written only when the built-in printer driver type
                    // is selected.
                    if (!string.IsNullOrEmpty(PrinterDriver)
                        && PrinterDriver == typeof(LCPPrinterDriver).FullName)
                    {
                        subKey.SetValue(@"PrinterDriver", typeof(LCPPrinterDriver).FullName);
                        subKey.SetValue(@"Prefix", CardPrinterPrefix);
                        subKey.SetValue(@"Name", PrinterNames);

                        subKey.SetValue(@"ProductionSetField", ProductionSetField);
                        subKey.SetValue(@"ProductionSet", ProductionSet);

                        subKey.SetValue(@"HostName", HostName);
                        subKey.SetValue(@"HostPortNr", HostPort, RegistryValueKind.DWord);
                        subKey.SetValue(@"PortNr", ClientPort, RegistryValueKind.DWord);
                        subKey.SetValue(@"PrefixNameServiceLocation", PrefixNameServiceLocation);
                        subKey.SetValue(@"PostfixNameServiceLocation", PostfixNameServiceLocation);
                    }
                    else
                    {
                        // With another driver selected, a stored built-in driver name is blanked
                        // so the next ReadRegistry resolves nothing, and every other stored value
                        // is left as it is.
                        if (((string) subKey.GetValue(@"PrinterDriver", string.Empty)) ==
                            typeof(LCPPrinterDriver).FullName)
                        {
                            subKey.SetValue(@"PrinterDriver", string.Empty);
                        }
                    }
                    subKey.Dispose();
                }

                // Open subKey for AEOS_Capture
                RegistryKey captureKey = regLocalMachine.CreateSubKey(@"Software\Obrovan\AEOS_Capture");
                if (captureKey == null)
                {
                    log.Warn(@"SaveRegistry(): Open <Software\Obrovan\AEOS_Capture>  FAILED");
                    captureKey = regLocalMachine.CreateSubKey(@"Software\Wow6432Node\Obrovan\AEOS_Capture");
                    if (captureKey != null)
                    {
                        log.Info(
                            @"SaveRegistry(): Open <Software\Wow6432Node\Obrovan\AEOS_Capture>  SUCCESSFULL");
                    }
                    else
                    {
                        log.Warn(
                            @"SaveRegistry(): Open <Software\Wow6432Node\Obrovan\AEOS_Capture>  FAILED");
                    }
                }
                else
                {
                    log.Info(@"SaveRegistry(): Open <Software\Obrovan\AEOS_Capture>  SUCCESSFULL");
                }

                if (captureKey != null)
                {
                    // The capture key also receives the host, ports and name-service parts, so a
                    // station with only the capture key can read its connection settings back.
                    if (!string.IsNullOrEmpty(CaptureDriver)
                        && CaptureDriver == typeof(LCPCaptureDriver).FullName)
                    {
                        captureKey.SetValue(@"CaptureDriver", typeof(LCPCaptureDriver).FullName);
                        captureKey.SetValue(@"Prefix", CapturePrefix);
                        captureKey.SetValue(@"Name", CaptureName);

                        captureKey.SetValue(@"HostName", HostName);
                        captureKey.SetValue(@"HostPortNr", HostPort, RegistryValueKind.DWord);
                        captureKey.SetValue(@"PortNr", ClientPort, RegistryValueKind.DWord);
                        captureKey.SetValue(@"PhotoDataSource", PhotoDataSource);
                        captureKey.SetValue(@"SignatureDataSource", SignatureDataSource);
                        captureKey.SetValue(@"PrefixNameServiceLocation", PrefixNameServiceLocation);
                        captureKey.SetValue(@"PostfixNameServiceLocation", PostfixNameServiceLocation);
                    }
                    else
                    {
                        // Same rule as for printers: only a stored built-in capture driver name is
                        // cleared.
                        if (((string) captureKey.GetValue(@"CaptureDriver", string.Empty)) ==
                            typeof(LCPCaptureDriver).FullName)
                        {
                            captureKey.SetValue(@"CaptureDriver", string.Empty);
                        }
                    }
                    captureKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates the channel from the settings ReadRegistry produced and calls its Init after all
        /// properties are set.
        /// </summary>
        private void ConfigureDWebChanel()
        {
            m_DWeb_Channel = DWebChannel.GetChannel();
            m_DWeb_Channel.HostName = HostName;
            m_DWeb_Channel.HostPort = HostPort;
            m_DWeb_Channel.ClientPort = ClientPort;
            m_DWeb_Channel.PrefixNameServiceLocation = PrefixNameServiceLocation;
            m_DWeb_Channel.PostfixNameServiceLocation = PostfixNameServiceLocation;
            m_DWeb_Channel.Init();
        }

        /// <summary>
        /// Clearing the flag first lets the binding loop leave within about a second. The thread is
        /// joined before the drivers and channel are released because its last step unbinds through
        /// them.
        /// </summary>
        public void UnInit()
        {
            m_bThreadrunning = false;
            if (m_threadServer != null)
            {
                // If the thread has not ended after 3 seconds, Interrupt breaks its Thread.Sleep
                // with ThreadInterruptedException, which ThreadServer catches and logs.
                if (!m_threadServer.Join(3000))
                    m_threadServer.Interrupt();
                m_threadServer = null;
            }
            foreach (KeyValuePair<string, PrinterDriver> kvp in m_printServices)
            {
                RemotingServices.Disconnect(kvp.Value);
                kvp.Value.Dispose();
            }
            // Replaced rather than cleared, so a later Init starts from an empty map.
            m_printServices = new Dictionary<string, PrinterDriver>();

            if (m_captureService != null)
            {
                RemotingServices.Disconnect(m_captureService);
                m_captureService = null;
            }
            m_capture_objectUri = null;

            if (m_DWeb_Channel != null)
            {
                m_DWeb_Channel.Dispose();
                m_DWeb_Channel = null;
            }
            // To release all resources which are not tracked by the garbage collectors directly.
            GC.Collect();
        }

        /// <summary>
        /// Runs on the background thread started by Init: it removes old registrations, then binds
        /// every published object on each pass until the run flag is cleared.
        /// </summary>
        private void ThreadServer()
        {
            log.Info(@"Start binding objects...");
            bool success = true;

            try
            {
                // Removes any registrations still held under the same names before the first bind.
                UnbindServices();
                while (m_bThreadrunning)
                {
                    if (m_DWeb_Channel != null)
                    {
                        foreach (KeyValuePair<string, PrinterDriver> kvp in m_printServices)
                        {
                            try
                            {
                                m_DWeb_Channel.bind(kvp.Value, kvp.Key);
                                // The success flag is shared by all objects: after one failure is
                                // logged, further failures stay silent until any bind succeeds,
                                // which logs a recovery line and re-arms error logging.
                                if (!success)
                                {
                                    log.Info(@"Binding successful (" + kvp.Key + @")");
                                }
                                success = true;
                            }
                            catch (Exception exBinding)
                            {
                                if (success)
                                {
                                    log.Error(@"Binding problem with: " + kvp.Key, exBinding);
                                    success = false;
                                }
                            }
                        }

                        if (m_captureService != null)
                        {
                            try
                            {
                                m_DWeb_Channel.bind(m_captureService, m_capture_objectUri);
                                if (!success)
                                {
                                    log.Info(@"Binding successful (" + m_capture_objectUri + @")");
                                }
                                success = true;
                            }
                            catch (Exception exBinding)
                            {
                                if (success)
                                {
                                    log.Error(@"Binding problem with: " + m_capture_objectUri, exBinding);
                                    success = false;
                                }
                            }
                        }

                        // Sixty one-second sleeps give about one minute between passes, and the
                        // flag is checked every second, so UnInit's 3 second join normally
                        // suffices.
                        for (int i = 0; ((i < 60) && (m_bThreadrunning)); i++)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }

                // Reached only when the loop ends on the flag; after an interrupt or another
                // exception this final unbind does not run.
                UnbindServices();
            }
            catch (ThreadInterruptedException ex)
            {
                log.Error(@"ThreadServer problem", ex);
            }
            catch (Exception ex)
            {
                log.Error(@"ThreadServer fatal error", ex);
            }

            // Logged after a stop requested through UnInit, whether or not the loop ended
            // normally.
            if (!m_bThreadrunning)
                log.Info(@"ThreadServer: terminating gracefully");
        }

        private void UnbindServices()
        {
            if (m_DWeb_Channel != null)
            {
                try
                {
                    foreach (KeyValuePair<string, PrinterDriver> kvp in m_printServices)
                    {
                        // Only ConnectionException is caught, and it stops the loop, so the names
                        // after the failing one and the capture name stay bound.
                        m_DWeb_Channel.unbind(kvp.Key);
                    }

                    if (!string.IsNullOrEmpty(m_capture_objectUri))
                    {
                        m_DWeb_Channel.unbind(m_capture_objectUri);
                    }
                }
                catch (ConnectionException ex)
                {
                    log.Error(@"Unbind error.", ex);
                } // probably here because nothing is connected with it... go on...
            }
        }

        /// <summary>
        /// Returns "Error.." for a null, empty or unknown key name, or when neither path exists;
        /// otherwise the text names the path that opened, checking the normal path before
        /// Wow6432Node.
        /// </summary>
        public string GetRegistryState(string registryType)
        {
            string state = @"Error..";
            using (RegistryKey regLocalMachine = Registry.LocalMachine)
            {
                // Only the two key names compared here are recognised; the check is
                // case-sensitive.
                if(!string.IsNullOrEmpty(registryType) && registryType == @"AEOS_CardPrinter")
                {
                    RegistryKey subKey = regLocalMachine.OpenSubKey(@"Software\Obrovan\AEOS_CardPrinter");
                    if (subKey != null)
                    {
                        state = @"SUCCESSFULL - <Software\Obrovan\AEOS_CardPrinter>";
                        subKey.Dispose();
                    }
                    else
                    {
                        subKey = regLocalMachine.OpenSubKey(@"Software\Wow6432Node\Obrovan\AEOS_CardPrinter");
                        if (subKey != null)
                        {
                            state = @"SUCCESSFULL - <Software\Wow6432Node\Obrovan\AEOS_CardPrinter>";
                            subKey.Dispose();
                        }
                    }

                }else if(!string.IsNullOrEmpty(registryType) && registryType== @"AEOS_Capture")
                {
                    RegistryKey subKey = regLocalMachine.OpenSubKey(@"Software\Obrovan\AEOS_Capture");
                    if (subKey != null)
                    {
                        state = @"SUCCESSFULL - <Software\Obrovan\AEOS_Capture>";
                        subKey.Dispose();
                    }
                    else
                    {
                        subKey = regLocalMachine.OpenSubKey(@"Software\Wow6432Node\Obrovan\AEOS_Capture");
                        if (subKey != null)
                        {
                            state = @"SUCCESSFULL - <Software\Wow6432Node\Obrovan\AEOS_Capture>";
                            subKey.Dispose();
                        }
                    }

                }
            }
            return state;
        }
    }
}
