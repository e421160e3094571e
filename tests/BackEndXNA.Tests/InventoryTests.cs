/*
 * Checks how inventory items are picked up and used through ExposedFunctions while a World is
 * stepped. Weapon bonuses change the direction, interval and spread of the ship's shots. Heart and
 * speed bonuses raise life and top speed. Gems fill the slots and open doors and the exit. Items
 * are placed on the ship's position, so one update puts them into player 1's first free slot.
 */
using System;
using Xunit;

namespace BackEndXNA.Tests
{
    public class InventoryTests
    {
        // Places a bonus of the given definition on the ship and lets it be picked up into the first free slot.
        static int PickUp(World world, int defId)
        {
            int id = world.Add((int)world.PlayerX, (int)world.PlayerZ, defId);
            world.Stay(1);
            return id;
        }

        [Fact]
        public void WeaponBonusFromTheInventoryMakesTheShipShootWhereItAims()
        {
            World world = new World();
            world.Stay(1);
            int bonus = PickUp(world, 71);
            // The picked-up instance lands in slot 0 of player 1, and its picture id is its
            // definition, 71.
            Assert.Equal(bonus, ExposedFunctions.GetInventoryItemId(world.Storage, 1, 0));
            Assert.Equal(71, ExposedFunctions.GetInventoryPictureIdFromInstance(world.Storage, bonus));
            // Using the slot returns 1 and empties it, so a second use finds nothing and returns
            // 0.
            Assert.Equal(1, ExposedFunctions.UseInventoryObjectOnPlayer(world.Storage, 0));
            Assert.Equal(0, ExposedFunctions.GetInventoryItemId(world.Storage, 1, 0));
            Assert.Equal(0, ExposedFunctions.UseInventoryObjectOnPlayer(world.Storage, 0));

            ExposedFunctions.SetPlayerShoot(world.Storage, 1, 1);
            // Steps toward a point (400,300) away from the ship until a shot of definition 41
            // appears, for at most 40 steps.
            for (int i = 0; i < 40 && world.Live(41, 41).Count == 0; i++)
            {
                world.Step(world.PlayerX + 400f, world.PlayerZ + 300f);
            }
            var shots = world.Live(41, 41);
            Assert.Single(shots);
            Vector dir = world.Object(shots[0]).m_currentMovement.m_directionNSpeed;
            // The shot's heading must match atan2(300,400), about 0.64 radians, to one decimal
            // place.
            Assert.Equal(Math.Atan2(300, 400), Math.Atan2(dir.m_z, dir.m_x), 1);

            ExposedFunctions.SetPlayerShoot(world.Storage, 1, 0);
            // Once shooting is off, 60 updates add no shot, and the first one is still alive.
            world.Stay(60);
            Assert.Single(world.Live(41, 41));
        }

        [Fact]
        public void ShotIntervalAndSpreadComeFromTheWeaponBonus()
        {
            World world = new World();
            world.Stay(1);
            PickUp(world, 80);
            ExposedFunctions.UseInventoryObjectOnPlayer(world.Storage, 0);
            // Definition 80 gives two shots at once and an interval of 15 ticks.
            Assert.Equal(2, world.Player.m_currentAccumulatedCaps.m_simShotCount);
            Assert.Equal(15.0, world.Player.m_currentAccumulatedCaps.m_shotIntervalInTicks, 3);
            ExposedFunctions.SetPlayerShoot(world.Storage, 1, 1);
            int volleys = 0;
            for (int i = 0; i < 70; i++)
            {
                // Shots created in this step are taken to be the live shots whose ids are at or
                // above the top of instance memory before the step.
                int before = world.Storage.m_upperObjectInstanceMemoryPos;
                world.Step(world.PlayerX + 1000f, world.PlayerZ, 1);
                var fresh = world.Live(41, 41).FindAll(id => id >= before);
                if (fresh.Count > 0)
                {
                    volleys++;
                    Assert.Equal(2, fresh.Count);
                    Vector first = world.Object(fresh[0]).m_currentMovement.m_directionNSpeed;
                    Vector second = world.Object(fresh[1]).m_currentMovement.m_directionNSpeed;
                    // The first shot of a volley flies along +x, with |z| under a tenth of x. The
                    // second flies almost across it, with |z| over ten times x.
                    Assert.True(first.m_x > 0f && Math.Abs(first.m_z) < first.m_x * 0.1f);
                    Assert.True(Math.Abs(second.m_z) > second.m_x * 10f);
                }
            }
            // The test expects exactly two volleys over these 70 steps.
            Assert.Equal(2, volleys);
        }

