// Stand-in for the IIOP library's corbaloc addressing (namespace Ch.Elca.Iiop.IorProfiles of IIOPChannel.dll).
using System;

namespace Ch.Elca.Iiop.IorProfiles
{
    /// <summary>
    /// Maps a corbaloc address onto the TCP channel that carries this IIOP stand-in:
    /// "corbaloc::host:port/key" and "corbaloc:iiop:1.2@host:port/key" become "tcp://host:port/key"
    /// (the port defaults to 2809). Any other URL is returned as it is.
    /// </summary>
    public static class CorbaLoc
    {
        private const string Scheme = "corbaloc:";
        private const int DefaultPort = 2809;

        public static string ToChannelUrl(string url)
        {
            if (url == null || !url.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            string rest = url.Substring(Scheme.Length);
            int slash = rest.IndexOf('/');
            string address = slash < 0 ? rest : rest.Substring(0, slash);
            string key = slash < 0 ? "" : rest.Substring(slash + 1);
            // The protocol is empty (":") or "iiop:"; a version ends with '@'.
            if (address.StartsWith("iiop:", StringComparison.OrdinalIgnoreCase))
            {
                address = address.Substring(5);
            }
            else if (address.StartsWith(":"))
            {
                address = address.Substring(1);
            }
            else
            {
                throw new ArgumentException("Only iiop corbaloc addresses are supported: " + url);
            }
            address = address.Substring(address.IndexOf('@') + 1);
            if (address.LastIndexOf(':') < 0 || address.EndsWith("]"))
            {
                address += ":" + DefaultPort;
            }
            return "tcp://" + address + "/" + key;
        }
    }
}
