/*
 * Builds a PreAllocatedStorage with every pool array created up front at a fixed maximum length.
 * Some arrays are filled with new objects in place. Others are passed to Module1 allocation
 * helpers. Each pool's upper-position counter starts at 0. The result is the shared storage that
 * ExposedFunctions and Module1 then read and write for the rest of the game.
 */
namespace BackEndXNA
{
    public class Alloc
    {
        /// <summary>
        /// Fixed capacities; each storage array below is created exactly once at its constant's
        /// length.
        /// </summary>
        private const int DEVICE_MEM_MAX_BONUSES = 127;
        private const int DEVICE_MEM_MAX_PLAYERS = 127;
        private const int DEVICE_MEM_MAX_SHIPTYPES = 100;
        private const int DEVICE_MEM_MAX_OBJECTCAPS_DEFINITIONS = 512;
        private const int DEVICE_MEM_MAX_OBJECTCAPS_INSTANCES = 255;
        private const int DEVICE_MEM_MAX_OBJECTDEFINITIONS = 255;
        private const int DEVICE_MEM_MAX_OBJECT_COUNT = 2048;
        /// <summary>
        /// 63 × 63 = 3969, one slot per cell of the TileStats.TileMap_Width by TileMap_Height map.
        /// </summary>
        private const int DEVICE_MEM_MAX_TILE_COUNT = 3969;
        /// <summary>
        /// Size of the single shared byte pool that m_strings provides; m_stringMemCnt counts into
        /// it from 0.
        /// </summary>
        private const int DEVICE_MEM_TOTAL_STRING_BYTES = 65536;
        private const int DEVICE_MEMORY_MAX_GEMS = 100;
        private const int DEVICE_MEM_MAX_DEAD_OBJECTS = 255;

        public static PreAllocatedStorage CreateStorage()
        {
            PreAllocatedStorage pas = new PreAllocatedStorage();

            #region bonuses and players
            BonusDefinition [] tempBonuses = new BonusDefinition[DEVICE_MEM_MAX_BONUSES];

            // The array is assigned before its slots are filled; because it is the same array
            // object, the loop below also fills pas.m_bonuses.
            pas.m_bonuses = tempBonuses;
            for (int i = 0; i < tempBonuses.Length; i++)
            {
                tempBonuses[i] = new BonusDefinition();
            }
            PlayerInstance[] tempPlayers = new PlayerInstance[DEVICE_MEM_MAX_PLAYERS];

            pas.m_players = tempPlayers;
            Module1.AllocatePlayers(tempPlayers);
            pas.m_upperBonusDefMemoryPos = 0;
            #endregion

            #region shipTypes
            ShipType[] tempShipTypes = new ShipType[DEVICE_MEM_MAX_SHIPTYPES];

            pas.m_shipTypes = tempShipTypes;
            
            for (int i = 0; i < tempShipTypes.Length; i++)
            {
                tempShipTypes[i] = new ShipType();
            }

            pas.m_upperShipTypesMemoryPos = 0;
            #endregion

            #region objectCapsDefinitions and Instances
            // 512 caps definitions, twice the 255 caps link instances allocated just after.
            ObjectCaps[] tempObjectCapsDefs = new ObjectCaps[DEVICE_MEM_MAX_OBJECTCAPS_DEFINITIONS];
            pas.m_objectCapsDefs = tempObjectCapsDefs;
            Module1.AllocateObjectCapsArray(tempObjectCapsDefs);

            pas.m_upperObjectCapsDefsMemoryPos = 0;

            ObjectCapsLinkInstance[] tempObjectCaps = new ObjectCapsLinkInstance[DEVICE_MEM_MAX_OBJECTCAPS_INSTANCES];

            pas.m_objectCaps = tempObjectCaps;

            for (int i = 0; i < tempObjectCaps.Length; i++)
            {
                tempObjectCaps[i] = new ObjectCapsLinkInstance();
            }

            pas.m_upperObjectCapsMemoryPos = 0;
            #endregion

            ObjectDefinition[] tempObjectDefinitions = new ObjectDefinition[DEVICE_MEM_MAX_OBJECTDEFINITIONS];

            pas.m_objectDefinitions = tempObjectDefinitions;
            Module1.AllocateObjectDefinitions(tempObjectDefinitions);
            pas.m_upperObjectDefinitionMemoryPos = 0;
            #region objectInstances

            ObjectInstanceLink[] tempObjectInstances = new ObjectInstanceLink[DEVICE_MEM_MAX_OBJECT_COUNT];
            pas.m_objectInstances = tempObjectInstances;
            Module1.AllocateObjectInstances(tempObjectInstances);
            // Upper-position counters start at 0; DeSelectAllObjects and GetLivingObjectCount in
            // ExposedFunctions walk instance slots only below m_upperObjectInstanceMemoryPos.
            pas.m_upperObjectInstanceMemoryPos = 0;
            
            // Sized to DEVICE_MEM_MAX_OBJECT_COUNT, so it can hold one entry for each instance
            // slot; its position counter starts at 0.
            pas.m_objectInstanceFreeStack = new int[DEVICE_MEM_MAX_OBJECT_COUNT];
            pas.m_objectInstanceFreeStackPos = 0;
            #endregion

            Tile[] tempTileMap = new Tile[DEVICE_MEM_MAX_TILE_COUNT];
            pas.m_tileMap = tempTileMap;
            for (int i = 0; i < tempTileMap.Length; i++)
            {
                tempTileMap[i] = new Tile();
            }
            pas.m_strings = new sbyte[DEVICE_MEM_TOTAL_STRING_BYTES];
            pas.m_stringMemCnt = 0;
            // Both seeds start at 0 here; MockCode replaces them with 55 and 55123.
            pas.m_randSeed1 = 0;
            pas.m_randSeed2 = 0;
            pas.m_currentTime = 0.0;
            // m_gems, m_gemPos and m_gemsRemoveTime are parallel arrays indexed by gem number,
            // which AddObjectInstanceAt takes from m_gemCnt.
            pas.m_gems = new int[DEVICE_MEMORY_MAX_GEMS];
            Vector[] tempGemPos = new Vector[DEVICE_MEMORY_MAX_GEMS];
            pas.m_gemPos = tempGemPos;
            // Each slot gets its own Vector because AddObjectInstanceAt fetches m_gemPos[m_gemCnt]
            // and writes the gem's coordinates into it.
            for (int i = 0; i < DEVICE_MEMORY_MAX_GEMS; i++)
            {
                tempGemPos[i] = new Vector();
            }

            pas.m_gemsRemoveTime = new double[DEVICE_MEMORY_MAX_GEMS];


            // Same 255 capacity that GetDeadObjectInstanceId checks before indexing this array.
            pas.m_deadObjectInstanceIds = new int[DEVICE_MEM_MAX_DEAD_OBJECTS];
            return pas;
        }
    }
}
