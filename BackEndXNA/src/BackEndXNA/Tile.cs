/*
 * Map cell: tile number and the head id of its object chain, 0 for none.
 */
namespace BackEndXNA
{
    public class Tile
    {
        public int m_objectInstanceLinkId;
        public sbyte m_tileNo;
    }
}
