/*
 * Game logic over one shared PreAllocatedStorage: gem respawning, per-tile object lists, player
 * movement with collision and push tiles, shooting, inventory use, plus copy helpers and a small
 * key=value text parser. UpdateObjects updates every instance slot, then the gems, then resets
 * each slot's next link. ClearTileObjectLists and LinkObjectsToTiles rebuild the tile lists:
 * m_tileMap heads and m_nextObjectInstance links form singly linked lists ended by id 0, which
 * BlockedByObjects and ToggleAllObjectsSelectionAtTile walk. MovePlayer reads elapsed time from
 * m_lastPlayerUpdateTime, which RegeneratePlayerLife overwrites, and player flag bit 2 passes
 * between LimitPlayerSpeed, MovePlayer and UpdatePlayerMovement. The parsing helpers walk
 * CR-separated, NUL-terminated text through raw sbyte pointers.
 */
using BackEndXNA;

static partial class Module1
{
    /// <summary>
    /// Respawns gems in empty slots and finds the live gem nearest player 1. m_gems, m_gemPos and
    /// m_gemsRemoveTime are indexed in parallel by slot, and m_gems holds 0 for an empty slot or
    /// the instance id of the gem in it. The closest-direction fields are zeroed first, so they
    /// stay zero in editor mode or when no live gem exists.
    /// </summary>
    internal static void UpdateGems(PreAllocatedStorage a_storage)
    {        double t = a_storage.m_currentTime;
        // Squared distances are compared below, so this starting bound is in squared units as
        // well.
        double closestGemDist = 1E+12;
        
        a_storage.m_closestKeyDirX = 0.0f;
        a_storage.m_closestKeyDirY = 0.0f;
        a_storage.m_closestKeyDirZ = 0.0f;

        // Editor mode skips both respawning and tracking, but the direction fields have already
        // been cleared.
        if (a_storage.m_editorMode != 0)
        {
            return;
        }

        int numberOfGems = a_storage.m_gemCnt;
        int index = 0;

        if (numberOfGems != 0)
        {

            // The do-while is entered only after the zero-count check above, and its exit test
            // rereads m_gemCnt on each pass.
            do
            {
                int gemId = a_storage.m_gems[index];

                if (gemId == 0)
                {
                    // An empty slot is refilled only after more than 1000 time units have passed
                    // since its removal time. For example, a gem removed at 5000 respawns on the
                    // first update whose time is above 6000.
                    if (t - a_storage.m_gemsRemoveTime[index] > 1000.0)
                    {
                        // The allocated id is stored back into m_gems at the end of this block, so
                        // the slot counts as occupied from the next update on.
                        int id = AllocateObjectInstance(a_storage, a_storage.m_gemDef);
                        ObjectInstance gem = a_storage.m_objectInstances[id].m_objectInstance;

                        gem.m_behaviourPattern = 0;
                        gem.m_previousPattern = 0;
                        gem.m_movementPattern = 0;
                        gem.m_creationTime = 0.0;
                        gem.m_currentLifeLevels = 100.0f;
                        gem.m_nextInteractionTime = 0;
                        gem.m_lastUpdateTime = 0.0;
                        gem.m_xtraByte = 0;
                        // m_xtraInt records the slot index, which ties the gem instance back to
                        // its entries in m_gems and m_gemPos.
                        gem.m_xtraInt = index;
                        gem.m_flags = 0;
                        ResetObjectInstance(a_storage, gem);

                        // Movement is cleared before the spawn position is written. Only x and z
                        // come from m_gemPos; y keeps whatever ClearMovement left.
                        ClearMovement(gem.m_currentMovement);
                        Vector gemStartPos = a_storage.m_gemPos[index];
                        MovementValues movement = gem.m_currentMovement;
                        Vector currentPos = movement.m_pos;
                        currentPos.m_x = gemStartPos.m_x;
                        currentPos.m_z = gemStartPos.m_z;
                        movement.m_acceleration = 0.0f;
                        a_storage.m_gems[index] = gem.m_instanceId;
                        
                    }                   
                }
                else
                {
                    // A nonzero slot whose instance id has dropped to 0 is skipped. It neither
                    // respawns here nor counts in the nearest-gem search.
                    if (a_storage.m_objectInstances[gemId].m_objectInstance.m_instanceId != 0)
                    {
                        PlayerInstance playerOne = a_storage.m_players[1];
                        Vector gemVec = a_storage.m_gemPos[index];
                        Vector playerPos = playerOne.m_currentMovement.m_pos;
                        // The distance uses the slot's stored spawn position m_gemPos, not the
                        // instance's current position.
                        double gemDist = DistanceSquared(gemVec, playerPos);

                        if (gemDist < closestGemDist)
                        {
                            closestGemDist = gemDist;
                            // The stored direction is the raw offset from player to gem and is not
                            // normalized. For example, a gem at (1000,0,600) and a player at
                            // (900,0,500) give (100,0,100).
                            a_storage.m_closestKeyDirX = gemVec.m_x - playerPos.m_x;
                            a_storage.m_closestKeyDirY = gemVec.m_y - playerOne.m_currentMovement.m_pos.m_y;
                            a_storage.m_closestKeyDirZ = gemVec.m_z - playerOne.m_currentMovement.m_pos.m_z;
                        }
                    }
                }

                ++index;

            } while (index != a_storage.m_gemCnt);
        }
    }

    /// <summary>
    /// Runs UpdateObject on every slot from 1 up to, but not including,
    /// m_upperObjectInstanceMemoryPos, then the gem logic, then resets each slot's next link. Slot
    /// 0 is never visited, because id 0 marks the end of a tile list. Tile heads in m_tileMap are
    /// not reset here; ClearTileObjectLists clears both heads and links before lists are rebuilt.
    /// </summary>
    internal static void UpdateObjects(PreAllocatedStorage a_storage)
    {
        int upperMemoryPos = a_storage.m_upperObjectInstanceMemoryPos;
        int id = 1;

        // The bound is read once before the loop, so slots at or beyond the value read at the
        // start are not updated in this pass.
        if (1 != upperMemoryPos)
        {
            do
            {
                UpdateObject(a_storage, a_storage.m_objectInstances[id].m_objectInstance);
                ++id;
            } while (id != upperMemoryPos);
        }

        UpdateGems(a_storage);

        id  = 1;

        if (1 != upperMemoryPos)
        {
            do
            {
                // Unlinking every slot lets a later tile-list build start from empty chains.
                a_storage.m_objectInstances[id].m_nextObjectInstance = 0;
                ++id;
            } while (id != upperMemoryPos);
        }
    }

