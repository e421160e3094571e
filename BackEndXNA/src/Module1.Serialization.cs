/*
 * Converts the game's preallocated data to and from a flat byte stream, and builds pooled records
 * such as ship types, caps definitions, caps links and strings. Each writer takes the output array
 * and a start position, writes its fields, and returns the next free position so sections can be
 * chained. Each reader advances a shared ByteIter cursor, so reads must happen in the exact order
 * the matching writer used. Multi-byte integers are four bytes, low byte first, and record counts
 * come before their records as one byte or one int. The allocators bump a byte counter in
 * PreAllocatedStorage and return the claimed slot index as the new id.
 */
using BackEndXNA;

internal partial class Module1
{
    /// <summary>
    /// Angles are stored as a byte where 256 steps make a full turn, so 64 gives cos(π/2) ≈ 0 and
    /// 128 gives -1; the double result is narrowed to float.
    /// </summary>
    internal static float CosByteAngle(byte a_angle)
    {
        return (float)System.Math.Cos(a_angle * 2.0 * System.Math.PI / 256.0);
    }

    internal static int WriteObjectDefinitions(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr)
    {
        // The definition count goes out as one byte, which ReadObjectDefinitions reads first to
        // size its loop.
        a_outData[a_cntr] = a_storage.m_upperObjectDefinitionMemoryPos;
        a_cntr++;
        int definitionCount = a_storage.m_upperObjectDefinitionMemoryPos;
        for (int index = 0; index < definitionCount; index++)
        {
            // Definitions are written from the preallocated array in slot order, 0 up to count -
            // 1.
            ObjectDefinition definition = a_storage.m_objectDefinitions[index];
            // The record layout must match ReadObjectDefinitions field by field: collision box,
            // id, two radii, name, caps link, extended type, flags, two counted id lists, start
            // life and three trailing bytes.
            int pos = WriteVector(definition.m_collissionBox, a_outData, a_cntr);
            // WriteVector returns the next free position, so the id byte lands right after the
            // vector and the float writes start one past it.
            a_outData[pos] = definition.m_defId;
            pos = WriteFloat(definition.m_interactionRadius, a_outData, pos + 1);
            pos = WriteFloat(definition.m_interactionRadius2, a_outData, pos);

            // The name is written as a four-byte int, low byte first; for example 0x00000102
            // becomes 02 01 00 00, which ReadInt rebuilds.
            int name = definition.m_name;
            for (int i = 0; i < 4; i++)
            {
                a_outData[pos] = (byte) name;
                pos++;
                name = name >> 8;
            }

            a_outData[pos] = definition.m_objectCapsLinkInstance;
            pos++;
            a_outData[pos] = definition.m_extendedTypeId;
            pos++;

            int flags = definition.m_flags;
            for (int i = 0; i < 4; i++)
            {
                a_outData[pos] = (byte) flags;
                pos++;
                flags = flags >> 8;
            }

            // A literal count of 3 precedes the list; the reader loops on this byte, so it must
            // equal the number of ids written next, whatever m_numberOfBonusIdsInList holds.
            a_outData[pos] = 3;
            pos++;
            for (int i = 0; i < 3; i++)
            {
                a_outData[pos] = definition.m_possibleBonusIdToLeave[i];
                pos++;
            }

            // Same counted-list layout as the bonus ids: a count of 3, then three drop ids.
            a_outData[pos] = 3;
            pos++;
            for (int i = 0; i < 3; i++)
            {
                a_outData[pos] = definition.m_dropObjectIds[i];
                pos++;
            }

            pos = WriteFloat(definition.m_startLifeLevels, a_outData, pos);
            a_outData[pos] = definition.m_numberOfBonusIdsInList;
            pos++;
            a_outData[pos] = definition.m_numberOfDropObjects;
            pos++;
            a_outData[pos] = definition.m_startBehaviourPattern;
            // Move the caller's counter past the last byte so the next definition, or the caller's
            // next section, starts right after it.
            a_cntr = pos + 1;
        }
        return a_cntr;
    }

