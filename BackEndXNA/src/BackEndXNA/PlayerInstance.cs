/*
 * Player state: SetPlayerLife keeps life within 0..m_startLifeLevels, m_shipTypeId picks the
 * collision box from m_shipTypes, and the inventory code scans 16 m_inventory entries, 0 meaning
 * empty.
 */
namespace BackEndXNA
{
    public class PlayerInstance
    {
        public MovementValues m_currentMovement = new MovementValues();
        public byte m_instanceId;
        public int[] m_inventory;
        public byte m_objectCapsLinkInstanceId;
        public byte m_shipTypeId;
        public byte m_flags;
        public double m_lastPlayerUpdateTime;
        public double m_lastShotTime;
        public float m_currentLifeLevels;
        public byte m_inventoryPos;
        public float m_startLifeLevels;
        public ObjectCaps m_currentAccumulatedCaps = new ObjectCaps();
        public Vector m_shotDirection = new Vector();
    }
}