    /// <summary>
    /// Resets all 63 by 63 = 3969 tile heads and the next link of every slot, slot 0 included. Call
    /// it before LinkObjectsToTiles, which appends to whatever lists it finds.
    /// </summary>
    internal static void ClearTileObjectLists(PreAllocatedStorage a_storage)
    {
        for (int i = 0; i < 3969; i++)
        {
            a_storage.m_tileMap[i].m_objectInstanceLinkId = 0;
        }

        for (int id = 0; id < a_storage.m_upperObjectInstanceMemoryPos; id++)
        {
            a_storage.m_objectInstances[id].m_nextObjectInstance = 0;
        }
    }

    /// <summary>
    /// Appends an instance id to the tail of a tile's list; negative coordinates are ignored. The
    /// list is walked to its end on every call, so the cost grows with the tile's list length. The
    /// appended id becomes the tail, so its own m_nextObjectInstance is expected to be 0 already.
    /// </summary>
    internal static void AddObjectToTile(PreAllocatedStorage a_storage, int x, int y, int a_instanceId)
    {
        int lastId;
        int index;
        
        if (x >= 0 && y >= 0)
        {
            // Both coordinates wrap modulo 63: for non-negative inputs the expression reduces to
            // (y % 63) * 63 + x % 63. For example, x=5, y=2 gives (0-0+2)*63+5 = 131, and x=64,
            // y=0 gives (-1)*63+64 = 1, the same cell as x=1.
            index = (x / -63 - y / 63 * 63 + y) * 63 + x;
            int id = a_storage.m_tileMap[index].m_objectInstanceLinkId;

            if (id != 0)
            {
                ObjectInstanceLink[] links = a_storage.m_objectInstances;

                do
                {
                    lastId = id;
                    id = links[lastId].m_nextObjectInstance;
                }
                while (id != 0);

                links[lastId].m_nextObjectInstance = a_instanceId;
            }
            else
            {
                a_storage.m_tileMap[index].m_objectInstanceLinkId = a_instanceId;
            }
        }
    }

    /// <summary>
    /// Builds the per-tile lists for every instance whose instance id is nonzero, appending in the
    /// order the slots are visited. It expects heads and links to have been cleared first, since it
    /// only appends.
    /// </summary>
    internal static void LinkObjectsToTiles(PreAllocatedStorage a_storage)
    {
        int tileX;
        int tileZ;
        int index;

        int upperMemoryPos = a_storage.m_upperObjectInstanceMemoryPos;
        int id = 1;
        
        Vector pos;

        if (1 != upperMemoryPos)
        {
            do
            {
                ObjectInstanceLink[] links = a_storage.m_objectInstances;
                ObjectInstance obj = links[id].m_objectInstance;
                int instanceId = obj.m_instanceId;

                if (instanceId != 0)
                {
                    pos = obj.m_currentMovement.m_pos;
                    // Multiplying by 0.0078125 divides by 128, the tile size used elsewhere here,
                    // and the int cast truncates toward zero. For example, x=300 gives 2.34, which
                    // is tile 2. x=-50 gives -0.39, which truncates to 0, so that object lands in
                    // tile 0 instead of being skipped.
                    tileX = (int)(pos.m_x * 0.0078125);
                    tileZ = (int)(pos.m_z * 0.0078125);

                    if (tileX >= 0 && tileZ >= 0)
                    {
                        // Uses the same modulo-63 indexing as AddObjectToTile.
                        index = (tileX / -63 - tileZ / 63 * 63 + tileZ) * 63 + tileX;
                        int linkedId = a_storage.m_tileMap[index].m_objectInstanceLinkId;

                        if (linkedId != 0)
                        {
                            ObjectInstanceLink lastLink;

                            do
                            {
                                lastLink = links[linkedId];
                                linkedId = lastLink.m_nextObjectInstance;
                            }
                            while (linkedId != 0);

                            // The tail found by the walk gets the new instance id as its next
                            // link.
                            lastLink.m_nextObjectInstance = instanceId;
                        }
                        else
                        {
                            a_storage.m_tileMap[index].m_objectInstanceLinkId = instanceId;
                        }
                    }
                }
                ++id;
            } while (id != upperMemoryPos);
        }
    }

    /// <summary>
    /// Sets bit 8 of m_gameStateFlags once life is at or below 0.2 (the float nearest 0.2, widened
    /// to double). Nothing here clears the bit.
    /// </summary>
    internal static void CheckPlayerDeath(PreAllocatedStorage a_storage, PlayerInstance a_player)
    {
        if (a_player.m_currentLifeLevels <= 0.20000000298023224)
        {
            a_storage.m_gameStateFlags = a_storage.m_gameStateFlags | 8;
        }
    }

    /// <summary>
    /// Adds regeneration rate times elapsed time while life is below both the ship type's start
    /// life and the player's own start life. The addition is not capped, so life can end above the
    /// limit: life 99, limit 100, rate 0.01 and elapsed 200 give 101. m_lastPlayerUpdateTime is
    /// updated even when no regeneration happens. MovePlayer takes its elapsed time from the same
    /// field, so calling this first in a frame leaves MovePlayer an elapsed time of zero.
    /// </summary>
    internal static void RegeneratePlayerLife(PreAllocatedStorage a_storage, PlayerInstance a_player)
    {
        double currentTime = a_storage.m_currentTime;

        if ((double)a_player.m_currentLifeLevels < (double)a_storage.m_shipTypes[a_player.m_shipTypeId].m_startLifeLevels && (double)a_player.m_currentLifeLevels < (double)a_player.m_startLifeLevels)
        {
            a_player.m_currentLifeLevels = (float)((double)(float)((double)a_player.m_currentAccumulatedCaps.m_regenlifeLevels * (double)(float)(currentTime - (double)a_player.m_lastPlayerUpdateTime)) + (double)a_player.m_currentLifeLevels);
        }

        a_player.m_lastPlayerUpdateTime = currentTime;
    }