    internal static int WriteShipTypes(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr)
    {
        byte upperShipTypesMemoryPos = a_storage.m_upperShipTypesMemoryPos;
        int shipTypeCount = upperShipTypesMemoryPos;
        // One count byte, matched by the first ReadByte in ReadShipTypes.
        a_outData[a_cntr] = upperShipTypesMemoryPos;
        a_cntr++;
        for (int index = 0; index < shipTypeCount; index++)
        {
            ShipType type = a_storage.m_shipTypes[index];
            a_outData[a_cntr] = type.m_objectCapsLinkInstance;
            // Position just past the caps link byte.
            int pos = a_cntr + 1;

            int shipName = type.m_shipName;
            for (int i = 0; i < 4; i++)
            {
                a_outData[pos] = (byte) shipName;
                pos++;
                shipName = shipName >> 8;
            }

            pos = WriteFloat(type.m_startLifeLevels, a_outData, pos);
            // The type id is written at pos, so the float writes begin at pos + 1 to skip over it.
            a_outData[pos] = type.m_shipTypeId;
            Vector vector = type.m_collissionBox;
            // The collision box is written as three separate floats in x, y, z order, the same
            // sequence ReadVector consumes.
            pos = WriteFloat(vector.m_x, a_outData, pos + 1);
            pos = WriteFloat(vector.m_y, a_outData, pos);
            // The position returned by the last float becomes the start of the next ship type.
            a_cntr = WriteFloat(vector.m_z, a_outData, pos);
        }
        return a_cntr;
    }

    internal static int WriteStrings(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr)
    {
        int stringMemCnt = a_storage.m_stringMemCnt;
        int pos = a_cntr;

        // The pool length goes out as a four-byte int rather than a byte, and ReadStrings reads it
        // back with ReadInt.
        int count = stringMemCnt;
        for (int i = 0; i < 4; i++)
        {
            a_outData[pos] = (byte) count;
            pos++;
            count = count >> 8;
        }

        // Each pooled character is narrowed to a byte; a negative value such as -1 becomes 255 and
        // the sbyte cast in ReadStrings turns it back. The zero terminators added by AddString are
        // copied too, so string offsets stay valid after loading.
        for (int index = 0; index != stringMemCnt; index++)
        {
            a_outData[pos] = (byte) a_storage.m_strings[index];
            pos++;
        }
        return pos;
    }

    internal static int WriteGameState(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr)
    {
        // Sections are written in the order ReadGameState reads them: object instances, players,
        // gems, caps links, two seeds, current time, flags. Changing one side without the other
        // shifts every later field.
        a_cntr = WriteObjectInstances(a_storage, a_outData, a_cntr);
        a_cntr = WritePlayers(a_storage, a_outData, a_cntr);
        a_cntr = WriteGems(a_storage, a_outData, a_cntr);
        int pos = WriteObjectCapsLinks(a_storage, a_outData, a_cntr);

        // Each seed is written as a four-byte int, low byte first, and ReadGameState restores both
        // with ReadInt.
        int randSeed1 = a_storage.m_randSeed1;
        for (int i = 0; i < 4; i++)
        {
            a_outData[pos] = (byte) randSeed1;
            pos++;
            randSeed1 = randSeed1 >> 8;
        }

        int randSeed2 = a_storage.m_randSeed2;
        for (int i = 0; i < 4; i++)
        {
            a_outData[pos] = (byte) randSeed2;
            pos++;
            randSeed2 = randSeed2 >> 8;
        }

        // The time is written with WriteDouble and read back by ReadGameState with ReadDouble.
        pos = WriteDouble(a_storage.m_currentTime, a_outData, pos);

        int gameStateFlags = a_storage.m_gameStateFlags;
        for (int i = 0; i < 4; i++)
        {
            a_outData[pos] = (byte) gameStateFlags;
            pos++;
            gameStateFlags = gameStateFlags >> 8;
        }
        return pos;
    }

