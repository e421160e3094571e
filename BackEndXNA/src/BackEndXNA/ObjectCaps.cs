/*
 * Capability values the update code reads; shot type 0 disables shooting, and m_regenlifeLevels
 * changes life once per collision-and-regeneration step.
 */
namespace BackEndXNA
{
    public class ObjectCaps
    {
        public byte m_capsId;
        public float m_topSpeed;
        public float m_topAcceleration;
        public byte m_shotTypeId;
        public int m_nameOfCaps;
        public float m_regenlifeLevels;
        public byte m_simShotCount;
        public double m_shotIntervalInTicks;
        public float[] m_armorFactors;
        public float[] m_attackDamage;
        public float[] m_damageStatsOnCollission;
    }
}
