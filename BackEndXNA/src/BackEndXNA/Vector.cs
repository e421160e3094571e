/*
 * Three-float vector; tiles are found from m_x and m_z at 128 units per tile.
 */
namespace BackEndXNA
{
    public class Vector
    {
        public float m_x, m_y, m_z;
    }
}
