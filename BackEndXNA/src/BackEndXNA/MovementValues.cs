/*
 * Position, velocity vector and acceleration for one moving object or player.
 */
namespace BackEndXNA
{
    public class MovementValues
    {
        public float m_acceleration;
        public Vector m_directionNSpeed = new Vector();
        public Vector m_pos = new Vector();
    }
}
