/*
 * Wraps one PreAllocatedStorage filled by MockCode and advances its clock before each
 * UpdateGameState call. Helpers read player 1's position, add object instances and list live
 * instances by definition id.
 */
using BackEndXNA;

namespace BackEndXNA.Tests
{
    // Drives the back end the way Game1.InGameLoop does: half a time unit per update.
    public class World
    {
        public PreAllocatedStorage Storage = Alloc.CreateStorage();
        public double Time;

        /// <summary>
        /// The default of 1 builds the world without instances; StorageTests shows the instance
        /// upper position then stays at 1, while 0 adds gems and living objects.
        /// </summary>
        public World(int skipInstances = 1)
        {
            ExposedFunctions.MockCode(Storage, skipInstances);
        }

        public void Step(float targetX, float targetZ, int calcShotDir = 1)
        {
            // Time is set before the update is called; after n steps it is n × 0.5, so four steps
            // give 2.0.
            Time += 0.5;
            ExposedFunctions.SetCurrentTime(Storage, Time);
            ExposedFunctions.UpdateGameState(Storage, targetX, 0f, targetZ, calcShotDir);
        }

        public void Stay(int updates)
        {
            for (int i = 0; i < updates; i++)
            {
                // Targets the player's own current position, read again at each step, and passes 0
                // for calcShotDir.
                Step(PlayerX, PlayerZ, 0);
            }
        }

        public float PlayerX => ExposedFunctions.GetPlayerPosX(Storage, 1);
        public float PlayerZ => ExposedFunctions.GetPlayerPosZ(Storage, 1);
        public PlayerInstance Player => Storage.m_players[1];

        public int Add(int x, int z, int defId)
        {
            ExposedFunctions.AddObjectInstanceAt(Storage, x, z, defId, 0);
            // The returned id assumes the new instance took the slot just below the new upper
            // position; after a reset (position 1), the first Add would return 1.
            return Storage.m_upperObjectInstanceMemoryPos - 1;
        }

        public ObjectInstance Object(int id) => ExposedFunctions.GetObjectInst(Storage, id);

        // Instance ids of live objects of the given definitions, in id order.
        public System.Collections.Generic.List<int> Live(int minDefId, int maxDefId)
        {
            var ids = new System.Collections.Generic.List<int>();
            // Starts at slot 1 and leaves out entries whose m_instanceId is 0. Both definition
            // bounds are inclusive.
            for (int i = 1; i < Storage.m_upperObjectInstanceMemoryPos; i++)
            {
                ObjectInstance inst = Object(i);
                if (inst.m_instanceId != 0 && inst.m_objectDefId >= minDefId && inst.m_objectDefId <= maxDefId)
                {
                    ids.Add(i);
                }
            }
            return ids;
        }
    }
}