    internal static int WriteTileMap(PreAllocatedStorage a_storage, byte[] a_outData, int a_cntr)
    {
        int pos = a_cntr;

        // The dimensions are written as 63 × 63; ReadTileMap reads and discards them, and both
        // grid loops are fixed at 63.
        int width = 63;
        for (int i = 0; i < 4; i++)
        {
            a_outData[pos] = (byte) width;
            pos++;
            width = width >> 8;
        }

        int height = 63;
        for (int i = 0; i < 4; i++)
        {
            a_outData[pos] = (byte) height;
            pos++;
            height = height >> 8;
        }

        // Tiles go row by row, y outer and x inner, giving 63 × 63 = 3969 bytes after the 8-byte
        // header; ReadTileMap walks them in the same order.
        for (int y = 0; y < 63; y++)
        {
            for (int x = 0; x < 63; x++)
            {
                // The tile number is narrowed to a byte; ReadTileMap casts it back to sbyte, so
                // values from -128 to 127 survive a round trip.
                a_outData[pos] = (byte) GetTile(a_storage, x, y).m_tileNo;
                pos++;
            }
        }
        return pos;
    }

    internal static byte ReadByte(ByteIter a_iter)
    {
        // Reads one byte at the cursor and moves the cursor forward; reading past the end of
        // m_data throws IndexOutOfRangeException.
        int pos = a_iter.m_pos;
        byte value = a_iter.m_data[pos];
        a_iter.m_pos = pos + 1;
        return value;
    }

    internal static int ReadInt(ByteIter a_iter)
    {
        // Rebuilds an int from four bytes, low byte first; bytes 01 02 00 00 give 1 + 2 × 256 =
        // 513. The last byte shifted by 24 lands in the sign bit, so a last byte of 0xFF yields a
        // negative value.
        int value = 0;
        byte[] data = a_iter.m_data;
        int pos = a_iter.m_pos;
        for (int shift = 0; shift < 32; shift += 8)
        {
            byte current = data[pos];
            pos++;
            // The cursor is stored after every byte, so if the array runs out partway through, the
            // iterator already points past the bytes that were read.
            a_iter.m_pos = pos;
            value = value | current << shift;
        }
        return value;
    }

    internal static int ReadInt32(ByteIter a_iter)
    {
        // Same byte order and result as ReadInt; ReadObjectInstance uses it for
        // m_nextInteractionTime.
        int value = 0;
        byte[] data = a_iter.m_data;
        int pos = a_iter.m_pos;
        for (int shift = 0; shift < 32; shift += 8)
        {
            byte current = data[pos];
            pos++;
            a_iter.m_pos = pos;
            value = value | current << shift;
        }
        return value;
    }

    internal static double ReadDouble(ByteIter a_iter)
    {
        // A double is stored as two ints, the whole part and then the fraction in billionths: 3
        // followed by 500000000 gives 3.5. The whole part is read in its own statement so it is
        // always taken from the stream first.
        double whole = ReadInt(a_iter) + 0d;
        return ReadInt(a_iter) / 1e+09 + whole;
    }

    internal static float ReadFloat(ByteIter a_iter)
    {
        // Same two-int layout as ReadDouble, but the fraction int is converted to float before
        // dividing, so fractions needing more than about seven digits are rounded.
        float whole = ReadInt(a_iter) + 0f;
        return (float) ((float) ReadInt(a_iter) / 1e+09 + whole);
    }

    internal static void ReadVector(Vector a_vec, ByteIter a_iter)
    {
        // Fills an existing Vector in place, x then y then z, so callers pass the object already
        // held by the target.
        a_vec.m_x = ReadFloat(a_iter);
        a_vec.m_y = ReadFloat(a_iter);
        a_vec.m_z = ReadFloat(a_iter);
    }