    /// <summary>
    /// Clamps the direction-and-speed vector to the accumulated top speed by comparing squared
    /// lengths, so no square root is taken unless a clamp is needed. For example, (30,0,40) has
    /// squared length 2500; with top speed 10 (100 squared) the scale is 10/50 = 0.2, giving
    /// (6,0,8).
    /// </summary>
    internal static void LimitPlayerSpeed(PlayerInstance a_player)
    {
        Vector dir = a_player.m_currentMovement.m_directionNSpeed;
        float topSpeed = a_player.m_currentAccumulatedCaps.m_topSpeed;
        float length2 = dir.m_x * dir.m_x + dir.m_y * dir.m_y + dir.m_z * dir.m_z;

        if (length2 > topSpeed * topSpeed)
        {
            float scale = topSpeed * InverseSqrt(length2);

            dir.m_x *= scale;
            dir.m_y *= scale;
            dir.m_z *= scale;
        }
        else if (length2 < 1.0f)
        {
            a_player.m_flags = (byte)(a_player.m_flags | 2);
        }
    }

    /// <summary>
    /// Returns 1 at the first object in the tile's list whose definition has flag 512 set and whose
    /// collision box overlaps the given box; otherwise it returns 0. An overlapping object that
    /// also has flag 256 blocks only when HasKeys returns 0 for it.
    /// </summary>
    internal static int BlockedByObjects(PreAllocatedStorage a_storage, Vector pos, Vector box, int gridX, int gridY)
    {
        int id = GetTile(a_storage, gridX, gridY).m_objectInstanceLinkId;

        if (id != 0)
        {
            ObjectInstanceLink[] objInstanceLinkArr = a_storage.m_objectInstances;
            ObjectDefinition[] objDefinitionArr = a_storage.m_objectDefinitions;
            ObjectInstanceLink objInstanceLink;
            ObjectInstance objInstance;
            ObjectDefinition objDefinition;

            do
            {
                objInstanceLink = objInstanceLinkArr[id];
                objInstance = objInstanceLink.m_objectInstance;
                objDefinition = objDefinitionArr[objInstance.m_objectDefId];

                int flags = objDefinition.m_flags;

                if ((flags & 512) == 512 && BoxesOverlap(pos, box, objInstance.m_currentMovement.m_pos, objDefinition.m_collissionBox) != 0)
                {
                    if ((flags & 256) != 256)
                    {
                        return 1;
                    }

                    // The high nibble and the low nibble of m_extendedTypeId become the two
                    // HasKeys arguments; for example, 0x23 passes 2 and 3.
                    int extendedTypeId = objDefinition.m_extendedTypeId;

                    if (HasKeys(a_storage, (byte)(extendedTypeId >> 4), (byte)(extendedTypeId & 15)) == 0)
                    {
                        return 1;
                    }
                }

                id = objInstanceLink.m_nextObjectInstance;
            } while (id != 0);
        }

        return 0;
    }

    /// <summary>
    /// Tests the player's box against one tile's box and, for tile numbers 2 to 5, overwrites the
    /// player's direction-and-speed. It returns 1 only when it pushed.
    /// </summary>
    internal static int ApplyPushTile(PreAllocatedStorage a_storage, Vector a_box, int a_tileX, int a_tileY, PlayerInstance a_player)
    {
        Vector tilePos = new Vector();
        Vector playerPos;
        MovementValues playerValues;
        Vector tileBox = new Vector();

        // The tile centre is (tile + 0.5) * 128, so tile 3 has its centre at 448. The tile box is
        // 128 wide in x and z and 1000 high.
        tilePos.m_x = (float)(((float)a_tileX + 0.5) * 128.0);
        tilePos.m_y = 0.0f;
        tilePos.m_z = (float)(((float)a_tileY + 0.5) * 128.0);
        tileBox.m_x = 128.0f;
        tileBox.m_y = 1000.0f;
        tileBox.m_z = 128.0f;

        float tileX = tilePos.m_x;
        float tileZ = tilePos.m_z;

        playerValues = a_player.m_currentMovement;
        playerPos = playerValues.m_pos;

        if (BoxesOverlap(playerPos, a_box, tilePos, tileBox) == 0)
        {
            return 0;
        }
        int tileType = GetTile(a_storage, a_tileX, a_tileY).m_tileNo;

        switch (tileType)
        {
            // Types 2 and 3 push along x at +100 or -100 and steer z toward the tile centre by
            // half the offset. For example, centre z 448 and player z 420 set the z speed to 14.
            // Types 4 and 5 do the same along z and steer x instead. The y component is left
            // unchanged.
            case 2:
                Vector directionRight = playerValues.m_directionNSpeed;
                directionRight.m_x = 100.0f;
                directionRight.m_z = (float)((double)tileZ - (double)playerPos.m_z) * 0.5f;
                return 1;
            case 3:
                Vector directionLeft = playerValues.m_directionNSpeed;
                directionLeft.m_x = -100.0f;
                directionLeft.m_z = (float)((double)tileZ - (double)playerPos.m_z) * 0.5f;
                return 1;
            case 4:
                Vector directionDown = playerValues.m_directionNSpeed;
                directionDown.m_z = 100.0f;
                directionDown.m_x = (float)((double)tileX - (double)playerPos.m_x) * 0.5f;
                return 1;
            case 5:
                Vector directionUp = playerValues.m_directionNSpeed;
                directionUp.m_z = -100.0f;
                directionUp.m_x = (float)((double)tileX - (double)playerPos.m_x) * 0.5f;
                return 1;
        }

        return 0;
    }

