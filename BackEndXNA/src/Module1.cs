/*
 * Static helpers that work on one shared PreAllocatedStorage of fixed-size pools, plus some small
 * math and tile-lookup routines. The Clear methods reset every slot of a pool and its high-water
 * mark, and ClearStorage runs all of them along with the global counters. The Write methods
 * serialize pools into a caller-supplied byte array in little-endian form. Each Write method takes
 * the current write position and returns the advanced one, so callers chain them, and a reader
 * must consume fields in exactly the order they are written. Pools are written only up to their
 * high-water marks, each one preceded by its count.
 */
using BackEndXNA;

internal partial class Module1
{
    internal static unsafe sbyte[] CreateByteArray(sbyte* a_array) {
        return new sbyte[10];
    }

    /// <summary>
    /// Passes the byte angle shifted by 64 units to CosByteAngle; the byte cast wraps the sum, so
    /// 200 gives 264, which wraps to 8.
    /// </summary>
    internal static float ByteCos(byte a_angle) {
        return CosByteAngle((byte)(a_angle + 64));
    }

    /// <summary>
    /// Forms a rotation from two CosByteAngle lookups: the plain angle and the angle plus 64,
    /// wrapped as a byte. The products are taken in double, then narrowed to float.
    /// </summary>
    internal static float RotateX(float a_sX, float a_sY, byte a_angle) {
        float rs = CosByteAngle((byte)(a_angle + 64));
        return
            (float)((double)CosByteAngle(a_angle) * a_sX + (double)rs * a_sY);
    }

    /// <summary>
    /// Uses the same pair of lookups as RotateX, but multiplies y by the plain term and subtracts
    /// the shifted term times x.
    /// </summary>
    internal static float RotateY(float a_sX, float a_sY, byte a_angle) {
        float rs = CosByteAngle((byte)(a_angle + 64));
        return
            (float)((double)CosByteAngle(a_angle) * a_sY - (double)rs * a_sX);
    }

    /// <summary>
    /// Piecewise-linear arctangent that uses pi/4 and 3pi/4 as anchors, so it is exact only at
    /// multiples of pi/4. For y=1, x=0 the first branch gives pi/4 + pi/4 = pi/2, and for y=0, x=-1
    /// the second gives 3pi/4 + pi/4 = pi. When x and y are both 0, the first branch divides 0 by 0
    /// and the result is NaN.
    /// </summary>
    internal static double FastAtan2(double y, double x) {
        double absY = y < 0 ? -y : y;
        double angle = x >= 0
            ? 0.7853981625 - (x - absY) / (absY + x) * 0.7853981625
            : 2.3561944875000003 - (absY + x) / (absY - x) * 0.7853981625;
        // The angle is computed from |y| and then mirrored, so the result is symmetric about the x
        // axis.
        return y < 0 ? -angle : angle;
    }

    /// <summary>
    /// Maps 0..9 to the ASCII codes 48..57, so 7 gives 55 ('7'). Any other value gives 32, an ASCII
    /// space.
    /// </summary>
    internal static sbyte DigitToChar(int a_val) {
        if (a_val < 0 || a_val > 9)
                return 32;
        return
            (sbyte)(a_val + 48);
    }

    /// <summary>
    /// The map is 63 by 63 cells stored row-major, so (2,1) reads index 1*63+2 = 65. Any coordinate
    /// outside 0..62 returns the one shared wall tile rather than throwing.
    /// </summary>
    internal static Tile GetTile(PreAllocatedStorage a_storage, int a_x, int a_y) {
        if (a_x < 0 || a_x >= 63 || a_y < 0 || a_y >= 63)
            return a_storage.m_genericWallTile;
        return a_storage.m_tileMap[a_y * 63 + a_x];
    }

    internal static void ClearVector(Vector a_vector) {
        a_vector.m_x = 0f;
        a_vector.m_y = 0f;
        a_vector.m_z = 0f;
    }

    internal static void ClearMovement(MovementValues a_val) {
        a_val.m_acceleration = 0f;
        ClearVector(a_val.m_directionNSpeed);
        ClearVector(a_val.m_pos);
    }

