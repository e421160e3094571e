/*
 * Node of a byte-indexed caps chain in m_objectCaps; a next id of 0 ends it.
 */
namespace BackEndXNA
{
    public class ObjectCapsLinkInstance
    {
        public byte m_nextLinkInstance;
        public byte m_linkId;
        public byte m_objectCapsId;
    }
}
