/*
 * Drives the editing calls of ExposedFunctions against one World and checks that the game's own
 * getters read back each change: tile numbers, placed objects and their per-tile link chain, point
 * selection, deletion with reuse of freed ids, and the end key count. Each step works on the state
 * the steps before it left, so the order of the calls matters.
 */
using Xunit;

namespace BackEndXNA.Tests
{
    public class EditingTests
    {
        [Fact]
        public void EditingCallsChangeTheWorldAsTheGameReadsIt()
        {
            World world = new World();
            PreAllocatedStorage s = world.Storage;
            // Editor mode stays on for the whole test, and the enemy is expected not to move when
            // the world updates.
            ExposedFunctions.SetEditorMode(s, 1);
            ExposedFunctions.SetTileNo(s, 5, 7, 12);
            Assert.Equal(12, ExposedFunctions.GetTileNo(s, 5, 7));
            Assert.Equal(0, ExposedFunctions.IsFloorTile((byte)ExposedFunctions.GetTileNo(s, 5, 7)));
            Assert.Equal(1, ExposedFunctions.IsFloorTile(9));
            // A negative column still returns a tile number, 16, rather than failing.
            Assert.Equal(16, ExposedFunctions.GetTileNo(s, -1, 70));

            int gem = world.Add(200, 200, 171);
            int enemy = world.Add(210, 190, 151);
            Assert.Equal(171, ExposedFunctions.GetObjectDefId(s, gem));
            Assert.Equal(210f, ExposedFunctions.GetObjectPosX(s, enemy));
            Assert.Equal(190f, ExposedFunctions.GetObjectPosZ(s, enemy));
            Assert.Equal(1, s.m_gemCnt);
            // The tile links are only read after this update; the asserts show the enemy is still
            // at x 210.
            world.Stay(1);
            Assert.Equal(210f, ExposedFunctions.GetObjectPosX(s, enemy));
            // Objects at (200,200) and (210,190) are both listed under tile (1,1) in a chain of
            // instance ids: gem, then enemy, with 0 ending the chain.
            int first = ExposedFunctions.GetTileObjectInstanceLinkId(s, 1, 1);
            Assert.Equal(gem, first);
            Assert.Equal(enemy, ExposedFunctions.GetObjectInstLink_LinkId(s, first));
            Assert.Equal(0, ExposedFunctions.GetObjectInstLink_LinkId(s, enemy));

            // The point (205,195) touches both objects, so two selections toggle and the gem's bit
            // 0 is now set.
            Assert.Equal(2, ExposedFunctions.ToggleAllObjectsSelectionAtPoint(s, 205f, 195f));
            Assert.Equal(1, world.Object(gem).m_flags & 1);
            // The point (222,190) touches only the enemy, so its selection from the call above
            // toggles back off.
            Assert.Equal(1, ExposedFunctions.ToggleAllObjectsSelectionAtPoint(s, 222f, 190f));
            Assert.Equal(0, world.Object(enemy).m_flags & 1);
            Assert.Equal(0, ExposedFunctions.ToggleAllObjectsSelectionAtPoint(s, -5f, 190f));
            ExposedFunctions.DeSelectAllObjects(s);
            Assert.Equal(0, world.Object(gem).m_flags & 1);

            // After an update the tile chain starts at the enemy, and the deleted gem's id sits at
            // the bottom of the free stack.
            ExposedFunctions.DeleteObjectInstance(s, gem);
            world.Stay(1);
            Assert.Equal(enemy, ExposedFunctions.GetTileObjectInstanceLinkId(s, 1, 1));
            Assert.Equal(gem, s.m_objectInstanceFreeStack[0]);

            ExposedFunctions.SetEndKeyCount(s, 7);
            Assert.Equal(7, ExposedFunctions.GetGameEndKeyCount(s));
            Assert.Equal(0x17, s.m_objectDefinitions[173].m_extendedTypeId);
            Assert.Equal(31, ExposedFunctions.GetStartBehaviourFromDefId(s, 151));
            Assert.Equal(24, ExposedFunctions.GetStartBehaviourFromDefId(s, 173));
        }
    }
}
