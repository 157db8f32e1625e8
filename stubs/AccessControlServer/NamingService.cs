// Stand-in for the access-control server's CORBA naming service (its root naming context), served over the IIOP
// stand-in's channel.
using System;
using System.Collections.Generic;
using System.Linq;
using omg.org.CosNaming;
using omg.org.CosNaming.NamingContext_package;

namespace AccessControlServer
{
    /// <summary>
    /// A flat naming context: each name (its components joined by '/') is bound to one object reference.
    /// </summary>
    public class NamingService : MarshalByRefObject, NamingContext
    {
        private readonly Dictionary<string, MarshalByRefObject> m_bindings = new Dictionary<string, MarshalByRefObject>();

        /// <summary>Raised with "bound <name>" or "unbound <name>" on every change.</summary>
        public event Action<string> Changed;

        public string[] Names
        {
            get { lock (m_bindings) return m_bindings.Keys.OrderBy(n => n, StringComparer.Ordinal).ToArray(); }
        }

        public MarshalByRefObject resolve(NameComponent[] n)
        {
            lock (m_bindings)
            {
                MarshalByRefObject obj;
                if (!m_bindings.TryGetValue(Key(n), out obj))
                {
                    throw new NotFound(Key(n));
                }
                return obj;
            }
        }

        public void rebind(NameComponent[] n, MarshalByRefObject obj)
        {
            lock (m_bindings) m_bindings[Key(n)] = obj;
            Changed?.Invoke("bound " + Key(n));
        }

        public void unbind(NameComponent[] n)
        {
            lock (m_bindings)
            {
                if (!m_bindings.Remove(Key(n)))
                {
                    throw new NotFound(Key(n));
                }
            }
            Changed?.Invoke("unbound " + Key(n));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static string Key(NameComponent[] n)
        {
            return string.Join("/", n.Select(c => string.IsNullOrEmpty(c.kind) ? c.id : c.id + "." + c.kind));
        }
    }
}