    internal static void ReadMovement(MovementValues a_mov, ByteIter a_iter)
    {
        // Order is acceleration, then the direction-and-speed vector, then the position.
        a_mov.m_acceleration = ReadFloat(a_iter);
        ReadVector(a_mov.m_directionNSpeed, a_iter);
        ReadVector(a_mov.m_pos, a_iter);
    }

    internal static void ReadObjectCaps(ObjectCaps a_caps, ByteIter a_iter)
    {
        a_caps.m_capsId = ReadByte(a_iter);
        a_caps.m_topSpeed = ReadFloat(a_iter);
        a_caps.m_topAcceleration = ReadFloat(a_iter);
        a_caps.m_shotTypeId = ReadByte(a_iter);
        a_caps.m_nameOfCaps = ReadInt(a_iter);
        a_caps.m_regenlifeLevels = ReadFloat(a_iter);
        a_caps.m_simShotCount = ReadByte(a_iter);
        a_caps.m_shotIntervalInTicks = ReadDouble(a_iter);
        // The damage tables are preceded by a count byte; only that many entries are overwritten,
        // each of the three arrays must have at least that many slots, and entries past the count
        // keep their old values.
        int factorCount = ReadByte(a_iter);
        for (int index = 0; index < factorCount; index++)
        {
            a_caps.m_armorFactors[index] = ReadFloat(a_iter);
            a_caps.m_attackDamage[index] = ReadFloat(a_iter);
            a_caps.m_damageStatsOnCollission[index] = ReadFloat(a_iter);
        }
    }

    internal static void ReadObjectInstance(ObjectInstance a_inst, ByteIter a_iter)
    {
        // Fields are read strictly in stream order, ending with the nested caps block, and every
        // nested object is filled in place rather than replaced.
        a_inst.m_behaviourPattern = ReadByte(a_iter);
        a_inst.m_previousPattern = ReadByte(a_iter);
        a_inst.m_movementPattern = ReadByte(a_iter);
        a_inst.m_creationTime = ReadDouble(a_iter);
        a_inst.m_currentLifeLevels = ReadFloat(a_iter);
        ReadMovement(a_inst.m_currentMovement, a_iter);
        a_inst.m_instanceId = ReadInt(a_iter);
        a_inst.m_nextInteractionTime = ReadInt32(a_iter);
        a_inst.m_objectDefId = ReadByte(a_iter);
        a_inst.m_xtraByte = ReadByte(a_iter);
        a_inst.m_xtraInt = ReadInt(a_iter);
        a_inst.m_flags = ReadByte(a_iter);
        a_inst.m_lastShotTime = ReadDouble(a_iter);
        ReadVector(a_inst.m_startDirection, a_iter);
        ReadVector(a_inst.m_startPosition, a_iter);
        ReadObjectCaps(a_inst.m_currentAccumulatedCaps, a_iter);
    }

    internal static void ReadObjectInstances(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // The instance count is a four-byte int and instances fill preallocated slots from index
        // 0; the loop uses !=, so the count must be non-negative and within the storage arrays.
        a_storage.m_upperObjectInstanceMemoryPos = ReadInt(a_iter);
        for (int index = 0; index != a_storage.m_upperObjectInstanceMemoryPos; index++)
        {
            ReadObjectInstance(a_storage.m_objectInstances[index].m_objectInstance, a_iter);
        }

        // The free stack follows the instances: its depth, then that many slot indices.
        a_storage.m_objectInstanceFreeStackPos = ReadInt(a_iter);
        for (int index = 0; index != a_storage.m_objectInstanceFreeStackPos; index++)
        {
            a_storage.m_objectInstanceFreeStack[index] = ReadInt(a_iter);
        }
    }

