// Stand-in for the access-control server that a station registers its drivers with. It serves the root naming
// context at corbaloc::<host>:<port>/<path>, lists every name bound or unbound, and once a card printer
// (CardPrinter_*) and a capture service (capture_*) are bound it sends the printer one print request with
// fields and the capture service one photo request, printing what comes back. It then serves on until stopped.
//   mono AccessControlServer.exe [--host localhost] [--port 3528] [--path JBoss/Naming/root] [--field Key=Value]...
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using Ch.Elca.Iiop;
using com.obrovan.aeos.capture;
using com.obrovan.aeos.cardprinter;
using omg.org.CosNaming;

namespace AccessControlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = "localhost";
            int port = 3528;
            string path = "JBoss/Naming/root";
            Hashtable fields = new Hashtable();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--host": host = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--path": path = args[i + 1]; break;
                    case "--field":
                        string[] kv = args[i + 1].Split(new[] { '=' }, 2);
                        fields[kv[0]] = kv.Length > 1 ? kv[1] : "";
                        break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }
            if (fields.Count == 0)
            {
                fields["Layout"] = "Visitor";
                fields["FirstName"] = "Ada";
                fields["LastName"] = "Lovelace";
            }

            IPAddress address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            ChannelServices.RegisterChannel(new IiopChannel(new Hashtable
            {
                { "port", port }, { "machineName", host }, { "bindTo", address.ToString() }
            }), false);
            NamingService naming = new NamingService();
            naming.Changed += change => Console.WriteLine(change);
            RemotingServices.Marshal(naming, path);
            Console.WriteLine("naming service at corbaloc::" + host + ":" + port + "/" + path);

            string printerName, captureName;
            while ((printerName = naming.Names.FirstOrDefault(n => n.StartsWith("CardPrinter_"))) == null
                   || (captureName = naming.Names.FirstOrDefault(n => n.StartsWith("capture_"))) == null)
            {
                Thread.Sleep(200);
            }
            Console.WriteLine("registered: " + string.Join(", ", naming.Names));

            NameComponent[] printerRef = { new NameComponent(printerName, "") };
            NameComponent[] captureRef = { new NameComponent(captureName, "") };
            try
            {
                ((PrinterDriver)naming.resolve(printerRef)).print(fields);
                Console.WriteLine("print " + printerName + ": done");
            }
            catch (Exception ex)
            {
                Console.WriteLine("print " + printerName + ": failed: " + ex.Message);
            }
            try
            {
                byte[] photo = ((CaptureDriver)naming.resolve(captureRef)).capturePhoto();
                Console.WriteLine("capture " + captureName + " photo: " + (photo == null ? "no image" : photo.Length + " bytes"));
            }
            catch (Exception ex)
            {
                Console.WriteLine("capture " + captureName + " photo: failed: " + ex.Message);
            }

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