        [Fact]
        public void HeartAndSpeedBonusesAddToThePlayer()
        {
            World world = new World();
            world.Stay(1);
            // Top speed starts at 30. Bonus 147 raises it to 70, and the new value shows after one
            // more update.
            Assert.Equal(30f, world.Player.m_currentAccumulatedCaps.m_topSpeed);
            PickUp(world, 147);
            ExposedFunctions.UseInventoryObjectOnPlayer(world.Storage, 0);
            world.Stay(1);
            Assert.Equal(70f, world.Player.m_currentAccumulatedCaps.m_topSpeed);

            // Life is set straight to 500, so bonus 144 is seen to add 100, and bonus 145 then
            // fills life to 100 percent.
            world.Player.m_currentLifeLevels = 500f;
            PickUp(world, 144);
            ExposedFunctions.UseInventoryObjectOnPlayer(world.Storage, 0);
            Assert.Equal(600f, world.Player.m_currentLifeLevels, 1);
            PickUp(world, 145);
            ExposedFunctions.UseInventoryObjectOnPlayer(world.Storage, 0);
            Assert.Equal(1f, ExposedFunctions.GetPlayerLifePercentage(world.Storage, 1));
        }

        [Fact]
        public void GemsAreKeptAndAFullInventoryLeavesTheRestLying()
        {
            World world = new World();
            world.Stay(1);
            // Seventeen gems are placed at the origin, one more than the 16 slots checked below.
            for (int i = 0; i < 17; i++)
            {
                world.Add(0, 0, 171);
            }
            world.Stay(1);
            for (int slot = 0; slot < 16; slot++)
            {
                int item = ExposedFunctions.GetInventoryItemId(world.Storage, 1, slot);
                Assert.Equal(171, ExposedFunctions.GetInventoryPictureIdFromInstance(world.Storage, item));
                // A gem in the inventory cannot be used on the player, so the call returns 0 and
                // the gem stays.
                Assert.Equal(0, ExposedFunctions.UseInventoryObjectOnPlayer(world.Storage, slot));
            }
            // The seventeenth gem finds no free slot and stays on the map.
            Assert.Single(world.Live(171, 171));
            // The gem left lying is touched again on the next update, but not reported dead.
            world.Stay(1);
            Assert.Equal(0, ExposedFunctions.DeadObjectCount(world.Storage));
        }

        [Fact]
        public void DoorsOpenForAGemAndTheExitForFourThenItsBlockCompletesTheLevel()
        {
            World world = new World();
            // The exit door needs four gems, and each plain door needs one.
            ExposedFunctions.SetEndKeyCount(world.Storage, 4);
            int door = world.Add(300, 0, 174);
            world.Stay(1);
            for (int i = 0; i < 40; i++)
            {
                world.Step(600f, 0f);
            }
            // Without a gem, door 174 at x 300 stops the ship at least 64 short of it, and the
            // door's instance stays alive.
            Assert.True(world.PlayerX < 300f - 64f);
            Assert.NotEqual(0, world.Object(door).m_instanceId);

            world.Add((int)world.PlayerX, 0, 171);
            world.Stay(1);
            for (int i = 0; i < 40; i++)
            {
                world.Step(600f, 0f);
            }
            // With a gem in slot 0, the door is removed (its instance id reads 0), the gem is used
            // up, and the ship gets past x 500.
            Assert.Equal(0, world.Object(door).m_instanceId);
            Assert.Equal(0, ExposedFunctions.GetInventoryItemId(world.Storage, 1, 0));
            Assert.True(world.PlayerX > 500f);

            int exit = world.Add(1000, 0, 173);
            for (int i = 0; i < 4; i++)
            {
                world.Add((int)world.PlayerX, 0, 171);
            }
            world.Stay(1);
            for (int i = 0; i < 60 && ExposedFunctions.IsGameComplete(world.Storage) == 0; i++)
            {
                world.Step(1100f, 0f);
            }
            // Four gems open exit 173 at x 1000, which completes the game and uses up all four
            // slots, slot 3 included.
            Assert.Equal(0, world.Object(exit).m_instanceId);
            Assert.Equal(1, ExposedFunctions.IsGameComplete(world.Storage));
            Assert.Equal(0, ExposedFunctions.GetInventoryItemId(world.Storage, 1, 3));
        }
    }
}
