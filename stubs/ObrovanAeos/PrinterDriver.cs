// Stand-in for the access-control vendor's card-printer servant base (com.obrovan.aeos.cardprinter.PrinterDriver):
// only the request the station's drivers serve. A station publishes one per printer name, bound as
// CardPrinter_<name> in the server's naming service.
using System;
using System.Collections;

namespace com.obrovan.aeos.cardprinter
{
    public abstract class PrinterDriver : MarshalByRefObject
    {
        /// <summary>
        /// Prints a card. The fields are the card holder's data (a java.util.HashMap on the wire), field name
        /// to value; a failure is thrown back to the server.
        /// </summary>
        public abstract void print(Hashtable fields);

        /// <summary>
        /// Releases what the driver holds once it is no longer published.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// A servant stays reachable for as long as it is published, however long no request comes.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
