/*
 * Checks game rules by stepping a World. An enemy placed on the ship dies, is reported dead, and
 * leaves a drop that gets picked up. Enemies pick a movement pattern by their distance to the
 * ship, or patrol. The compass getters track the closest gem and the exit, and a removed gem
 * respawns once enough time has passed.
 */
using System;
using Xunit;

namespace BackEndXNA.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Distance from an object to the player ship in the x–z plane; the y coordinate is
        /// ignored.
        /// </summary>
        static float DistanceToPlayer(World world, int id)
        {
            Vector pos = world.Object(id).m_currentMovement.m_pos;
            return (float)Math.Sqrt((pos.m_x - world.PlayerX) * (pos.m_x - world.PlayerX) + (pos.m_z - world.PlayerZ) * (pos.m_z - world.PlayerZ));
        }

        [Fact]
        public void AKilledEnemyIsReportedDeadAndItsDroppedBonusIsPickedUp()
        {
            World world = new World();
            world.Stay(1);
            int enemy = world.Add(0, 0, 151);
            bool reported = false;
            // The dead list is read after each update, for at most 10 updates, until the enemy's
            // id appears in it.
            for (int i = 0; i < 10 && !reported; i++)
            {
                world.Stay(1);
                for (int d = 0; d < ExposedFunctions.DeadObjectCount(world.Storage); d++)
                {
                    reported |= ExposedFunctions.GetDeadObjectInstanceId(world.Storage, d) == enemy;
                }
            }
            Assert.True(reported);
            Assert.Equal(0, world.Object(enemy).m_instanceId);
            Assert.Equal(0, ExposedFunctions.GetLivingObjectCount(world.Storage));
            // An index past the dead count gives -1.
            Assert.Equal(-1, ExposedFunctions.GetDeadObjectInstanceId(world.Storage, 255));
            // One more update picks the dropped item up into slot 0. Its definition is the first
            // entry of the drop list of definition 151.
            world.Stay(1);
            int item = ExposedFunctions.GetInventoryItemId(world.Storage, 1, 0);
            Assert.NotEqual(0, item);
            Assert.Equal(world.Storage.m_objectDefinitions[151].m_dropObjectIds[0], ExposedFunctions.GetObjectDefId(world.Storage, item));
        }

        [Fact]
        public void EnemyBehavioursMoveAwayHoldOrCloseInByDistance()
        {
            World world = new World();
            world.Stay(1);
            // Start behaviour 10 is expected to choose a pattern from the distance to the ship:
            // the enemy at 50 gets pattern 5 and moves away, the one at 80 gets 6 and holds its
            // distance exactly, and the one at 200 gets 8 and closes in.
            world.Storage.m_objectDefinitions[151].m_startBehaviourPattern = 10;
            int close = world.Add(50, 0, 151);
            int middle = world.Add(0, 80, 151);
            int far = world.Add(200, 0, 151);
            float closeStart = DistanceToPlayer(world, close), middleStart = DistanceToPlayer(world, middle), farStart = DistanceToPlayer(world, far);
            world.Stay(2);
            Assert.Equal(5, world.Object(close).m_movementPattern);
            Assert.True(DistanceToPlayer(world, close) > closeStart);
            Assert.Equal(6, world.Object(middle).m_movementPattern);
            Assert.Equal(middleStart, DistanceToPlayer(world, middle));
            Assert.Equal(8, world.Object(far).m_movementPattern);
            Assert.True(DistanceToPlayer(world, far) < farStart);

            // Behaviour 1 patrols along x and turns m_xtraInt (255) away from where it started.
            world.Storage.m_objectDefinitions[151].m_startBehaviourPattern = 1;
            int sentry = world.Add(2000, 2000, 151);
            world.Object(sentry).m_currentMovement.m_directionNSpeed.m_x = 40f;
            float minX = 2000f, maxX = 2000f;
            for (int i = 0; i < 80; i++)
            {
                world.Stay(1);
                minX = Math.Min(minX, world.Object(sentry).m_currentMovement.m_pos.m_x);
                maxX = Math.Max(maxX, world.Object(sentry).m_currentMovement.m_pos.m_x);
            }
            Assert.Equal(1, world.Object(sentry).m_movementPattern);
            // The patrol turns 255 from x 2000, so the bounds are 2255 and 1745, widened by up to
            // 25 for the last step before a turn.
            Assert.InRange(maxX, 2255f, 2280f);
            Assert.InRange(minX, 1720f, 1745f);
        }

        [Fact]
        public void CompassPointsAtTheClosestGemAndTheExitAndAGoneGemComesBack()
        {
            World world = new World();
            world.Add(640, 1280, 171);
            int gem = world.Add(0, 640, 171);
            world.Add(1280, 0, 173);
            world.Stay(1);
            // The gem at (0,640) is nearer to the start than the one at (640,1280), so the compass
            // points at it; the exit is at (1280,0).
            Assert.Equal(0f, ExposedFunctions.GetClosestKeyX(world.Storage, 1));
            Assert.Equal(640f, ExposedFunctions.GetClosestKeyZ(world.Storage, 1));
            Assert.Equal(1280f, ExposedFunctions.GetExitDoorDirX(world.Storage, 1));
            Assert.Equal(0f, ExposedFunctions.GetExitDoorDirZ(world.Storage, 1));

            // As the asserts after this show, slot 1 of m_gems holds the gem at (0,640). Clearing
            // it with the current time makes the compass switch to the other gem.
            world.Storage.m_gems[1] = 0;
            world.Storage.m_gemsRemoveTime[1] = world.Time;
            world.Stay(1);
            Assert.Equal(640f, ExposedFunctions.GetClosestKeyX(world.Storage, 1));
            // Once the clock moves on by 1000, a new instance with a different id fills slot 1 at
            // the same z of 640.
            world.Time += 1000;
            world.Stay(2);
            int respawned = world.Storage.m_gems[1];
            Assert.NotEqual(0, respawned);
            Assert.NotEqual(gem, respawned);
            Assert.Equal(640f, ExposedFunctions.GetObjectPosZ(world.Storage, respawned));
            Assert.Equal(640f, ExposedFunctions.GetClosestKeyZ(world.Storage, 1));
        }
    }
}
