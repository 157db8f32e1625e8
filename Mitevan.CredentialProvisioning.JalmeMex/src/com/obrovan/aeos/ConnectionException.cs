/*
 * Exception that DWebChannel throws when a naming-service connection, bind or unbind fails; it
 * adds nothing to Exception's constructors.
 */
using System;

namespace com.obrovan.aeos {
    public class ConnectionException : Exception {
        public ConnectionException() {
        }

        public ConnectionException(string message)
            : base(message) {
        }

        public ConnectionException(string message, Exception inner)
            : base(message, inner) {
        }
    }
}
