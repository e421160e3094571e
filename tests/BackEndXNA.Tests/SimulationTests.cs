/*
 * Checks the simulation by stepping a World and reading the results back through ExposedFunctions
 * and the instance fields. It covers the ship's capped flight and its stop at the target, wall
 * tiles and push tiles, enemies that wander and shoot, enemy shots that hurt, contact damage up to
 * game over, homing and aimed shots, and updates in editor mode. Each test builds its own World,
 * so none depends on another.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace BackEndXNA.Tests
{
    public class SimulationTests
    {
        static float Distance(float x1, float z1, float x2, float z2)
        {
            return (float)Math.Sqrt((x1 - x2) * (x1 - x2) + (z1 - z2) * (z1 - z2));
        }

        [Fact]
        public void PlayerFliesToTheTargetNoFasterThanItsTopSpeedAndStopsThere()
        {
            World world = new World();
            for (int i = 0; i < 200; i++)
            {
                // Position and top speed are read before each step, and the step may move the ship
                // at most half of that top speed, plus 0.01.
                float x = world.PlayerX, z = world.PlayerZ;
                float topSpeed = world.Player.m_currentAccumulatedCaps.m_topSpeed;
                world.Step(900f, 600f);
                Assert.True(Distance(x, z, world.PlayerX, world.PlayerZ) <= topSpeed * 0.5f + 0.01f);
            }
            Assert.True(Distance(world.PlayerX, world.PlayerZ, 900f, 600f) < 10f);
            float stopX = world.PlayerX;
            world.Step(900f, 600f);
            // Once within 10 of the target, another step leaves x exactly the same.
            Assert.Equal(stopX, world.PlayerX);
        }

        [Fact]
        public void WallsStopThePlayerAndPushTilesCarryIt()
        {
            World world = new World();
            ExposedFunctions.SetTileNo(world.Storage, 3, 0, 12);
            ExposedFunctions.SetTileNo(world.Storage, 3, 1, 12);
            for (int i = 0; i < 100; i++)
            {
                world.Step(world.PlayerX + 500f, 64f);
            }
            // Wall tiles 12 at column 3 stop the ship before x 3*128-16, which is 368.
            Assert.InRange(world.PlayerX, 300f, 3 * 128 - 16);

            World pushed = new World();
            // Tile 4 under the start carries the ship along z past 100 in 10 updates, while x
            // stays between 1 and 64.
            ExposedFunctions.SetTileNo(pushed.Storage, 0, 0, 4);
            pushed.Stay(10);
            Assert.InRange(pushed.PlayerX, 1f, 64f);
            Assert.True(pushed.PlayerZ > 100f);
        }

        [Fact]
        public void EnemyWandersAndShootsAtANearPlayer()
        {
            World world = new World();
            int enemy = world.Add(400, 200, 160);
            float startX = world.Object(enemy).m_currentMovement.m_pos.m_x;
            float startZ = world.Object(enemy).m_currentMovement.m_pos.m_z;
            world.Stay(60);
            Vector pos = world.Object(enemy).m_currentMovement.m_pos;
            Assert.True(Distance(startX, startZ, pos.m_x, pos.m_z) > 20f);
            // Enemy shots are the live definitions 11 through 40. The first one is expected to
            // have behaviour 22 and movement pattern 9.
            var shots = world.Live(11, 40);
            Assert.NotEmpty(shots);
            ObjectInstance shot = world.Object(shots[0]);
            Assert.Equal(22, shot.m_behaviourPattern);
            Assert.Equal(9, shot.m_movementPattern);
        }

        [Fact]
        public void EnemyShotFliesAtThePlayerAndHurtsIt()
        {
            World world = new World();
            int enemy = world.Add(400, 0, 160);
            Vector direction = null;
            // The loop runs until life falls below 1000 or 200 updates have passed, and records
            // the heading of the first enemy shot.
            for (int i = 0; i < 200 && world.Player.m_currentLifeLevels >= 1000f; i++)
            {
                world.Stay(1);
                var shots = world.Live(11, 40);
                if (direction == null && shots.Count > 0)
                {
                    direction = world.Object(shots[0]).m_currentMovement.m_directionNSpeed;
                    // The enemy is at x 400 and the ship is to its left, so the shot heads toward
                    // -x.
                    Assert.True(direction.m_x < 0f);
                }
            }
            Assert.NotNull(direction);
            Assert.True(world.Player.m_currentLifeLevels < 1000f);
        }

        [Fact]
        public void ContactWithAnEnemyCostsLifeUntilTheGameIsOver()
        {
            World world = new World();
            world.Add(0, 0, 151);
            world.Stay(2);
            Assert.True(ExposedFunctions.GetPlayerLifePercentage(world.Storage, 1) < 1f);
            for (int i = 0; i < 400 && ExposedFunctions.IsGameOver(world.Storage) == 0; i++)
            {
                // A fresh enemy is placed on the ship every update until the game is over, for at
                // most 400 updates.
                world.Add((int)world.PlayerX, (int)world.PlayerZ, 151);
                world.Stay(1);
            }
            Assert.Equal(1, ExposedFunctions.IsGameOver(world.Storage));
        }

        [Fact]
        public void HomingShotTurnsToTheNearestEnemyAndTargetShotAimsOnce()
        {
            World world = new World();
            world.Add(2000, 2000, 151);
            int near = world.Add(1000, 300, 151);
            int homing = world.Add(300, 300, 61);
            int target = world.Add(300, 600, 51);
            world.Stay(1);
            Vector homingDir = world.Object(homing).m_currentMovement.m_directionNSpeed;
            Vector enemy = world.Object(near).m_currentMovement.m_pos;
            Vector homingPos = world.Object(homing).m_currentMovement.m_pos;
            Assert.True(homingDir.m_x > 0f);
            // The homing shot 61 at (300,300) turns toward the nearer enemy at (1000,300), not the
            // one at (2000,2000). It is checked to 0.1 radian and must keep a speed of 40.
            Assert.Equal(Math.Atan2(enemy.m_z - homingPos.m_z, enemy.m_x - homingPos.m_x), Math.Atan2(homingDir.m_z, homingDir.m_x), 1);
            Assert.Equal(40f, Distance(0, 0, homingDir.m_x, homingDir.m_z), 1);

            Vector targetDir = world.Object(target).m_currentMovement.m_directionNSpeed;
            float aimedX = targetDir.m_x, aimedZ = targetDir.m_z;
            // The target shot 51 at (300,600) aims at (1000,300): dx is 700 and dz is -300, so x
            // is positive and z negative.
            Assert.True(aimedX > 0f && aimedZ < 0f);
            world.Object(near).m_currentMovement.m_pos.m_z = 2000f;
            world.Stay(1);
            // After the enemy moves to z 2000, the target shot keeps its first aim, while the
            // homing shot turns toward positive z.
            Assert.Equal(aimedX, world.Object(target).m_currentMovement.m_directionNSpeed.m_x);
            Assert.True(world.Object(homing).m_currentMovement.m_directionNSpeed.m_z > 0f);
        }

        [Fact]
        public void EditorModeUpdatesNeitherMoveObjectsNorHang()
        {
            World world = new World(0);
            ExposedFunctions.SetEditorMode(world.Storage, 1);
            int count = world.Storage.m_upperObjectInstanceMemoryPos;
            float[] before = new float[count];
            for (int i = 1; i < count; i++)
            {
                // Each object's x+z sum is recorded so that any movement during the editor-mode
                // updates shows up.
                before[i] = ExposedFunctions.GetObjectPosX(world.Storage, i) + ExposedFunctions.GetObjectPosZ(world.Storage, i);
            }
            // Three updates must finish within 20 seconds on another thread, so a hang fails the
            // test instead of stalling it.
            Assert.True(Task.Run(() => world.Stay(3)).Wait(TimeSpan.FromSeconds(20)));
            for (int i = 1; i < count; i++)
            {
                Assert.Equal(before[i], ExposedFunctions.GetObjectPosX(world.Storage, i) + ExposedFunctions.GetObjectPosZ(world.Storage, i));
            }
        }
    }
}
