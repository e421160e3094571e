/*
 * Pairs a byte array with an integer position into it.
 */
namespace BackEndXNA
{
    public class ByteIter
    {
        public byte[] m_data;
        public int m_pos;
    }
}
