// Stand-in for the IIOP library's Java collection mappers, which ship as source in its mapping plug-in and are
// compiled into the program that registers them (DWebChannel loads them by name from its own assembly).
using System.Collections;
using Ch.Elca.Iiop.Idl;

namespace Ch.Elca.Iiop.JavaCollectionMappers
{
    /// <summary>
    /// java.util.HashMap on the wire, System.Collections.Hashtable in .NET.
    /// </summary>
    public class HashMapMapper : ICustomMapper
    {
        public object CreateClsForIdlInstance(object idlObject)
        {
            return new Hashtable((IDictionary)idlObject);
        }

        public object CreateIdlForClsInstance(object clsObject)
        {
            java.util.HashMap map = new java.util.HashMap();
            foreach (DictionaryEntry entry in (IDictionary)clsObject)
            {
                map[entry.Key] = entry.Value;
            }
            return map;
        }
    }

    /// <summary>
    /// java.util.ArrayList on the wire, System.Collections.ArrayList in .NET.
    /// </summary>
    public class ArrayListMapper : ICustomMapper
    {
        public object CreateClsForIdlInstance(object idlObject)
        {
            return new ArrayList((ICollection)idlObject);
        }

        public object CreateIdlForClsInstance(object clsObject)
        {
            java.util.ArrayList list = new java.util.ArrayList();
            list.AddRange((ICollection)clsObject);
            return list;
        }
    }
}
