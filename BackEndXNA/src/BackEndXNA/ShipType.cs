/*
 * Ship template; m_collissionBox is the player's box in the player overlap tests.
 */
namespace BackEndXNA
{
    public class ShipType
    {
        public byte m_objectCapsLinkInstance;
        public int m_shipName;
        public float m_startLifeLevels;
        public byte m_shipTypeId;
        public Vector m_collissionBox = new Vector();
    }
}