    /// <summary>
    /// Resets every scalar to zero, except the name, which is set to -1. The three per-index arrays
    /// are cleared over 11 entries, the same length that WriteObjectCaps writes.
    /// </summary>
    internal static void ClearObjectCaps(ObjectCaps a_caps) {
        a_caps.m_capsId = 0;
        a_caps.m_topSpeed = 0f;
        a_caps.m_topAcceleration = 0f;
        a_caps.m_shotTypeId = 0;
        a_caps.m_nameOfCaps = -1;
        a_caps.m_regenlifeLevels = 0f;
        a_caps.m_simShotCount = 0;
        a_caps.m_shotIntervalInTicks = 0d;
        for (int i = 0; i < 11; i++) {
            a_caps.m_armorFactors[i] = 0f;
            a_caps.m_attackDamage[i] = 0f;
            a_caps.m_damageStatsOnCollission[i] = 0f;
        }
    }

    internal static void ClearObjectCapsDefs(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 512; i++)
            ClearObjectCaps(a_storage.m_objectCapsDefs[i]);
        // The high-water mark restarts at 1, not 0. WriteObjectCapsDefs loops up to this value, so
        // after a clear it still emits one entry, slot 0.
        a_storage.m_upperObjectCapsDefsMemoryPos = 1;
    }

    internal static void ClearObjectCapsLinks(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 255; i++) {
            ObjectCapsLinkInstance link = a_storage.m_objectCaps[i];
            link.m_nextLinkInstance = 0;
            link.m_linkId = 0;
            link.m_objectCapsId = 0;
        }
        a_storage.m_upperObjectCapsMemoryPos = 1;
    }

    /// <summary>
    /// The cleared state here is not all zeros: the name becomes -1, xtraFloat becomes 5, and the
    /// two list counts and the start behaviour pattern become 1.
    /// </summary>
    internal static void ClearObjectDefinitions(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 255; i++) {
            ObjectDefinition def = a_storage.m_objectDefinitions[i];
            ClearVector(def.m_collissionBox);
            def.m_defId = 0;
            def.m_interactionRadius = 0f;
            def.m_interactionRadius2 = 0f;
            def.m_name = -1;
            def.m_objectCapsLinkInstance = 0;
            def.m_extendedTypeId = 0;
            def.m_flags = 0;
            def.xtraFloat = 5f;
            for (int j = 0; j < 3; j++)
                def.m_possibleBonusIdToLeave[j] = 0;
            for (int j = 0; j < 3; j++)
                def.m_dropObjectIds[j] = 0;
            def.m_startLifeLevels = 0f;
            def.m_numberOfBonusIdsInList = 1;
            def.m_numberOfDropObjects = 1;
            def.m_startBehaviourPattern = 1;
        }
        a_storage.m_upperObjectDefinitionMemoryPos = 1;
    }

    internal static void ClearObjectInstance(ObjectInstance a_inst) {
        a_inst.m_behaviourPattern = 0;
        a_inst.m_previousPattern = 0;
        a_inst.m_movementPattern = 0;
        a_inst.m_creationTime = 0d;
        a_inst.m_currentLifeLevels = 0f;
        ClearMovement(a_inst.m_currentMovement);
        a_inst.m_instanceId = 0;
        a_inst.m_nextInteractionTime = 0;
        a_inst.m_objectDefId = 0;
        a_inst.m_xtraByte = 0;
        a_inst.m_xtraInt = 0;
        a_inst.m_flags = 0;
        a_inst.m_lastShotTime = 0d;
        ClearVector(a_inst.m_startDirection);
        ClearVector(a_inst.m_startPosition);
        ClearObjectCaps(a_inst.m_currentAccumulatedCaps);
    }

    /// <summary>
    /// Clears all 2048 link slots, both the next-link index and the embedded instance. Like the
    /// other pools, the high-water mark then restarts at 1.
    /// </summary>
    internal static void ClearObjectInstances(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 2048; i++) {
            ObjectInstanceLink link = a_storage.m_objectInstances[i];
            link.m_nextObjectInstance = 0;
            ClearObjectInstance(link.m_objectInstance);
        }
        a_storage.m_upperObjectInstanceMemoryPos = 1;
    }

    internal static void ClearBonuses(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 127; i++) {
            BonusDefinition bonus = a_storage.m_bonuses[i];
            bonus.m_bonusId = 0;
            bonus.m_playerId = 0;
        }
        a_storage.m_upperBonusDefMemoryPos = 1;
    }

    internal static PlayerInstance GetPlayer(PreAllocatedStorage a_storage, byte a_playerId) {
        return a_storage.m_players[a_playerId];
    }

    internal static void ClearPlayers(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 127; i++) {
            PlayerInstance player = a_storage.m_players[i];
            ClearMovement(player.m_currentMovement);
            player.m_instanceId = 0;
            for (int j = 0; j < 16; j++)
                player.m_inventory[j] = 0;
            player.m_objectCapsLinkInstanceId = 0;
            player.m_shipTypeId = 0;
            player.m_flags = 0;
            player.m_lastPlayerUpdateTime = 0d;
            player.m_lastShotTime = 0d;
            player.m_currentLifeLevels = 0f;
            player.m_inventoryPos = 0;
            player.m_startLifeLevels = 0f;
            ClearObjectCaps(player.m_currentAccumulatedCaps);
            ClearVector(player.m_shotDirection);
        }
        a_storage.m_upperPlayerMemoryPos = 1;
    }

    internal static void ClearShipTypes(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 100; i++) {
            ShipType ship = a_storage.m_shipTypes[i];
            ship.m_objectCapsLinkInstance = 0;
            ship.m_shipName = -1;
            ship.m_startLifeLevels = 0f;
            ship.m_shipTypeId = 0;
            ClearVector(ship.m_collissionBox);
        }
        a_storage.m_upperShipTypesMemoryPos = 1;
    }

    /// <summary>
    /// Zeroes the whole 65536-byte string buffer and resets its fill counter to 0.
    /// </summary>
    internal static void ClearStrings(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 65536; i++)
            a_storage.m_strings[i] = 0;
        a_storage.m_stringMemCnt = 0;
    }

    internal static void ClearTileMap(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 3969; i++) {
            Tile tile = a_storage.m_tileMap[i];
            tile.m_objectInstanceLinkId = 0;
            tile.m_tileNo = 0;
        }
        // The wall tile that GetTile returns off-map keeps tile number 16 after a reset, while
        // every in-map tile gets 0.
        a_storage.m_genericWallTile.m_objectInstanceLinkId = 0;
        a_storage.m_genericWallTile.m_tileNo = 16;
    }

    internal static void ClearGems(PreAllocatedStorage a_storage) {
        for (int i = 0; i < 100; i++) {
            a_storage.m_gems[i] = 0;
            ClearVector(a_storage.m_gemPos[i]);
            a_storage.m_gemsRemoveTime[i] = 0d;
        }
        a_storage.m_gemCnt = 0;
        a_storage.m_gemDef = 0;
    }

    /// <summary>
    /// Runs every pool reset, then zeroes the free-instance stack position and its first slot, both
    /// random seeds, the clock and the game-state fields.
    /// </summary>
    internal static void ClearStorage(PreAllocatedStorage a_storage) {
        ClearBonuses(a_storage);
        ClearObjectCapsLinks(a_storage);
        ClearObjectCapsDefs(a_storage);
        ClearObjectDefinitions(a_storage);
        ClearObjectInstances(a_storage);
        ClearPlayers(a_storage);
        ClearShipTypes(a_storage);
        ClearStrings(a_storage);
        ClearTileMap(a_storage);
        ClearGems(a_storage);
        a_storage.m_objectInstanceFreeStackPos = 0;
        a_storage.m_objectInstanceFreeStack[0] = 0;
        a_storage.m_randSeed1 = 0;
        a_storage.m_randSeed2 = 0;
        a_storage.m_currentTime = 0d;
        a_storage.m_gameStateFlags = 0;
        a_storage.m_gemsToEndLevel = 0;
        a_storage.m_editorMode = 0;
    }

    /// <summary>
    /// Writes the low byte first, then shifts right by 8, four times, so 0x01020304 becomes 04 03
    /// 02 01. No bounds check is made beyond the array's own indexing.
    /// </summary>
    internal static int WriteInt(int a_val, byte[] a_outData, int a_cntr) {
        for (int i = 0; i < 4; i++) {
            a_outData[a_cntr++] = (byte)a_val;
            a_val >>= 8;
        }
        return a_cntr;
    }

    internal static int WriteInt32(int a_val, byte[] a_outData, int a_cntr) {
        return WriteInt(a_val, a_outData, a_cntr);
    }

    /// <summary>
    /// Stores a value as two ints: the whole part, truncated toward zero, and the remainder scaled
    /// by 1e9, giving 8 bytes in all. For 3.25 this writes 3 and 250000000, and for -1.5 it writes
    /// -1 and -500000000. Digits beyond the ninth decimal place are dropped.
    /// </summary>
    internal static int WriteDouble(double a_val, byte[] a_outData, int a_cntr) {
        int whole = (int)a_val;
        int fraction = (int)((a_val - whole) * 1e+09);
        a_cntr = WriteInt(whole, a_outData, a_cntr);
        return WriteInt(fraction, a_outData, a_cntr);
    }

    /// <summary>
    /// Uses the same two-int layout as WriteDouble, with the subtraction done in double against the
    /// whole part converted back to float. For 2.5f this writes 2 and 500000000.
    /// </summary>
    internal static int WriteFloat(float a_val, byte[] a_outData, int a_cntr) {
        int whole = (int)(double)a_val;
        int fraction = (int)(((double)a_val - (double)(float)whole) * 1e+09);
        a_cntr = WriteInt(whole, a_outData, a_cntr);
        return WriteInt(fraction, a_outData, a_cntr);
    }

    internal static int WriteByte(byte a_val, byte[] a_outData, int a_cntr) {
        a_outData[a_cntr] = a_val;
        return a_cntr + 1;
    }

    /// <summary>
    /// A vector takes 24 bytes: three 8-byte floats in x, y, z order.
    /// </summary>
    internal static int WriteVector(Vector a_vec, byte[] a_outData, int a_cntr) {
        a_cntr = WriteFloat(a_vec.m_x, a_outData, a_cntr);
        a_cntr = WriteFloat(a_vec.m_y, a_outData, a_cntr);
        return WriteFloat(a_vec.m_z, a_outData, a_cntr);
    }

    internal static int WriteMovement(MovementValues a_mov, byte[] a_outData, int a_cntr) {
        a_cntr = WriteFloat(a_mov.m_acceleration, a_outData, a_cntr);
        a_cntr = WriteVector(a_mov.m_directionNSpeed, a_outData, a_cntr);
        return WriteVector(a_mov.m_pos, a_outData, a_cntr);
    }

    /// <summary>
    /// Each caps record takes 304 bytes. The fixed fields take 39 bytes, then comes a one-byte
    /// count of 11, then 11 triples of 8-byte floats (264 bytes). The three arrays are interleaved
    /// per index rather than written one after another.
    /// </summary>
    internal static int WriteObjectCaps(ObjectCaps a_caps, byte[] a_outData, int a_cntr) {
        a_cntr = WriteByte(a_caps.m_capsId, a_outData, a_cntr);
        a_cntr = WriteFloat(a_caps.m_topSpeed, a_outData, a_cntr);
        a_cntr = WriteFloat(a_caps.m_topAcceleration, a_outData, a_cntr);
        a_cntr = WriteByte(a_caps.m_shotTypeId, a_outData, a_cntr);
        a_cntr = WriteInt(a_caps.m_nameOfCaps, a_outData, a_cntr);
        a_cntr = WriteFloat(a_caps.m_regenlifeLevels, a_outData, a_cntr);
        a_cntr = WriteByte(a_caps.m_simShotCount, a_outData, a_cntr);
        a_cntr = WriteDouble(a_caps.m_shotIntervalInTicks, a_outData, a_cntr);
        // The array length goes into the stream ahead of the entries so a reader can size its
        // loop.
        a_cntr = WriteByte(11, a_outData, a_cntr);
        for (int i = 0; i < 11; i++) {
            a_cntr = WriteFloat(a_caps.m_armorFactors[i], a_outData, a_cntr);
            a_cntr = WriteFloat(a_caps.m_attackDamage[i], a_outData, a_cntr);
            a_cntr = WriteFloat(a_caps.m_damageStatsOnCollission[i], a_outData, a_cntr);
        }
        return a_cntr;
    }

    /// <summary>
    /// Only the instance's own fields are written; the order here is the record format. The
    /// accumulated caps come last as a 304-byte block.
    /// </summary>
    internal static int WriteObjectInstance(ObjectInstance a_inst, byte[] a_outData, int a_cntr) {
        a_cntr = WriteByte(a_inst.m_behaviourPattern, a_outData, a_cntr);
        a_cntr = WriteByte(a_inst.m_previousPattern, a_outData, a_cntr);
        a_cntr = WriteByte(a_inst.m_movementPattern, a_outData, a_cntr);
        a_cntr = WriteDouble(a_inst.m_creationTime, a_outData, a_cntr);
        a_cntr = WriteFloat(a_inst.m_currentLifeLevels, a_outData, a_cntr);
        a_cntr = WriteMovement(a_inst.m_currentMovement, a_outData, a_cntr);
        a_cntr = WriteInt(a_inst.m_instanceId, a_outData, a_cntr);
        a_cntr = WriteInt(a_inst.m_nextInteractionTime, a_outData, a_cntr);
        a_cntr = WriteByte(a_inst.m_objectDefId, a_outData, a_cntr);
        a_cntr = WriteByte(a_inst.m_xtraByte, a_outData, a_cntr);
        a_cntr = WriteInt(a_inst.m_xtraInt, a_outData, a_cntr);
        a_cntr = WriteByte(a_inst.m_flags, a_outData, a_cntr);
        a_cntr = WriteDouble(a_inst.m_lastShotTime, a_outData, a_cntr);
        a_cntr = WriteVector(a_inst.m_startDirection, a_outData, a_cntr);
        a_cntr = WriteVector(a_inst.m_startPosition, a_outData, a_cntr);
        return WriteObjectCaps(a_inst.m_currentAccumulatedCaps, a_outData, a_cntr);
    }

    /// <summary>
    /// The instance count is written as a 4-byte int, then every instance from slot 0 up to the
    /// high-water mark. After those come the free-stack depth and its entries, so freed slots can
    /// be told apart on reading.
    /// </summary>
    internal static int WriteObjectInstances(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr) {
        a_cntr = WriteInt(a_storage.m_upperObjectInstanceMemoryPos, a_outData, a_cntr);
        for (int i = 0; i < a_storage.m_upperObjectInstanceMemoryPos; i++)
            a_cntr = WriteObjectInstance(a_storage.m_objectInstances[i].m_objectInstance, a_outData, a_cntr);
        a_cntr = WriteInt(a_storage.m_objectInstanceFreeStackPos, a_outData, a_cntr);
        for (int i = 0; i < a_storage.m_objectInstanceFreeStackPos; i++)
            a_cntr = WriteInt(a_storage.m_objectInstanceFreeStack[i], a_outData, a_cntr);
        return a_cntr;
    }

    /// <summary>
    /// The player count is written as a single byte. Each player record embeds an int length of 16
    /// before its 16 inventory ints.
    /// </summary>
    internal static int WritePlayers(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr) {
        int count = a_storage.m_upperPlayerMemoryPos;
        a_cntr = WriteByte(a_storage.m_upperPlayerMemoryPos, a_outData, a_cntr);
        for (int i = 0; i < count; i++) {
            PlayerInstance player = a_storage.m_players[i];
            a_cntr = WriteMovement(player.m_currentMovement, a_outData, a_cntr);
            a_cntr = WriteByte(player.m_instanceId, a_outData, a_cntr);
            a_cntr = WriteInt(16, a_outData, a_cntr);
            for (int j = 0; j < 16; j++)
                a_cntr = WriteInt(player.m_inventory[j], a_outData, a_cntr);
            a_cntr = WriteByte(player.m_objectCapsLinkInstanceId, a_outData, a_cntr);
            a_cntr = WriteByte(player.m_shipTypeId, a_outData, a_cntr);
            a_cntr = WriteByte(player.m_flags, a_outData, a_cntr);
            a_cntr = WriteDouble(player.m_lastPlayerUpdateTime, a_outData, a_cntr);
            a_cntr = WriteDouble(player.m_lastShotTime, a_outData, a_cntr);
            a_cntr = WriteFloat(player.m_currentLifeLevels, a_outData, a_cntr);
            a_cntr = WriteByte(player.m_inventoryPos, a_outData, a_cntr);
            a_cntr = WriteFloat(player.m_startLifeLevels, a_outData, a_cntr);
            a_cntr = WriteObjectCaps(player.m_currentAccumulatedCaps, a_outData, a_cntr);
        }
        return a_cntr;
    }

    /// <summary>
    /// After the count byte, each gem takes 36 bytes: a 4-byte id, a 24-byte position and an 8-byte
    /// remove time. Two trailing bytes follow: the gem definition and the number of gems needed to
    /// end the level.
    /// </summary>
    internal static int WriteGems(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr) {
        a_cntr = WriteByte(a_storage.m_gemCnt, a_outData, a_cntr);
        for (int i = 0; i < a_storage.m_gemCnt; i++) {
            a_cntr = WriteInt(a_storage.m_gems[i], a_outData, a_cntr);
            a_cntr = WriteVector(a_storage.m_gemPos[i], a_outData, a_cntr);
            a_cntr = WriteDouble(a_storage.m_gemsRemoveTime[i], a_outData, a_cntr);
        }
        a_cntr = WriteByte(a_storage.m_gemDef, a_outData, a_cntr);
        return WriteByte(a_storage.m_gemsToEndLevel, a_outData, a_cntr);
    }

    /// <summary>
    /// Each bonus takes 2 bytes, id then player id, after a one-byte count.
    /// </summary>
    internal static int WriteBonuses(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr) {
        byte count = a_storage.m_upperBonusDefMemoryPos;
        a_cntr = WriteByte(count, a_outData, a_cntr);
        for (int i = 0; i < count; i++) {
            BonusDefinition bonus = a_storage.m_bonuses[i];
            a_cntr = WriteByte(bonus.m_bonusId, a_outData, a_cntr);
            a_cntr = WriteByte(bonus.m_playerId, a_outData, a_cntr);
        }
        return a_cntr;
    }

    internal static int WriteObjectCapsDefs(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr) {
        a_cntr = WriteByte(a_storage.m_upperObjectCapsDefsMemoryPos, a_outData, a_cntr);
        for (int i = 0; i < a_storage.m_upperObjectCapsDefsMemoryPos; i++)
            a_cntr = WriteObjectCaps(a_storage.m_objectCapsDefs[i], a_outData, a_cntr);
        return a_cntr;
    }

    /// <summary>
    /// Each link takes 3 bytes: next link, link id and caps id, after a one-byte count that is the
    /// high-water mark.
    /// </summary>
    internal static int WriteObjectCapsLinks(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr) {
        a_cntr = WriteByte(a_storage.m_upperObjectCapsMemoryPos, a_outData, a_cntr);
        for (int i = 0; i < a_storage.m_upperObjectCapsMemoryPos; i++) {
            ObjectCapsLinkInstance link = a_storage.m_objectCaps[i];
            a_cntr = WriteByte(link.m_nextLinkInstance, a_outData, a_cntr);
            a_cntr = WriteByte(link.m_linkId, a_outData, a_cntr);
            a_cntr = WriteByte(link.m_objectCapsId, a_outData, a_cntr);
        }
        return a_cntr;
    }

}
