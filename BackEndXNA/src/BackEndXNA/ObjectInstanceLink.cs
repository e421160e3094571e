/*
 * An m_objectInstances slot; m_nextObjectInstance chains objects on one tile, 0 ending it.
 */
namespace BackEndXNA
{
    public class ObjectInstanceLink
    {
        public int m_nextObjectInstance;
        public ObjectInstance m_objectInstance = new ObjectInstance();
    }
}
