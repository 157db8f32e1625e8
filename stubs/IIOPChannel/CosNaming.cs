// Stand-in for the IIOP library's CORBA naming and system-exception types (namespaces omg.org.CosNaming and
// omg.org.CORBA of IIOPChannel.dll). Over the Remoting channel they travel as serialized .NET types.
using System;
using System.Runtime.Serialization;

namespace omg.org.CosNaming
{
    /// <summary>
    /// One component of a name in a naming context.
    /// </summary>
    [Serializable]
    public struct NameComponent
    {
        public string id;
        public string kind;

        public NameComponent(string id, string kind)
        {
            this.id = id;
            this.kind = kind;
        }
    }

    /// <summary>
    /// A naming context: binds names to object references.
    /// </summary>
    public interface NamingContext
    {
        /// <summary>Returns the object bound under the name; throws NotFound if there is none.</summary>
        MarshalByRefObject resolve(NameComponent[] n);

        /// <summary>Binds the object under the name, replacing an earlier binding.</summary>
        void rebind(NameComponent[] n, MarshalByRefObject obj);

        /// <summary>Removes the binding; throws NotFound if there is none.</summary>
        void unbind(NameComponent[] n);
    }
}

namespace omg.org.CosNaming.NamingContext_package
{
    /// <summary>
    /// The name is not bound in the context.
    /// </summary>
    [Serializable]
    public class NotFound : Exception
    {
        public NotFound()
        {
        }

        public NotFound(string message) : base(message)
        {
        }

        protected NotFound(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

namespace omg.org.CORBA
{
    /// <summary>
    /// The request could not reach its target; trying again later may succeed. Callers catch it; over the
    /// Remoting channel an unreachable server is reported by the transport's own exception instead.
    /// </summary>
    [Serializable]
    public class TRANSIENT : Exception
    {
        public TRANSIENT(string message) : base(message)
        {
        }

        protected TRANSIENT(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