    internal static void ReadPlayers(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // The player count is one byte; each player is filled into its existing preallocated
        // object.
        byte upperPlayerMemoryPos = ReadByte(a_iter);
        a_storage.m_upperPlayerMemoryPos = upperPlayerMemoryPos;
        int playerCount = upperPlayerMemoryPos;
        for (int index = 0; index < playerCount; index++)
        {
            PlayerInstance instance = a_storage.m_players[index];
            ReadMovement(instance.m_currentMovement, a_iter);
            instance.m_instanceId = ReadByte(a_iter);

            // The inventory length only bounds this loop and is not kept; m_inventoryPos is read
            // separately further on.
            int inventoryCount = ReadInt(a_iter);
            for (int slot = 0; slot != inventoryCount; slot++)
            {
                instance.m_inventory[slot] = ReadInt(a_iter);
            }

            instance.m_objectCapsLinkInstanceId = ReadByte(a_iter);
            instance.m_shipTypeId = ReadByte(a_iter);
            instance.m_flags = ReadByte(a_iter);
            instance.m_lastPlayerUpdateTime = ReadDouble(a_iter);
            instance.m_lastShotTime = ReadDouble(a_iter);
            instance.m_currentLifeLevels = ReadFloat(a_iter);
            instance.m_inventoryPos = ReadByte(a_iter);
            instance.m_startLifeLevels = ReadFloat(a_iter);
            ReadObjectCaps(instance.m_currentAccumulatedCaps, a_iter);

            // The shot direction is not in the stream; it is reset to zero for every loaded
            // player.
            Vector vector = instance.m_shotDirection;
            vector.m_x = 0f;
            vector.m_y = 0f;
            vector.m_z = 0f;
        }
    }

    internal static void ReadGems(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // The gem count is stored on the storage first and then bounds the loop; each gem is an
        // int, a position vector and a removal time.
        a_storage.m_gemCnt = ReadByte(a_iter);
        for (int index = 0; index < a_storage.m_gemCnt; index++)
        {
            a_storage.m_gems[index] = ReadInt(a_iter);
            ReadVector(a_storage.m_gemPos[index], a_iter);
            a_storage.m_gemsRemoveTime[index] = ReadDouble(a_iter);
        }
        // These two bytes follow the gem list whatever its length, so they are read even when the
        // count is zero.
        a_storage.m_gemDef = ReadByte(a_iter);
        a_storage.m_gemsToEndLevel = ReadByte(a_iter);
    }

    internal static void ReadObjectCapsLinks(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // Each link is three bytes: next link, link id, caps id.
        a_storage.m_upperObjectCapsMemoryPos = ReadByte(a_iter);
        for (int index = 0; index < a_storage.m_upperObjectCapsMemoryPos; index++)
        {
            ObjectCapsLinkInstance instance = a_storage.m_objectCaps[index];
            instance.m_nextLinkInstance = ReadByte(a_iter);
            instance.m_linkId = ReadByte(a_iter);
            instance.m_objectCapsId = ReadByte(a_iter);
        }
    }

    internal static void ReadGameState(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // Must mirror the section order of WriteGameState; each call leaves the cursor where the
        // next section begins.
        ReadObjectInstances(a_storage, a_iter);
        ReadPlayers(a_storage, a_iter);
        ReadGems(a_storage, a_iter);
        ReadObjectCapsLinks(a_storage, a_iter);
        a_storage.m_randSeed1 = ReadInt(a_iter);
        a_storage.m_randSeed2 = ReadInt(a_iter);
        a_storage.m_currentTime = ReadDouble(a_iter);
        a_storage.m_gameStateFlags = ReadInt(a_iter);
    }

    internal static void ReadTileMap(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // Width and height are consumed and ignored; the grid is always read as 63 × 63, matching
        // WriteTileMap.
        ReadInt(a_iter);
        ReadInt(a_iter);
        for (int y = 0; y < 63; y++)
        {
            for (int x = 0; x < 63; x++)
            {
                Tile tile = GetTile(a_storage, x, y);
                // The byte is cast to sbyte, so 255 in the stream becomes -1.
                tile.m_tileNo = (sbyte) ReadByte(a_iter);
            }
        }
    }

