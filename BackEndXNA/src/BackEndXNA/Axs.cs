/*
 * Shortcut accessors for an object instance's movement values and a movement's position.
 */
namespace BackEndXNA
{
    public class Axs
    {
        public static MovementValues Movement(ObjectInstance a_val)
        {
            return a_val.m_currentMovement;
        }

        public static Vector Pos(MovementValues a_val)
        {
            return a_val.m_pos;
        }
    }
}
