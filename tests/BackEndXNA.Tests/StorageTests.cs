/*
 * Checks that MockCode builds the same definitions with or without its object instances, and that
 * ResetStorage brings storage back to an empty state.
 */
using Xunit;

namespace BackEndXNA.Tests
{
    public class StorageTests
    {
        [Fact]
        public void MockCodeBuildsTheTestWorldAndResetStorageClearsIt()
        {
            // Both MockCode modes are tried: 0 adds object instances (50 gems, more than ten
            // living objects), while 1 leaves the instance table at its first free slot, 1.
            foreach (int skip in new[] { 0, 1 })
            {
                World world = new World(skip);
                PreAllocatedStorage s = world.Storage;
                Assert.Equal(0f, world.PlayerX);
                Assert.Equal(0f, world.PlayerZ);
                Assert.Equal(1f, ExposedFunctions.GetPlayerLifePercentage(s, 1));
                Assert.Equal(4, ExposedFunctions.GetGameEndKeyCount(s));
                Assert.Equal(171, s.m_gemDef);
                Assert.Equal(178, s.m_upperObjectDefinitionMemoryPos);
                Assert.Equal(31, ExposedFunctions.GetStartBehaviourFromDefId(s, 151));
                Assert.Equal(0, ExposedFunctions.IsGameOver(s));
                Assert.Equal(0, ExposedFunctions.IsGameComplete(s));
                if (skip == 0)
                {
                    Assert.Equal(50, s.m_gemCnt);
                    Assert.True(ExposedFunctions.GetLivingObjectCount(s) > 10);
                }
                else
                {
                    Assert.Equal(0, s.m_gemCnt);
                    Assert.Equal(1, s.m_upperObjectInstanceMemoryPos);
                }

                // After the reset, both upper memory positions fall back to 1, so slot 0 stays
                // unused. The player read through world.Player shows 0 start life levels.
                ExposedFunctions.ResetStorage(s);
                Assert.Equal(0, ExposedFunctions.GetGameEndKeyCount(s));
                Assert.Equal(0, s.m_gemCnt);
                Assert.Equal(1, s.m_upperObjectInstanceMemoryPos);
                Assert.Equal(1, s.m_upperObjectDefinitionMemoryPos);
                Assert.Equal(0f, world.Player.m_startLifeLevels);
            }
        }
    }
}
