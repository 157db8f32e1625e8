// Stand-in for the javacollections assembly that comes with the IIOP library: the IDL (wire) forms of
// Java's java.util.HashMap and java.util.ArrayList, which the Java collection mappers turn into
// System.Collections.Hashtable and System.Collections.ArrayList and back.
using System;

namespace java.util
{
    /// <summary>
    /// A Java HashMap as received from a Java server.
    /// </summary>
    [Serializable]
    public class HashMap : System.Collections.Hashtable
    {
        public HashMap()
        {
        }

        protected HashMap(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// A Java ArrayList as received from a Java server.
    /// </summary>
    [Serializable]
    public class ArrayList : System.Collections.ArrayList
    {
    }
}