    internal static void ReadBonuses(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // Bonus definitions are a count byte followed by two bytes each: bonus id, then player id.
        byte upperBonusDefMemoryPos = ReadByte(a_iter);
        a_storage.m_upperBonusDefMemoryPos = upperBonusDefMemoryPos;
        int bonusCount = upperBonusDefMemoryPos;
        for (int index = 0; index < bonusCount; index++)
        {
            BonusDefinition bonus = a_storage.m_bonuses[index];
            bonus.m_bonusId = ReadByte(a_iter);
            bonus.m_playerId = ReadByte(a_iter);
        }
    }

    internal static void ReadObjectCapsDefs(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // A count byte, then one full ObjectCaps block per definition in slot order.
        a_storage.m_upperObjectCapsDefsMemoryPos = ReadByte(a_iter);
        for (int index = 0; index < a_storage.m_upperObjectCapsDefsMemoryPos; index++)
        {
            ReadObjectCaps(a_storage.m_objectCapsDefs[index], a_iter);
        }
    }

    internal static void ReadObjectDefinitions(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        byte upperObjectDefinitionMemoryPos = ReadByte(a_iter);
        a_storage.m_upperObjectDefinitionMemoryPos = upperObjectDefinitionMemoryPos;
        int definitionCount = upperObjectDefinitionMemoryPos;
        for (int index = 0; index < definitionCount; index++)
        {
            ObjectDefinition definition = a_storage.m_objectDefinitions[index];
            ReadVector(definition.m_collissionBox, a_iter);
            definition.m_defId = ReadByte(a_iter);
            definition.m_interactionRadius = ReadFloat(a_iter);
            definition.m_interactionRadius2 = ReadFloat(a_iter);
            definition.m_name = ReadInt(a_iter);
            definition.m_objectCapsLinkInstance = ReadByte(a_iter);
            definition.m_extendedTypeId = ReadByte(a_iter);
            definition.m_flags = ReadInt(a_iter);

            // The count byte before each id list decides how many entries are read;
            // WriteObjectDefinitions writes 3 for both lists, so the arrays need at least three
            // slots.
            int bonusCount = ReadByte(a_iter);
            for (int i = 0; i < bonusCount; i++)
            {
                definition.m_possibleBonusIdToLeave[i] = ReadByte(a_iter);
            }

            int dropCount = ReadByte(a_iter);
            for (int i = 0; i < dropCount; i++)
            {
                definition.m_dropObjectIds[i] = ReadByte(a_iter);
            }

            definition.m_startLifeLevels = ReadFloat(a_iter);
            definition.m_numberOfBonusIdsInList = ReadByte(a_iter);
            definition.m_numberOfDropObjects = ReadByte(a_iter);
            definition.m_startBehaviourPattern = ReadByte(a_iter);
        }
    }

    internal static void ReadShipTypes(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // Field order mirrors WriteShipTypes: caps link, name, start life, type id, collision box.
        byte upperShipTypesMemoryPos = ReadByte(a_iter);
        a_storage.m_upperShipTypesMemoryPos = upperShipTypesMemoryPos;
        int shipTypeCount = upperShipTypesMemoryPos;
        for (int index = 0; index < shipTypeCount; index++)
        {
            ShipType type = a_storage.m_shipTypes[index];
            type.m_objectCapsLinkInstance = ReadByte(a_iter);
            type.m_shipName = ReadInt(a_iter);
            type.m_startLifeLevels = ReadFloat(a_iter);
            type.m_shipTypeId = ReadByte(a_iter);
            ReadVector(type.m_collissionBox, a_iter);
        }
    }

    internal static void ReadStrings(PreAllocatedStorage a_storage, ByteIter a_iter)
    {
        // The pool length is a four-byte int, and the characters are copied back into the shared
        // pool from index 0, overwriting it up to that length.
        int stringMemCnt = ReadInt(a_iter);
        a_storage.m_stringMemCnt = stringMemCnt;
        for (int index = 0; index != stringMemCnt; index++)
        {
            a_storage.m_strings[index] = (sbyte) ReadByte(a_iter);
        }
    }