    /// <summary>
    /// Checks the 2 by 2 block of tiles whose centres surround the player. Subtracting 0.5 picks
    /// the tile whose centre is at or below the position: x=300 gives 2.34-0.5 = 1.84, tile 1, so
    /// tiles 1 and 2 (centres 192 and 320) bracket it. All four calls always run. When several
    /// tiles push, the last in the order (tX,tY), (tX+1,tY), (tX,tY+1), (tX+1,tY+1) sets the final
    /// direction.
    /// </summary>
    internal static int ApplyPushTiles(PreAllocatedStorage a_storage, PlayerInstance a_player)
    {
        Vector playerPos = a_player.m_currentMovement.m_pos;
        int tX = (int)((double)playerPos.m_x * 0.0078125 - 0.5);
        int tY = (int)((double)playerPos.m_z * 0.0078125 - 0.5);
        ShipType shipType = a_storage.m_shipTypes[a_player.m_shipTypeId];
        int wasPushed = ApplyPushTile(a_storage, shipType.m_collissionBox, tX, tY, a_player);
        int pushed = ApplyPushTile(a_storage, shipType.m_collissionBox, tX + 1, tY, a_player);
        pushed = pushed | wasPushed;
        pushed = pushed | ApplyPushTile(a_storage, shipType.m_collissionBox, tX, tY + 1, a_player);
        return ApplyPushTile(a_storage, shipType.m_collissionBox, tX + 1, tY + 1, a_player) | pushed;
    }

    /// <summary>
    /// Combines tile and object tests over the same 2 by 2 block. Bitwise | rather than || means
    /// every check runs. The result is nonzero when any CollidesWithTile call (given 1 and
    /// playerWasPushed) or any BlockedByObjects call reports a hit.
    /// </summary>
    internal static int PlayerCollides(PreAllocatedStorage a_storage, Vector a_pos, Vector a_box, int gridX, int gridY, int playerWasPushed)
    {
        int pushed = CollidesWithTile(a_storage, a_pos, a_box, gridX, gridY, 1, playerWasPushed);
        pushed = pushed | CollidesWithTile(a_storage, a_pos, a_box, gridX + 1, gridY, 1, playerWasPushed);
        pushed = pushed | CollidesWithTile(a_storage, a_pos, a_box, gridX, gridY + 1, 1, playerWasPushed);
        pushed = pushed | CollidesWithTile(a_storage, a_pos, a_box, gridX + 1, gridY + 1, 1, playerWasPushed);
        return BlockedByObjects(a_storage, a_pos, a_box, gridX, gridY + 1) | BlockedByObjects(a_storage, a_pos, a_box, gridX + 1, gridY + 1) | BlockedByObjects(a_storage, a_pos, a_box, gridX, gridY) | BlockedByObjects(a_storage, a_pos, a_box, gridX + 1, gridY) | pushed;
    }

