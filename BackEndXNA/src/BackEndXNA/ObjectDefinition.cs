/*
 * Object template: m_flags bits select which update steps apply, m_extendedTypeId packs a key type
 * (high nibble) and a count (low nibble), and the bonus and drop arrays are used up to their count
 * fields.
 */
namespace BackEndXNA
{
    public class ObjectDefinition
    {
        public Vector m_collissionBox = new Vector();
        public byte m_defId;
        public float m_interactionRadius;
        public float m_interactionRadius2;
        public int m_name;
        public byte m_objectCapsLinkInstance;
        public byte m_extendedTypeId;
        public int m_flags;
        public float xtraFloat;
        public byte[] m_possibleBonusIdToLeave;
        public byte[] m_dropObjectIds;
        public float m_startLifeLevels;
        public byte m_numberOfBonusIdsInList;
        public byte m_numberOfDropObjects;
        public byte m_startBehaviourPattern;
    }
}
