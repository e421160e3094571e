/*
 * Game state held in arrays addressed by small integer ids, passed as the first argument to the
 * Module1 routines. Chains through these tables end at id 0, and the update code reads its player
 * from m_players[1].
 */
namespace BackEndXNA
{
    public class PreAllocatedStorage
    {
        public BonusDefinition[] m_bonuses;
        public PlayerInstance[] m_players;
        public ShipType[] m_shipTypes;
        public ObjectCaps[] m_objectCapsDefs;
        public ObjectCapsLinkInstance[] m_objectCaps;
        public ObjectDefinition[] m_objectDefinitions;
        public ObjectInstanceLink[] m_objectInstances;
        public Tile[] m_tileMap;
        public sbyte[] m_strings;
        /// <summary>
        /// Stack of reusable instance ids; m_objectInstanceFreeStackPos is both its count and the
        /// next index written.
        /// </summary>
        public int[] m_objectInstanceFreeStack;
        public int[] m_gems;
        public Vector[] m_gemPos;
        public double[] m_gemsRemoveTime;
        /// <summary>
        /// Ids CheckDeath has killed, m_deadObjectCount long; a revived or cancelled death takes
        /// its entry back off by lowering the count.
        /// </summary>
        public int[] m_deadObjectInstanceIds;
        public Tile m_genericWallTile = new Tile();
        public byte m_upperBonusDefMemoryPos;
        public byte m_upperShipTypesMemoryPos;
        public byte m_upperObjectCapsDefsMemoryPos;
        public byte m_upperObjectCapsMemoryPos;
        public byte m_upperObjectDefinitionMemoryPos;
        public byte m_upperPlayerMemoryPos;
        public int m_upperObjectInstanceMemoryPos;
        public int m_objectInstanceFreeStackPos;
        public int m_stringMemCnt;
        public int m_randSeed1;
        public int m_randSeed2;
        public int m_gameStateFlags;
        public int m_deadObjectCount;
        public double m_currentTime;
        public byte m_gemCnt;
        public byte m_gemDef;
        public byte m_gemsToEndLevel;
        public byte m_editorMode;
        public float m_closestKeyDirX, m_closestKeyDirY, m_closestKeyDirZ;
        public float m_exitDirectionX, m_exitDirectionY, m_exitDirectionZ;
    }
}
