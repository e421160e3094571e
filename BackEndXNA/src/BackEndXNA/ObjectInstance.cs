/*
 * State of one object slot. An m_instanceId of 0 makes UpdateObject and the homing search skip it,
 * an m_behaviourPattern of 0 is replaced by the definition's start behaviour, and
 * m_previousPattern holds the last movement pattern that was replaced.
 */
namespace BackEndXNA
{
    public class ObjectInstance
    {
        public byte m_behaviourPattern;
        public byte m_previousPattern;
        public byte m_movementPattern;
        public double m_creationTime;
        public float m_currentLifeLevels;
        public MovementValues m_currentMovement = new MovementValues();
        public int m_instanceId;
        public int m_nextInteractionTime;
        public byte m_objectDefId;
        public byte m_xtraByte;
        public int m_xtraInt;
        public byte m_flags;
        public double m_lastShotTime;
        public double m_lastUpdateTime;
        public Vector m_startDirection = new Vector();
        public Vector m_startPosition = new Vector();
        public ObjectCaps m_currentAccumulatedCaps = new ObjectCaps();
    }
}