    /// <summary>
    /// Moves the position by direction times the time elapsed since m_lastPlayerUpdateTime, keeps
    /// it inside the map, and resolves collisions by trying axis-aligned slides. Returns 0 when the
    /// position was updated. Returns 1 when the player was too slow, stayed blocked, or in editor
    /// mode moved into a collision, which is committed anyway.
    /// </summary>
    internal static int MovePlayer(PreAllocatedStorage a_storage, PlayerInstance a_player, int playerWasPushed)
    {
        Vector target = new Vector();
        float elapsed = (float)(a_storage.m_currentTime - (double)a_player.m_lastPlayerUpdateTime);

        LimitPlayerSpeed(a_player);

        // Bit 2 is set by LimitPlayerSpeed when the speed is below 1, so slow players are not
        // moved at all.
        if ((a_player.m_flags & 2) == 2)
        {
            return 1;
        }

        MovementValues movement = a_player.m_currentMovement;

        target.m_x = (float)((double)movement.m_directionNSpeed.m_x * (double)elapsed + (double)movement.m_pos.m_x);
        
        movement = a_player.m_currentMovement;

        target.m_y = (float)((double)movement.m_directionNSpeed.m_y * (double)elapsed + (double)movement.m_pos.m_y);

        movement = a_player.m_currentMovement;

        target.m_z = (float)((double)movement.m_directionNSpeed.m_z * (double)elapsed + (double)movement.m_pos.m_z);

        // Each axis that would leave the map reverts to its current value on its own, so the other
        // axes can still move. 8064 is 63 tiles of 128; y has only a lower bound.
        if (target.m_x < 0.0f || target.m_x > 8064.0)
        {
            target.m_x = a_player.m_currentMovement.m_pos.m_x;
        }
        if (target.m_y < 0.0f)
        {
            target.m_y = a_player.m_currentMovement.m_pos.m_y;
        }
        if (target.m_z < 0.0f || target.m_z > 8064.0)
        {
            target.m_z = a_player.m_currentMovement.m_pos.m_z;
        }

        ShipType shipType = a_storage.m_shipTypes[a_player.m_shipTypeId];

        // Uses the same centre-bracketing tile choice as ApplyPushTiles.
        int tX = (int)((double)target.m_x * 0.0078125 - 0.5);
        int tY = (int)((double)target.m_z * 0.0078125 - 0.5);
        int collides = PlayerCollides(a_storage, target, shipType.m_collissionBox, tX, tY, playerWasPushed);

        // Slide resolution first keeps the old x (moving in y and z), then keeps the old z (moving
        // in x and y). For example, at (500,0,500) with target (520,0,520) it tries (500,0,520),
        // then (520,0,500). If both collide, nothing changes and 1 is returned. The target y is
        // kept in both attempts.
        if (collides != 0 && a_storage.m_editorMode == 0)
        {
            float originalX = target.m_x;

            target.m_x = a_player.m_currentMovement.m_pos.m_x;
            tX = (int)((double)target.m_x * 0.0078125 - 0.5);
            tY = (int)((double)target.m_z * 0.0078125 - 0.5);
            collides = PlayerCollides(a_storage, target, shipType.m_collissionBox, tX, tY, playerWasPushed);

            if (collides == 0)
            {
                Vector pos = a_player.m_currentMovement.m_pos;

                CopyVector(pos, target);
                return 0;
            }
            else
            {
                target.m_x = originalX;
                target.m_z = a_player.m_currentMovement.m_pos.m_z;
                tX = (int)((double)target.m_x * 0.0078125 - 0.5);
                tY = (int)((double)target.m_z * 0.0078125 - 0.5);
                collides = PlayerCollides(a_storage, target, shipType.m_collissionBox, tX, tY, playerWasPushed);

                if (collides != 0)
                {
                    return 1;
                }

                Vector pos = a_player.m_currentMovement.m_pos;

                CopyVector(pos, target);
                return 0;
            }
        }
        else
        {
            // Reached when nothing collides, or in editor mode. The target is written either way,
            // and an editor-mode collision still reports 1.
            Vector pos = a_player.m_currentMovement.m_pos;

            pos.m_x = target.m_x;
            pos.m_y = target.m_y;
            pos.m_z = target.m_z;

            if (collides != 0)
            {
                return 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Copies the first a_size elements, and nothing when a_size is zero. The loop exits only when
    /// the counter equals a_size, so a_size must lie between 0 and both array lengths.
    /// </summary>
    internal static void CopyFloats(float[] a_destFloats, float[] a_floats, int a_size)
    {
        int index = 0;

        if (0 != a_size)
        {
            do
            {
                a_destFloats[index] = a_floats[index];
                ++index;
            } while (index != a_size);
        }
    }

    /// <summary>
    /// Same contract as CopyFloats, for int arrays.
    /// </summary>
    internal static void CopyInts(int[] a_destBytes, int[] a_bytes, int a_size)
    {
        int pos = 0;

        if (0 != a_size)
        {
            do
            {
                a_destBytes[pos] = a_bytes[pos];
                ++pos;
            } while (pos != a_size);
        }
    }

    /// <summary>
    /// Same contract as CopyFloats, for byte arrays.
    /// </summary>
    internal static void CopyBytes(byte[] a_destBytes, byte[] a_bytes, int a_size)
    {
        int pos = 0;
        
        if (0 != a_size)
        {
            do
            {
                a_destBytes[pos] = a_bytes[pos];
                ++pos;
            } while (pos != a_size);
        }
    }

    /// <summary>
    /// Copies the three 11-entry armor and damage arrays element by element into the destination's
    /// arrays, then the scalar fields listed. Both caps need arrays of at least 11 entries. Fields
    /// not assigned here, such as m_shotIntervalInTicks and m_simShotCount, which
    /// UpdatePlayerShooting reads, keep their destination values.
    /// </summary>
    internal static void CopyObjectCaps(ObjectCaps a_destcaps, ObjectCaps a_caps)
    {
        int index;

        int index2;

        float[] armor = a_caps.m_armorFactors;
        float[] destArmor = a_destcaps.m_armorFactors;
        index = 0;

        do
        {
            destArmor[index] = armor[index];
            ++index;
        } while (index != 11);

        float[] attack = a_caps.m_attackDamage;
        float[] destAttack = a_destcaps.m_attackDamage;
        index2 = 0;

        do
        {
            destAttack[index2] = attack[index2];
            ++index2;
        } while (index2 != 11);

        float[] collision = a_caps.m_damageStatsOnCollission;
        float[] destCollision = a_destcaps.m_damageStatsOnCollission;
        int index3 = 0;

        do
        {
            destCollision[index3] = collision[index3];
            ++index3;
        } while (index3 != 11);

        a_destcaps.m_regenlifeLevels = a_caps.m_regenlifeLevels;
        a_destcaps.m_capsId = a_caps.m_capsId;
        a_destcaps.m_nameOfCaps = a_caps.m_nameOfCaps;
        a_destcaps.m_shotTypeId = a_caps.m_shotTypeId;
        a_destcaps.m_topAcceleration = a_caps.m_topAcceleration;
        a_destcaps.m_topSpeed = a_caps.m_topSpeed;
    }

    /// <summary>
    /// Copies the acceleration, then the direction and position component by component into the
    /// destination's existing vectors, rather than assigning vector references.
    /// </summary>
    internal static void CopyMovementValues(MovementValues a_destVals, MovementValues a_vals)
    {
        a_destVals.m_acceleration = a_vals.m_acceleration;
        
        Vector destDirection;
        Vector destPos;

        Vector srcDirection = a_vals.m_directionNSpeed;
        
        destDirection = a_destVals.m_directionNSpeed;
        destDirection.m_x = srcDirection.m_x;
        destDirection.m_y = srcDirection.m_y;
        destDirection.m_z = srcDirection.m_z;

        Vector srcPos = a_vals.m_pos;

        destPos = a_destVals.m_pos;
        destPos.m_x = srcPos.m_x;
        destPos.m_y = srcPos.m_y;
        destPos.m_z = srcPos.m_z;
    }

    /// <summary>
    /// Walks the tile's list and flips bit 1 of m_flags on every object whose collision box
    /// contains the point in the x-z plane, then returns how many were flipped; a_y is tested
    /// against z. For example, a box 64 wide at x=200 accepts a_x from 168 to 232, edges included.
    /// Calling it twice with the same point restores the flags.
    /// </summary>
    internal static int ToggleAllObjectsSelectionAtTile(PreAllocatedStorage a_storage, int a_tx, int a_ty, float a_x, float a_y)
    {
        int amountOfObjectsFound = 0;
        int id = GetTile(a_storage, a_tx, a_ty).m_objectInstanceLinkId;
        Vector pos;
        
        if (id != 0)
        {
            do
            {
                ObjectInstanceLink objInstanceLink = a_storage.m_objectInstances[id];
                ObjectInstance objInstance = objInstanceLink.m_objectInstance;
                Vector objDefBox = a_storage.m_objectDefinitions[objInstance.m_objectDefId].m_collissionBox;
                float x = objDefBox.m_x * 0.5f;
                float z = objDefBox.m_z * 0.5f;

                pos = objInstance.m_currentMovement.m_pos;

                if ((double)a_x >= (double)pos.m_x - (double)x && (double)a_x <= (double)pos.m_x + (double)x && (double)a_y >= (double)pos.m_z - (double)z && (double)a_y <= (double)pos.m_z + (double)z)
                {
                    objInstance.m_flags = (byte)((uint)objInstance.m_flags ^ 1U);
                    ++amountOfObjectsFound;
                }

                id = objInstanceLink.m_nextObjectInstance;
            } while (id != 0);
        }

        return amountOfObjectsFound;
    }

    /// <summary>
    /// Consumes player 1's item at a_inventoryPos: applies a random bonus from the item's
    /// definition, frees its instance and empties the slot. Positions 16 and above, and empty slots
    /// (0), do nothing.
    /// </summary>
    internal static void UseInventoryItem(PreAllocatedStorage a_storage, int a_inventoryPos)
    {
        PlayerInstance playerOne = a_storage.m_players[1];

        if (a_inventoryPos < 16)
        {
            int objId = playerOne.m_inventory[a_inventoryPos];

            if (objId != 0)
            {
                ObjectInstance objInstance = a_storage.m_objectInstances[objId].m_objectInstance;
                ObjectDefinition objDefinition = a_storage.m_objectDefinitions[objInstance.m_objectDefId];
                byte numOfBonusIds = objDefinition.m_numberOfBonusIdsInList;

                if (numOfBonusIds > 0)
                {
                    // NextRandom, bounded by the list count, picks an entry. A picked id of 0
                    // applies no bonus, but the item is still used up.
                    int id = objDefinition.m_possibleBonusIdToLeave[NextRandom(a_storage, numOfBonusIds)];
                    
                    if(id != 0)
                    {
                        ApplyBonus(a_storage, playerOne, (byte)id);
                    }
                }

                // The instance id is set from the inventory entry before FreeObjectInstance
                // receives the instance.
                objInstance.m_instanceId = playerOne.m_inventory[a_inventoryPos];
                FreeObjectInstance(a_storage, objInstance);
                
                playerOne.m_inventory[a_inventoryPos] = 0;

                byte currentInvPos = playerOne.m_inventoryPos;

                // m_inventoryPos steps back by one and stops at 0. The emptied slot is not
                // compacted, so the other items keep their positions.
                if (currentInvPos != 0)
                {
                    playerOne.m_inventoryPos = (byte)((uint)currentInvPos - 1U);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the player's accumulated caps from the caps link id stored on the player, passing 1
    /// as the last AccumulateCaps argument, as the other callers here do.
    /// </summary>
    internal static void AccumulatePlayerCaps(PreAllocatedStorage a_storage, PlayerInstance a_player)
    {
        AccumulateCaps(a_storage, a_player.m_currentAccumulatedCaps, a_player.m_objectCapsLinkInstanceId, 1);
    }

    /// <summary>
    /// Fires a volley when bit 1 of m_flags is set, a shot type is set, and more than
    /// m_shotIntervalInTicks has passed since the last shot. Each shot gets a fresh instance of the
    /// shot definition, the player's position, and the normalized aim rotated by its index and
    /// scaled by the shot's top speed.
    /// </summary>
    internal static void UpdatePlayerShooting(PreAllocatedStorage a_storage, PlayerInstance a_player)
    {
        Vector direction = new Vector();
        
        ObjectInstance objInstance;

        int id;
        byte angle;

        ObjectCaps accumulatedCaps = a_player.m_currentAccumulatedCaps;
        byte shotId = accumulatedCaps.m_shotTypeId;

        if ((a_player.m_flags & 1) != 0 && shotId != 0 && a_storage.m_currentTime - a_player.m_lastShotTime > accumulatedCaps.m_shotIntervalInTicks)
        {
            int spreadCnt = accumulatedCaps.m_simShotCount;
            int simShotCount;

            // A shot count of 0 or below still fires one shot.
            if (spreadCnt > 0)
            {
                simShotCount = spreadCnt;
            }
            else
            {
                simShotCount = 1;
            }

            for (int index = 0; index != simShotCount; ++index)
            {
                id = AllocateObjectInstance(a_storage, shotId);

                // A failed allocation (id 0) skips that shot, so m_lastShotTime advances only when
                // at least one allocation succeeds.
                if (id != 0)
                {
                    a_player.m_lastShotTime = a_storage.m_currentTime;
                    objInstance = a_storage.m_objectInstances[id].m_objectInstance;
                    ResetObjectInstance(a_storage, objInstance);
                    AccumulateCaps(a_storage, objInstance.m_currentAccumulatedCaps, a_storage.m_objectDefinitions[shotId].m_objectCapsLinkInstance, 1);
                    CopyVector(objInstance.m_currentMovement.m_pos, a_player.m_currentMovement.m_pos);
                    CopyVector(direction, a_player.m_shotDirection);

                    double y = direction.m_y;
                    double x = direction.m_x;
                    double z = direction.m_z;
                    // Normalizes the aim vector; only x and z are rotated and scaled afterwards.
                    double inverseLength = InverseSqrt((float)(x * x + y * y + z * z));
                    float locX = (float)((double)direction.m_x * inverseLength);

                    direction.m_x = locX;
                    direction.m_y = (float)((double)direction.m_y * inverseLength);
                    float locZ = (float)((double)direction.m_z * inverseLength);

                    direction.m_z = locZ;

                    // The angle wraps as a byte: index 0 gives 255, 1 gives 63, 2 gives 127, 3
                    // gives 191, and index 4 repeats 255.
                    angle = (byte)((byte)index * 64u - 1u);
                    ObjectCaps shotCaps = objInstance.m_currentAccumulatedCaps;
                    Vector shotDirection = objInstance.m_currentMovement.m_directionNSpeed;

                    shotDirection.m_x = (float)((double)RotateX(locX, locZ, angle) * (double)shotCaps.m_topSpeed);
                    // y is the normalized aim y, neither rotated nor multiplied by the top speed.
                    shotDirection.m_y = direction.m_y;
                    shotDirection.m_z = (float)((double)RotateY(direction.m_x, direction.m_z, angle) * (double)shotCaps.m_topSpeed);

                    // For patterns 43, 53 and 63, the shot's pattern is offset by index % 10,
                    // giving each shot in a volley its own value. For example, index 12 with
                    // pattern 43 becomes 45.
                    switch (objInstance.m_behaviourPattern)
                    {
                        case 43:
                            objInstance.m_behaviourPattern = (byte)(43 + (byte)index - (byte)index / 10 * 10);
                            break;
                        case 53:
                            objInstance.m_behaviourPattern = (byte)(53 + (byte)index - (byte)index / 10 * 10);
                            break;
                        case 63:
                            objInstance.m_behaviourPattern = (byte)(63 + (byte)index - (byte)index / 10 * 10);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the player's direction-and-speed to one tenth of the offset to the target point; for
    /// example, target x 600 from x 500 gives 10. When a_calcShotDir is nonzero, the same vector
    /// also becomes the shot direction. Clearing bit 2 (mask 253) lets the next MovePlayer run,
    /// unless LimitPlayerSpeed sets the bit again.
    /// </summary>
    internal static void UpdatePlayerMovement(PlayerInstance a_actualPlayer, float a_x, float a_y, float a_z, int a_calcShotDir)
    {
        Vector actualPos;
        Vector dir;

        MovementValues actualMove = a_actualPlayer.m_currentMovement;

        actualPos = actualMove.m_pos;
        dir = actualMove.m_directionNSpeed;
        dir.m_x = (float)(((double)a_x - (double)actualPos.m_x) / 10.0);
        dir.m_y = (float)(((double)a_y - (double)actualPos.m_y) / 10.0);
        dir.m_z = (float)(((double)a_z - (double)actualPos.m_z) / 10.0);

        if (a_calcShotDir != 0)
        {
            Vector shotDirection = a_actualPlayer.m_shotDirection;

            shotDirection.m_x = dir.m_x;
            shotDirection.m_y = dir.m_y;
            shotDirection.m_z = dir.m_z;
        }
        
        a_actualPlayer.m_flags = (byte)(a_actualPlayer.m_flags & 253u);
    }

    /// <summary>
    /// Returns the line starting at *a_currentPos through *a_ptr1 and its length through *a_length,
    /// and advances *a_currentPos to the CR (13) or NUL that ends it. It returns 0 only when the
    /// line starts at NUL. The CR is not skipped, so the caller must step past it, or the next call
    /// returns an empty line at the same spot. The length is stored as sbyte, so a line longer than
    /// 127 characters wraps.
    /// </summary>
    internal static unsafe int NextLine(sbyte* a_description, int* a_currentPos, sbyte** a_ptr1, sbyte* a_length)
    {
        int curPos = *a_currentPos;
        sbyte* lineStart = a_description + curPos;

        *a_ptr1 = lineStart;

        sbyte* cursor = lineStart;
        sbyte current = *cursor;

        if (current == 0)
        {
            return 0;
        }
        
        while(current != 13)
        {
            *a_currentPos = *a_currentPos + 1;
            curPos = *a_currentPos;
            cursor = a_description + curPos;
            current = *cursor;

            if (current == 0)
            {
                break;
            }
        }

        *a_length = (sbyte)(cursor - *a_ptr1);
        
        return 1;
    }

    /// <summary>
    /// Returns 1 when the NUL-terminated key is a prefix of the a_length characters at a_ptr;
    /// offset lets a_key + offset address the matching line character as a_key advances. For
    /// example, line "speed=5" with key "speed" matches, while key "speedy" fails at '='. Line
    /// "spe" (length 3) with key "speed" stops with 'e' unread and returns 0. An empty key always
    /// matches.
    /// </summary>
    internal static unsafe int MatchesKey(sbyte* a_ptr, sbyte a_length, sbyte* a_key)
    {
        if (a_length != (sbyte)0)
        {
            sbyte keyChar;
            long offset = a_ptr - a_key;

            do
            {
                keyChar = *a_key;

                if (keyChar == 0)
                {
                    break;
                }

                if (*(a_key + offset) != keyChar)
                {
                    return 0;
                }
                
                ++a_key;
                a_length = (sbyte)((int)a_length - 1);
            }
            while (a_length != (sbyte)0);
        }

        int result;

        if (*a_key == 0)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Maps '0' to '9' onto 0 to 9 and any other character to 0. The byte subtraction wraps
    /// characters below '0' to large values, so one comparison covers both sides. For example, '7'
    /// (55) gives 7, while ' ' (32) wraps to 240 and gives 0.
    /// </summary>
    internal static byte DigitValue(sbyte a_char)
    {
        byte unsignedChar = (byte)a_char;
        byte digit = (byte)((int)unsignedChar - 48);
        byte result;
        
        if (10 > (uint)digit)
        {
            result = digit;
        }
        else
        {
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Skips to the first a_sep, CR or NUL within a_length characters and reads a number only when
    /// it stops on '=' (61), so a_sep is expected to be '='. Digits are read until NUL, CR or ')'
    /// (41), and any other character counts as digit 0: "a=12)" gives 12, and "a=1x2" gives 102.
    /// The sum is kept as uint and truncated to byte, so "300" gives 44.
    /// </summary>
    internal static unsafe byte ParseByteValue(sbyte *a_ptr, sbyte a_length, sbyte a_sep)
    {
        sbyte valueChar;
        sbyte keyChar;
        uint id = 0;

        while (a_length != (sbyte)0)
        {
            keyChar = *a_ptr;

            if (keyChar == 0 || keyChar == 13 || keyChar == a_sep)
            {
                break;
            }

            --a_length;
            ++a_ptr;
        }

        if (0 < (int) a_length && *a_ptr == 61)
        {
            ++a_ptr;
            --a_length;

            while (0 < (int) a_length)
            {
                valueChar = *a_ptr;

                if (valueChar == 0 || valueChar == 13 || valueChar == 41)
                {
                    break;
                }

                byte digit = (byte)((uint)valueChar - 48u);
                byte result;
                byte digitOrZero;

                if (10 > digit)
                {
                    digitOrZero = digit;
                }
                else
                {
                    digitOrZero = 0;
                }

                result = digitOrZero;
                
                id = id * 10u + result;
                --a_length;
                ++a_ptr;
            }

            return (byte)id;
        }

        return 0;
    }

    /// <summary>
    /// Finds the first '=' and reads a decimal after it, stopping at NUL, CR, another '=' or the
    /// end of a_length. Before '.', each digit computes result*10 + digit. After '.',
    /// extraMultiplier becomes 1 and each digit adds digit times a place value that shrinks by 0.1
    /// each time. For example, "12.34" yields 1, then 12, then 12.3, then 12.34. Non-digits, '-'
    /// included, count as digit 0, and the result is 0 when no '=' is found.
    /// </summary>
    internal static unsafe float ParseFloatValue(sbyte* a_ptr, sbyte a_length)
    {
        sbyte valueChar;
        sbyte keyChar;

        float divider = 1.0f;
        float multiplier = 1.0f;

        float result = 0.0f;
        float extraMultiplier = 10.0f;

        while (a_length != (sbyte)0)
        {
            keyChar = *a_ptr;

            if (keyChar == 0 || keyChar == 13 || keyChar == 61)
            {
                break;
            }

            --a_length;
            ++a_ptr;
        }

        if(0 < (int)a_length && *a_ptr == 61)
        {
            ++a_ptr;
            --a_length;

            while (0 < (int)a_length)
            {
                valueChar = *a_ptr;

                if (valueChar == 0 || valueChar == 13 || valueChar == 61)
                {
                    break;
                }

                if(valueChar == 46)
                {
                    extraMultiplier = 1.0f;
                    divider = 0.1f;
                    multiplier = (float)((double)multiplier * 0.10000000149011612);
                }
                else
                {
                    byte digit = (byte)((uint)valueChar - 48u);
                    byte digitOrZero;

                    if (10 > digit)
                    {
                        digitOrZero = digit;
                    }
                    else
                    {
                        digitOrZero = 0;
                    }

                    result = (float)((double)(uint)digitOrZero * (double)multiplier + (double)extraMultiplier * (double)result);
                    multiplier = (float)((double)divider * (double)multiplier);
                }

                --a_length;
                ++a_ptr;
            }

            return result;
        }

        return 0.0f;
    }

    /// <summary>
    /// Copies characters of a_input up to, but not including, its first 0, and writes no
    /// terminator, so the caller owns termination of a_out. An empty input writes nothing. a_input
    /// must contain a 0 within its length.
    /// </summary>
    internal static unsafe void CopyString(sbyte* a_out, sbyte[] a_input)
    {
        int index = 0;
        sbyte current;
        sbyte first = a_input[0];

        if (first != (sbyte)0)
        {
            current = first;

            do
            {
                a_out[index] = current;
                index = index + 1;
                current = a_input[index];
            }
            while (current != (sbyte)0);
        }
    }

    /// <summary>
    /// Adds 10 to NextRandom(a_storage, 13) and casts the sum to byte.
    /// </summary>
    internal static byte RandomNextObjectTypeId(PreAllocatedStorage a_storage)
    {
        return (byte)(NextRandom(a_storage, 13) + 10);
    }

    /// <summary>
    /// Builds a bonus record. A fresh caps entry gets neutral armor (1.0) and zero damage, plus the
    /// shot type, interval, spread and top speed from the arguments. A newly allocated player
    /// record holds it, with zero velocity, an empty 16-slot inventory and life set to
    /// a_lifeIncrease. The accumulated top speed is zeroed before AccumulateCaps applies the new
    /// caps link, then AllocateBonus registers the player's instance id and its result is returned.
    /// </summary>
    internal static byte CreateBonus(PreAllocatedStorage a_storage, byte a_shotTypeId, float a_shotTickSpeed, byte a_shotSpreadCnt, float a_lifeIncrease, float a_topSpeed)
    {
        int i;
        byte capsLinkId = CreateObjectCapsLink(a_storage, AllocateObjectCaps(a_storage));

        // The link id indexes m_objectCaps, whose m_objectCapsId indexes m_objectCapsDefs; that
        // entry holds the caps values edited below.
        ObjectCaps caps = a_storage.m_objectCapsDefs[a_storage.m_objectCaps[capsLinkId].m_objectCapsId];
        
        SetCapsArmorLevels(caps, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
        SetCapsDamage(caps, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
        SetCapsCollisionDamage(caps, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
        caps.m_nameOfCaps = 0;
        caps.m_shotTypeId = a_shotTypeId;
        caps.m_shotIntervalInTicks = a_shotTickSpeed;
        caps.m_simShotCount = a_shotSpreadCnt;
        caps.m_regenlifeLevels = 0.0f;
        caps.m_topSpeed = a_topSpeed;
        byte playerId = AllocatePlayer(a_storage);
        PlayerInstance player = a_storage.m_players[playerId];
        MovementValues movement = player.m_currentMovement;

        movement.m_acceleration = 0.0f;
        Vector direction = movement.m_directionNSpeed;
        direction.m_x = 0.0f;
        direction.m_y = 0.0f;
        direction.m_z = 0.0f;
        i = 0;

        do
        {
            player.m_inventory[i] = 0;
            ++i;
        } while (i != 16);

        player.m_objectCapsLinkInstanceId = capsLinkId;
        player.m_shipTypeId = 0;
        player.m_currentLifeLevels = a_lifeIncrease;

        ObjectCaps accumulatedCaps = player.m_currentAccumulatedCaps;

        accumulatedCaps.m_topSpeed = 0.0f;
        player.m_flags = 0;

        AccumulateCaps(a_storage, accumulatedCaps, capsLinkId, 1);

        return AllocateBonus(a_storage, player.m_instanceId);
    }

    /// <summary>
    /// Creates the same neutral caps as CreateBonus, with no shot type, no regeneration and top
    /// speed 20. It returns only the caps link id and allocates no player record.
    /// </summary>
    internal static byte CreateBonusDropCaps(PreAllocatedStorage a_storage)
    {
        byte capsLinkId = CreateObjectCapsLink(a_storage, AllocateObjectCaps(a_storage));
        ObjectCaps caps = a_storage.m_objectCapsDefs[a_storage.m_objectCaps[capsLinkId].m_objectCapsId];

        SetCapsArmorLevels(caps, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
        SetCapsDamage(caps, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
        SetCapsCollisionDamage(caps, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
        caps.m_nameOfCaps = 0;
        caps.m_shotTypeId = 0;
        caps.m_shotIntervalInTicks = 0.0;
        caps.m_regenlifeLevels = 0.0f;
        caps.m_topSpeed = 20.0f;

        return capsLinkId;
    }
}
