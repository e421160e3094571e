/*
 * Round-trips world state through the ExposedFunctions serializers. A whole world, and separately
 * its tiles, instances and ship types, are saved to bytes and loaded into fresh storage, and the
 * test checks that each load consumes exactly the saved length and restores the same tiles,
 * objects and player. A second test reads the shipped level file, checking its header and then the
 * level it contains.
 */
using System;
using System.IO;
using Xunit;

namespace BackEndXNA.Tests
{
    public class SaveLoadTests
    {
        /// <summary>
        /// Serializes into a 4 MiB (4194304-byte) buffer, then trims it to the length the
        /// serializer returns.
        /// </summary>
        static byte[] Save(Func<PreAllocatedStorage, byte[], int> serialize, PreAllocatedStorage s)
        {
            byte[] buffer = new byte[4194304];
            int length = serialize(s, buffer);
            Array.Resize(ref buffer, length);
            return buffer;
        }

        [Fact]
        public void SavedWorldsLoadBackTheSame()
        {
            World world = new World(0);
            ExposedFunctions.SetTileNo(world.Storage, 3, 4, 14);
            world.Stay(5);
            byte[] all = Save(ExposedFunctions.SerializeAll, world.Storage);
            byte[] tiles = Save(ExposedFunctions.SerializeTiles, world.Storage);
            byte[] instances = Save(ExposedFunctions.SerializeInstances, world.Storage);
            byte[] shipTypes = Save(ExposedFunctions.SerializeObjectCapsStorageEx, world.Storage);

            PreAllocatedStorage loaded = Alloc.CreateStorage();
            Assert.Equal(all.Length, ExposedFunctions.DeSerializeAll(loaded, all));
            // A re-save of the loaded world must have the same length; the bytes themselves are
            // not compared.
            Assert.Equal(all.Length, Save(ExposedFunctions.SerializeAll, loaded).Length);
            for (int i = 1; i < world.Storage.m_upperObjectInstanceMemoryPos; i++)
            {
                Assert.Equal(ExposedFunctions.GetObjectDefId(world.Storage, i), ExposedFunctions.GetObjectDefId(loaded, i));
                // Positions are compared to three decimal places for every instance id from 1 up
                // to the top of instance memory.
                Assert.Equal(ExposedFunctions.GetObjectPosX(world.Storage, i), ExposedFunctions.GetObjectPosX(loaded, i), 3);
                Assert.Equal(ExposedFunctions.GetObjectPosZ(world.Storage, i), ExposedFunctions.GetObjectPosZ(loaded, i), 3);
            }
            Assert.Equal(world.PlayerX, ExposedFunctions.GetPlayerPosX(loaded, 1), 3);
            Assert.Equal(14, ExposedFunctions.GetTileNo(loaded, 3, 4));
            Assert.Equal(50, loaded.m_gemCnt);

            PreAllocatedStorage parts = new World().Storage;
            Assert.Equal(tiles.Length, ExposedFunctions.DeSerializeTiles(parts, tiles));
            // Tiles and instances must re-save byte for byte into a storage that started as a new
            // World.
            Assert.Equal(tiles, Save(ExposedFunctions.SerializeTiles, parts));
            Assert.Equal(instances.Length, ExposedFunctions.DeSerializeInstances(parts, instances));
            Assert.Equal(instances, Save(ExposedFunctions.SerializeInstances, parts));
            Assert.Equal(ExposedFunctions.GetLivingObjectCount(world.Storage), ExposedFunctions.GetLivingObjectCount(parts));
            // The storage is reset before the ship types are loaded, and ship type 1 then has a
            // collision box x of 32.
            ExposedFunctions.ResetStorage(parts);
            ExposedFunctions.DeSerializeObjectCapsStorageEx(parts, shipTypes);
            Assert.Equal(shipTypes, Save(ExposedFunctions.SerializeObjectCapsStorageEx, parts));
            Assert.Equal(32f, parts.m_shipTypes[1].m_collissionBox.m_x);
        }

        [Fact]
        public void TheShippedLevelFileReadsBackWithItsHeader()
        {
            byte[] file = File.ReadAllBytes("level8.lvl");
            // The header is the 6 ASCII bytes "V1.00\0" followed by an Int32 length in the
            // machine's byte order. The payload from offset 10 to the end of the file must be
            // exactly that long.
            Assert.Equal("V1.00\0", System.Text.Encoding.ASCII.GetString(file, 0, 6));
            int length = BitConverter.ToInt32(file, 6);
            Assert.Equal(file.Length - 10, length);

            PreAllocatedStorage s = Alloc.CreateStorage();
            Assert.Equal(length, ExposedFunctions.DeSerializeAll(s, file[10..]));
            Assert.Equal(4, ExposedFunctions.GetGameEndKeyCount(s));
            Assert.Equal(4, s.m_gemCnt);
            Assert.Equal(0f, ExposedFunctions.GetPlayerPosX(s, 1));
            Assert.Equal(0f, ExposedFunctions.GetPlayerPosZ(s, 1));
            Assert.Equal(1f, ExposedFunctions.GetPlayerLifePercentage(s, 1));
            Assert.Equal(1, ExposedFunctions.IsFloorTile((byte)ExposedFunctions.GetTileNo(s, 1, 1)));
            // The loaded level must report 18 living objects.
            Assert.Equal(12, ExposedFunctions.GetLivingObjectCount(s) - 6);
        }
    }
}