    /// <summary>
    /// Appends a zero-terminated name to the shared string pool and returns the offset where it
    /// starts; with the pool count at 10 and the name {'a', 'b', 0}, it writes positions 10 to 12,
    /// leaves the count at 13 and returns 10.
    /// </summary>
    internal static int AddString(sbyte[] a_name, PreAllocatedStorage a_storage)
    {
        sbyte[] strArray = a_storage.m_strings;
        int startPos = a_storage.m_stringMemCnt;
        int index = 0;
        sbyte current = a_name[0];
        // The name must contain a 0, where copying stops; an empty name stores just the
        // terminator. Equal names are appended again, each with its own offset.
        while (current != 0)
        {
            strArray[a_storage.m_stringMemCnt] = current;
            a_storage.m_stringMemCnt++;
            index++;
            current = a_name[index];
        }
        // The terminator is always added, which lets readers of the pool find the end of each
        // name.
        strArray[a_storage.m_stringMemCnt] = 0;
        a_storage.m_stringMemCnt++;
        return startPos;
    }

    /// <summary>
    /// Claims the next ship-type slot by bumping a byte counter and returns the slot index as the
    /// id: a counter of 2 gives slot 2 and leaves the counter at 3. The slot's other fields are not
    /// reset here.
    /// </summary>
    internal static byte AllocateShipType(PreAllocatedStorage a_storage)
    {
        byte upperShipTypesMemoryPos = a_storage.m_upperShipTypesMemoryPos;
        ShipType type = a_storage.m_shipTypes[upperShipTypesMemoryPos];
        // The byte cast makes a counter of 255 wrap to 0.
        upperShipTypesMemoryPos = (byte) (upperShipTypesMemoryPos + 1);
        a_storage.m_upperShipTypesMemoryPos = upperShipTypesMemoryPos;
        byte shipTypeId = (byte) (upperShipTypesMemoryPos - 1);
        type.m_shipTypeId = shipTypeId;
        return shipTypeId;
    }

    internal static ShipType GetShipType(PreAllocatedStorage a_storage, byte a_shipId)
    {
        return a_storage.m_shipTypes[a_shipId];
    }

    internal static byte CreateShipType(PreAllocatedStorage a_storage, sbyte[] a_name, float a_startLifeLevels, byte a_objectCapsId)
    {
        // Claims a slot, then fills it: the caps id is stored as the ship's caps link, the name
        // becomes an offset into the string pool, and the collision box is 32 on each axis.
        byte shipTypeId = AllocateShipType(a_storage);
        ShipType type = a_storage.m_shipTypes[shipTypeId];
        type.m_objectCapsLinkInstance = a_objectCapsId;
        type.m_shipName = AddString(a_name, a_storage);
        Vector vector = type.m_collissionBox;
        vector.m_x = 32f;
        vector.m_y = 32f;
        vector.m_z = 32f;
        type.m_startLifeLevels = a_startLifeLevels;
        return type.m_shipTypeId;
    }

    internal static byte AllocateObjectCaps(PreAllocatedStorage a_storage)
    {
        // Works like AllocateShipType, but the slot is cleared before use and its id is set after
        // the clear, so the slot ends up holding its own index.
        byte upperObjectCapsDefsMemoryPos = a_storage.m_upperObjectCapsDefsMemoryPos;
        ObjectCaps caps = a_storage.m_objectCapsDefs[upperObjectCapsDefsMemoryPos];
        upperObjectCapsDefsMemoryPos = (byte) (upperObjectCapsDefsMemoryPos + 1);
        a_storage.m_upperObjectCapsDefsMemoryPos = upperObjectCapsDefsMemoryPos;
        ClearObjectCaps(caps);
        byte capsId = (byte) (a_storage.m_upperObjectCapsDefsMemoryPos - 1);
        caps.m_capsId = capsId;
        return capsId;
    }

