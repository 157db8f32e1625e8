/*
 * Abstract base that gives derived classes a shared protected byte array.
 */
namespace com.obrovan.aeos.cardprinter
{
    abstract public class ByteArrayContainer
    {
        /// <summary>
        /// Null until a derived class assigns it.
        /// </summary>
        protected byte[] m_data;
    }
}
