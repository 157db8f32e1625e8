// Stand-in for the IIOP library's custom mapping plug-in point (namespace Ch.Elca.Iiop.Idl of IIOPChannel.dll).
using System;
using System.Collections;

namespace Ch.Elca.Iiop.Idl
{
    /// <summary>
    /// Converts between a .NET type and the IDL type that carries it on the wire.
    /// </summary>
    public interface ICustomMapper
    {
        object CreateClsForIdlInstance(object idlObject);

        object CreateIdlForClsInstance(object clsObject);
    }

    /// <summary>
    /// Holds the custom mappings of this process, one per .NET type.
    /// </summary>
    public class CustomMapperRegistry
    {
        private static readonly CustomMapperRegistry s_registry = new CustomMapperRegistry();

        private readonly Hashtable m_mappings = Hashtable.Synchronized(new Hashtable());

        public static CustomMapperRegistry GetSingleton()
        {
            return s_registry;
        }

        public void AddMapping(Type clsType, Type idlType, ICustomMapper mapper)
        {
            m_mappings[clsType] = new DictionaryEntry(idlType, mapper);
        }
    }
}