    internal static byte CreateObjectCapsLink(PreAllocatedStorage a_storage, byte a_capsId)
    {
        // Appends a link record that points at caps definition a_capsId with m_nextLinkInstance
        // set to 0, and returns the slot index as the link id.
        byte upperObjectCapsMemoryPos = a_storage.m_upperObjectCapsMemoryPos;
        ObjectCapsLinkInstance instance = a_storage.m_objectCaps[upperObjectCapsMemoryPos];
        upperObjectCapsMemoryPos = (byte) (upperObjectCapsMemoryPos + 1);
        a_storage.m_upperObjectCapsMemoryPos = upperObjectCapsMemoryPos;
        instance.m_nextLinkInstance = 0;
        instance.m_objectCapsId = a_capsId;
        byte linkId = (byte) (a_storage.m_upperObjectCapsMemoryPos - 1);
        instance.m_linkId = linkId;
        return linkId;
    }

    internal static ObjectCapsLinkInstance GetObjectCapsLink(PreAllocatedStorage a_storage, byte a_linkId)
    {
        return a_storage.m_objectCaps[a_linkId];
    }

    internal static ObjectCaps GetObjectCaps(PreAllocatedStorage a_storage, byte a_capsId)
    {
        return a_storage.m_objectCapsDefs[a_capsId];
    }

    internal static ObjectCaps GetLinkedObjectCaps(PreAllocatedStorage a_storage, byte a_linkId)
    {
        // Two-step lookup: the link slot gives a caps id, which then indexes the caps definitions.
        return a_storage.m_objectCapsDefs[a_storage.m_objectCaps[a_linkId].m_objectCapsId];
    }

    internal static void ClearFloats(float[] a_array, int a_size)
    {
        // Zeroes the first a_size entries; the != test means a_size must lie between 0 and the
        // array length.
        for (int index = 0; index != a_size; index++)
        {
            a_array[index] = 0f;
        }
    }

    internal static void SetCapsDamage(ObjectCaps a_caps, float a_fire, float a_electric, float a_lazer, float a_lightning, float a_phasing, float a_electroMagneticImpact, float a_electroMagneticPulse, float a_custom1, float a_custom2, float a_custom3)
    {
        // All 11 entries are zeroed first, then slots 1 to 10 get the arguments in parameter
        // order; slot 0 always stays 0. The array must hold at least 11 entries.
        float[] attackDamage = a_caps.m_attackDamage;
        for (int index = 0; index < 11; index++)
        {
            attackDamage[index] = 0f;
        }
        attackDamage[1] = a_fire;
        attackDamage[2] = a_electric;
        attackDamage[3] = a_lazer;
        attackDamage[4] = a_lightning;
        attackDamage[5] = a_phasing;
        attackDamage[6] = a_electroMagneticImpact;
        attackDamage[7] = a_electroMagneticPulse;
        attackDamage[8] = a_custom1;
        attackDamage[9] = a_custom2;
        attackDamage[10] = a_custom3;
    }

    internal static void SetCapsArmorLevels(ObjectCaps a_caps, float a_fire, float a_electric, float a_lazer, float a_lightning, float a_phasing, float a_electroMagneticImpact, float a_electroMagneticPulse, float a_custom1, float a_custom2, float a_custom3)
    {
        // Same layout as SetCapsDamage: factors go into slots 1 to 10 in parameter order, and slot
        // 0 stays 0.
        float[] armorFactors = a_caps.m_armorFactors;
        for (int index = 0; index < 11; index++)
        {
            armorFactors[index] = 0f;
        }
        armorFactors[1] = a_fire;
        armorFactors[2] = a_electric;
        armorFactors[3] = a_lazer;
        armorFactors[4] = a_lightning;
        armorFactors[5] = a_phasing;
        armorFactors[6] = a_electroMagneticImpact;
        armorFactors[7] = a_electroMagneticPulse;
        armorFactors[8] = a_custom1;
        armorFactors[9] = a_custom2;
        armorFactors[10] = a_custom3;
    }
}
