partial class Module1
{
    /// <summary>
    /// Deals a_obj's attack damage to other objects chained on tile (a_tx, a_ty). A neighbour is
    /// hit only when its definition has flag 16, lacks flag 8, and its collision box overlaps
    /// a_obj's. Only the neighbours lose life; a_obj's own life is not touched here, unlike in
    /// CollideWithObjectsOnTile. UpdateAttacks calls this for a 2 x 2 block of tiles, so neighbours
    /// on all four tiles can be hit in one update.
    /// </summary>
    internal static void DamageObjectsOnTile(BackEndXNA.PreAllocatedStorage a_storage, int a_tx, int a_ty, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        // The tile holds the head id of its object chain; the chain itself runs through
        // m_objectInstances via m_nextObjectInstance.
        int currentObjectInstanceLinkInstanceId = GetTile(a_storage, a_tx, a_ty).m_objectInstanceLinkId;

        // Id 0 ends a chain, so an empty tile skips the do-while, which would otherwise process
        // slot 0.
        if (currentObjectInstanceLinkInstanceId != 0)
        {
            do {
                BackEndXNA.ObjectInstanceLink l_link = a_storage.m_objectInstances[currentObjectInstanceLinkInstanceId];
                // Link ids and instance ids are compared directly; this is how the attacker skips
                // itself when it is chained on this tile.
                if (currentObjectInstanceLinkInstanceId != a_obj.m_instanceId)
                {
                    int l_levelFlags;
                    BackEndXNA.ObjectDefinition l_objDef;
                    BackEndXNA.ObjectInstance l_curObj = l_link.m_objectInstance;
                    l_objDef = a_storage.m_objectDefinitions[l_curObj.m_objectDefId];
                    l_levelFlags = l_objDef.m_flags;
                    // Definitions with flag 8 are never damaged through the tile scan, whatever
                    // their other flags are.
                    if ((l_levelFlags & 8) == 0)
                    {
                        if ((l_levelFlags & 16) == 16)
                        {
                            if (BoxesOverlap(a_obj.m_currentMovement.m_pos, a_objDef.m_collissionBox, l_curObj.m_currentMovement.m_pos, l_objDef.m_collissionBox) != 0)
                            {
                                // Argument order is the victim's life, the victim's caps, then the
                                // attacker's caps. The returned value becomes the victim's new
                                // life, with no clamping here.
                                l_curObj.m_currentLifeLevels = ApplyAttackDamage(a_storage, l_curObj.m_currentLifeLevels, l_curObj.m_currentAccumulatedCaps, a_obj.m_currentAccumulatedCaps);
                            }
                        }
                    }
                }
                // The next id is taken from the current link; reaching 0 ends the walk.
                currentObjectInstanceLinkInstanceId = l_link.m_nextObjectInstance;
            }
            while (currentObjectInstanceLinkInstanceId != 0);
        }
    }

    /// <summary>
    /// Two-way contact damage between a_obj and the other objects chained on tile (a_tx, a_ty). A
    /// neighbour takes part only if its definition lacks flags 8 and 1024, has flag 16, and its box
    /// overlaps a_obj's. Then each side loses life through ApplyCollisionDamage, using the other
    /// side's caps. UpdateCollisionsAndRegeneration calls this for four tiles, so a_obj can take
    /// damage from several neighbours in one update.
    /// </summary>
    internal static void CollideWithObjectsOnTile(BackEndXNA.PreAllocatedStorage a_storage, int a_tx, int a_ty, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        int currentObjectInstanceLinkInstanceId = GetTile(a_storage, a_tx, a_ty).m_objectInstanceLinkId;

        if (currentObjectInstanceLinkInstanceId != 0)
        {
            do {
                BackEndXNA.ObjectInstanceLink l_link = a_storage.m_objectInstances[currentObjectInstanceLinkInstanceId];
                if (currentObjectInstanceLinkInstanceId != a_obj.m_instanceId)
                {
                    int l_levelFlags;
                    BackEndXNA.ObjectDefinition l_objDef;
                    BackEndXNA.ObjectInstance l_curObj = l_link.m_objectInstance;
                    l_objDef = a_storage.m_objectDefinitions[l_curObj.m_objectDefId];
                    l_levelFlags = l_objDef.m_flags;
                    if ((l_levelFlags & 8) == 0)
                    {
                        // Flag 1024 exempts a definition from contact damage here, while
                        // DamageObjectsOnTile does not test this bit and can still hit it.
                        if ((l_levelFlags & 1024) != 1024)
                        {
                            if ((l_levelFlags & 16) == 16)
                            {
                                if (BoxesOverlap(a_obj.m_currentMovement.m_pos, a_objDef.m_collissionBox, l_curObj.m_currentMovement.m_pos, l_objDef.m_collissionBox) != 0)
                                {
                                    // The neighbour's caps are held in a local because both calls
                                    // below need them: once as the neighbour's own caps, and once
                                    // as the damage source for a_obj.
                                    BackEndXNA.ObjectCaps l_objCaps = l_curObj.m_currentAccumulatedCaps;
                                    // Neither result feeds the other call: the neighbour's new
                                    // life is not read when a_obj's new life is computed.
                                    l_curObj.m_currentLifeLevels = ApplyCollisionDamage(a_storage, l_curObj.m_currentLifeLevels, l_objCaps, a_obj.m_currentAccumulatedCaps);
                                    a_obj.m_currentLifeLevels = ApplyCollisionDamage(a_storage, a_obj.m_currentLifeLevels, a_obj.m_currentAccumulatedCaps, l_objCaps);
                                }
                            }
                        }
                    }
                }
                currentObjectInstanceLinkInstanceId = l_link.m_nextObjectInstance;
            }
            while (currentObjectInstanceLinkInstanceId != 0);
        }
    }

    /// <summary>
    /// Stores a_lifeLevels into the player's life, clamped to 0..m_startLifeLevels; a null player
    /// is ignored. With a start of 100, an input of 130 gives 100, 40 gives 40, and -5 gives 0. A
    /// NaN value fails the &gt; 0 test and is stored as 0. Every player life change in this file
    /// goes through here, so these routes never push player life above its start value or below 0.
    /// </summary>
    internal static void SetPlayerLife(BackEndXNA.PlayerInstance a_player, float a_lifeLevels)
    {
        if (a_player != null)
        {
            float l_playerLife;
            if (a_lifeLevels > 0.0f)
            {
                if (a_lifeLevels < a_player.m_startLifeLevels)
                {
                    l_playerLife = a_lifeLevels;
                }
                else
                {
                    l_playerLife = a_player.m_startLifeLevels;
                }
            }
            else
            {
                l_playerLife = 0.0f;
            }
            a_player.m_currentLifeLevels = l_playerLife;
        }
    }

    /// <summary>
    /// Per-object contact and regeneration step, run by UpdateObject after UpdateAttacks. Flag 16
    /// makes the object trade collision damage with player 1. Flag 32 makes it trade collision
    /// damage with objects on the tile holding it and on the tiles at +1 in x, +1 in z, and both.
    /// Afterwards, the caps' m_regenlifeLevels adjusts life: a positive value heals only while life
    /// is below the definition's start value, and a negative value drains only while life is at or
    /// above 0.
    /// </summary>
    internal static void UpdateCollisionsAndRegeneration(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        BackEndXNA.PlayerInstance l_player;
        BackEndXNA.ObjectCaps l_currentObjectCaps;
        int l_objFlags = a_objDef.m_flags;

        if ((l_objFlags & 16) == 16)
        {
            // Only player 1 is tested for contact; the other player slots are not checked.
            l_player = a_storage.m_players[1];

            // The player's box comes from its ship type, so changing m_shipTypeId changes the
            // player's hit box.
            if (BoxesOverlap(l_player.m_currentMovement.m_pos, a_storage.m_shipTypes[l_player.m_shipTypeId].m_collissionBox, a_obj.m_currentMovement.m_pos, a_objDef.m_collissionBox) != 0)
            {
                // The player's damaged life goes through SetPlayerLife and so is clamped to
                // 0..m_startLifeLevels.
                Module1.SetPlayerLife(l_player, ApplyCollisionDamage(a_storage, l_player.m_currentLifeLevels, l_player.m_currentAccumulatedCaps, a_obj.m_currentAccumulatedCaps));

                // The object takes damage back from the player only when its own flag bit 1 or
                // game state bit 2 is set; otherwise contact hurts only the player.
                if ((a_obj.m_flags & 1) == 1 || (a_storage.m_gameStateFlags & 2) == 2)
                {
                    a_obj.m_currentLifeLevels = ApplyCollisionDamage(a_storage, a_obj.m_currentLifeLevels, a_obj.m_currentAccumulatedCaps, l_player.m_currentAccumulatedCaps);
                }
            }
        }
        if ((l_objFlags & 32) == 32)
        {
            int l_tx;
            int l_ty;
            BackEndXNA.Vector v = a_obj.m_currentMovement.m_pos;
            // World units map to tiles at 128 units per tile (0.0078125 = 1/128), truncated toward
            // zero. For example, x = 300 and z = 100 give tile (2, 0), and the four calls cover
            // (2,0), (3,0), (2,1) and (3,1).
            l_tx = (int)((double)v.m_x * 0.0078125);
            l_ty = (int)((double)v.m_z * 0.0078125);
            CollideWithObjectsOnTile(a_storage, l_tx, l_ty, a_obj, a_objDef);
            CollideWithObjectsOnTile(a_storage, l_tx + 1, l_ty, a_obj, a_objDef);
            CollideWithObjectsOnTile(a_storage, l_tx, l_ty + 1, a_obj, a_objDef);
            CollideWithObjectsOnTile(a_storage, l_tx + 1, l_ty + 1, a_obj, a_objDef);
        }
        // Healing adds the regeneration value without a clamp and then returns, skipping the drain
        // branch below. For example, start 100, life 98 and regen 5 leave life at 103.
        if ((double)a_obj.m_currentLifeLevels < (double)a_objDef.m_startLifeLevels)
        {
            l_currentObjectCaps = a_obj.m_currentAccumulatedCaps;
            if ((double)l_currentObjectCaps.m_regenlifeLevels > 0.0f)
            {
                a_obj.m_currentLifeLevels = (float)(l_currentObjectCaps.m_regenlifeLevels + a_obj.m_currentLifeLevels);
                return;
            }
        }
        // Drain: a negative regeneration value is applied while life is at or above 0, even when
        // life is already below start. Once life is negative it is no longer drained, so life 2
        // with regen -5 becomes -3 and stays there as far as this branch goes.
        if ((double)a_obj.m_currentLifeLevels >= 0.0f)
        {
            if ((double)(l_currentObjectCaps = a_obj.m_currentAccumulatedCaps).m_regenlifeLevels < 0.0f)
            {
                a_obj.m_currentLifeLevels = (float)(l_currentObjectCaps.m_regenlifeLevels + a_obj.m_currentLifeLevels);
            }
        }
    }

    /// <summary>
    /// Switches the movement pattern and returns 1 when a_newPattern differs from the current one,
    /// saving the old value in m_previousPattern. Asking for the current pattern returns 0 and
    /// leaves m_previousPattern alone, so it keeps the last different pattern. For example, pattern
    /// 3 with a request for 8 gives previous 3, pattern 8 and result 1; requesting 8 again returns
    /// 0 with previous still 3.
    /// </summary>
    internal static int SetMovementPattern(BackEndXNA.ObjectInstance a_obj, byte a_newPattern)
    {
        byte l_oldPattern = a_obj.m_movementPattern;

        if (a_newPattern != l_oldPattern)
        {
            a_obj.m_previousPattern = l_oldPattern;
            a_obj.m_movementPattern = a_newPattern;
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// The one-line behaviours from here to HoldPositionBehaviour each request a single fixed
    /// movement pattern (7, 9, 4, 3, 6) through SetMovementPattern and ignore a_storage and
    /// a_objDef.
    /// </summary>
    internal static void StraightBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        SetMovementPattern(a_obj, 7);
    }

    /// <summary>
    /// Pattern 9 is also what WanderBehaviour requests after choosing its random direction.
    /// </summary>
    internal static void ShotBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        SetMovementPattern(a_obj, 9);
    }

    internal static void FollowRightWallBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        SetMovementPattern(a_obj, 4);
    }

    internal static void FollowLeftWallBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        SetMovementPattern(a_obj, 3);
    }

    internal static void HoldPositionBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        SetMovementPattern(a_obj, 6);
    }

    /// <summary>
    /// Copies the three components into a_destVector (destination first) instead of sharing the
    /// reference. a_destVector stays its own object, so later changes to a_vector do not show
    /// through it.
    /// </summary>
    internal static void CopyVector(BackEndXNA.Vector a_destVector, BackEndXNA.Vector a_vector)
    {
        a_destVector.m_x = a_vector.m_x;
        a_destVector.m_y = a_vector.m_y;
        a_destVector.m_z = a_vector.m_z;
    }

    /// <summary>
    /// Picks a new random heading no sooner than m_nextInteractionTime, and requests pattern 9 on
    /// every call. The velocity is (CosByteAngle(a), 0, CosByteAngle(a + 64)) times the caps' top
    /// speed, with a taken from NextRandom(255), so a lies in 0..254 while seed 2 is non-negative.
    /// </summary>
    internal static void WanderBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        if (a_storage.m_currentTime >= a_obj.m_nextInteractionTime)
        {
            byte l_angle = NextRandom(a_storage, 255);
            float l_topSpeed = a_obj.m_currentAccumulatedCaps.m_topSpeed;
            BackEndXNA.Vector l_direction = a_obj.m_currentMovement.m_directionNSpeed;
            l_direction.m_x = CosByteAngle(l_angle) * l_topSpeed;
            l_direction.m_y = 0.0f;
            // The byte addition wraps, so an angle of 200 reads CosByteAngle(8) here.
            l_direction.m_z = CosByteAngle((byte)(l_angle + 64)) * l_topSpeed;
            // The next change time is stored as an int, so the sum is truncated: time 1000.7 plus
            // an xtraFloat of 2.5 gives 1003.
            a_obj.m_nextInteractionTime = (int)(a_storage.m_currentTime + a_objDef.xtraFloat);
        }
        SetMovementPattern(a_obj, 9);
    }

    /// <summary>
    /// Same effect as SetMovementPattern(a_obj, 10), without the return value.
    /// </summary>
    internal static void SetCirclePattern(BackEndXNA.ObjectInstance a_obj)
    {
        byte obj_movementPattern = a_obj.m_movementPattern;
        if (obj_movementPattern != 10)
        {
            a_obj.m_previousPattern = obj_movementPattern;
            a_obj.m_movementPattern = 10;
        }
    }

    /// <summary>
    /// Requests pattern 10 like SetCirclePattern, but on the switch into it also copies the current
    /// position into m_startPosition. Repeat calls while already in pattern 10 change nothing, so
    /// the stored position stays where the object was when it entered this pattern.
    /// </summary>
    internal static void CircleHereBehaviour(BackEndXNA.ObjectInstance a_obj)
    {
        byte obj_movementPattern = a_obj.m_movementPattern;
        if (obj_movementPattern != 10)
        {
            a_obj.m_previousPattern = obj_movementPattern;
            a_obj.m_movementPattern = 10;
            BackEndXNA.Vector l_vectorToCopyFrom = a_obj.m_currentMovement.m_pos;
            BackEndXNA.Vector l_vectorToCopyTo = a_obj.m_startPosition;
            l_vectorToCopyTo.m_x = l_vectorToCopyFrom.m_x;
            l_vectorToCopyTo.m_y = l_vectorToCopyFrom.m_y;
            l_vectorToCopyTo.m_z = l_vectorToCopyFrom.m_z;
        }
    }

    /// <summary>
    /// Requests pattern 8 directly; unlike ChaseWhenNearBehaviour and HoldOrChaseBehaviour, it does
    /// not call StoreStartMovement on the switch.
    /// </summary>
    internal static void ChaseBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        byte obj_movementPattern = a_obj.m_movementPattern;
        if (obj_movementPattern != 8)
        {
            a_obj.m_previousPattern = obj_movementPattern;
            a_obj.m_movementPattern = 8;
        }
    }

    /// <summary>
    /// Requests pattern 5, the same pattern the flee-when-weak and flee-when-close branches use.
    /// </summary>
    internal static void FleeBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        byte obj_movementPattern = a_obj.m_movementPattern;
        if (obj_movementPattern != 5)
        {
            a_obj.m_previousPattern = obj_movementPattern;
            a_obj.m_movementPattern = 5;
        }
    }

    /// <summary>
    /// Requests pattern 10 without touching m_startPosition, unlike CircleHereBehaviour.
    /// </summary>
    internal static void CircleBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        SetCirclePattern(a_obj);
    }

    /// <summary>
    /// Maps an enemy type to its patrol movement pattern: types 1, 2, 3, 4, 11 and 12 select the
    /// pattern of the same number, and any other type leaves the pattern unchanged. Types 3 and 4
    /// therefore use the same patterns as FollowLeftWallBehaviour and FollowRightWallBehaviour. The
    /// switch is on a_enemyType - 1, so case 0 handles type 1.
    /// </summary>
    internal static void PatrolBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, int a_enemyType)
    {
        switch (a_enemyType - 1)
        {
            case 0:
            {
                SetMovementPattern(a_obj, 1);
                break;
            }
            case 1:
            {
                SetMovementPattern(a_obj, 2);
                break;
            }
            case 2:
            {
                SetMovementPattern(a_obj, 3);
                break;
            }
            case 3:
            {
                SetMovementPattern(a_obj, 4);
                break;
            }
            case 10:
            {
                SetMovementPattern(a_obj, 11);
                break;
            }
            case 11:
            {
                SetMovementPattern(a_obj, 12);
                break;
            }
        }
    }

    /// <summary>
    /// Chases (pattern 8) while player 1 is closer than m_interactionRadius2, and otherwise patrols
    /// for a_enemyType. Distances are compared squared to avoid a square root: with a radius of
    /// 300, the object chases while the squared distance is below 90000. StoreStartMovement runs
    /// only on the switch into pattern 8, not on every update while chasing.
    /// </summary>
    internal static void ChaseWhenNearBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, int a_enemyType)
    {
        float l_distToPlayer;
        float l_interactionRadius;

        l_distToPlayer = DistanceSquared(a_obj.m_currentMovement.m_pos, a_storage.m_players[1].m_currentMovement.m_pos);
        l_interactionRadius = a_objDef.m_interactionRadius2;
        if (l_distToPlayer < (double)l_interactionRadius * l_interactionRadius)
        {
            byte obj_movementPattern = a_obj.m_movementPattern;
            if (obj_movementPattern != 8)
            {
                a_obj.m_previousPattern = obj_movementPattern;
                a_obj.m_movementPattern = 8;
                StoreStartMovement(a_obj);
            }
        }
        else
        {
            // Outside the radius, control passes to PatrolBehaviour, which moves the pattern off 8
            // for the enemy types it handles.
            Module1.PatrolBehaviour(a_storage, a_obj, a_objDef, a_enemyType);
        }
    }

    internal static void SetStraightPattern(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj)
    {
        byte obj_movementPattern = a_obj.m_movementPattern;
        if (obj_movementPattern != 7)
        {
            a_obj.m_previousPattern = obj_movementPattern;
            a_obj.m_movementPattern = 7;
        }
    }

    /// <summary>
    /// Aims only while the pattern is not yet 7. HomingShotBehaviour sets pattern 7 after aiming,
    /// so this shot picks its target once and then keeps that velocity. Behaviours 63..72 instead
    /// call HomingShotBehaviour on every update and re-aim each time.
    /// </summary>
    internal static void TargetShotBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj)
    {
        if (a_obj.m_movementPattern != 7)
        {
            HomingShotBehaviour(a_storage, a_obj);
        }
    }

    /// <summary>
    /// Points a_obj at the nearest live object whose definition id exceeds 149, has flag 16 and
    /// lacks flag 1024, then requests pattern 7. The scan covers slots 1 to
    /// m_upperObjectInstanceMemoryPos - 1 and compares squared distances; on a tie the earlier slot
    /// is kept, because the compare is strict. With no candidate the velocity is left unchanged,
    /// but the pattern is still set.
    /// </summary>
    internal static void HomingShotBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj)
    {
        BackEndXNA.ObjectInstance l_target = null;
        float l_closestDist = 0.0f;
        BackEndXNA.Vector l_pos = a_obj.m_currentMovement.m_pos;

        // Slot 0 is skipped; id 0 serves as the terminator value in the instance tables.
        for (int i = 1; i < a_storage.m_upperObjectInstanceMemoryPos; i++)
        {
            BackEndXNA.ObjectInstance l_curObj = a_storage.m_objectInstances[i].m_objectInstance;
            int l_flags = a_storage.m_objectDefinitions[l_curObj.m_objectDefId].m_flags;
            if (l_curObj.m_instanceId != 0 && l_curObj.m_objectDefId > 149 && (l_flags & 16) == 16 && (l_flags & 1024) == 0)
            {
                float l_dist = DistanceSquared(l_curObj.m_currentMovement.m_pos, l_pos);
                if (l_target == null || l_dist < l_closestDist)
                {
                    l_target = l_curObj;
                    l_closestDist = l_dist;
                }
            }
        }
        if (l_target != null)
        {
            BackEndXNA.Vector l_targetPos = l_target.m_currentMovement.m_pos;
            // The offset is scaled by top speed times InverseSqrt of the squared distance, the
            // same scaling ShootAtPlayer uses. For example, a shot at (0,0,0), a target at
            // (30,0,40) and a top speed of 5 give a squared distance of 2500. Taking
            // InverseSqrt(2500) as 1/50, the velocity is (3, 0, 4), of length 5.
            float l_speed = a_obj.m_currentAccumulatedCaps.m_topSpeed * InverseSqrt(l_closestDist);
            SetVector((l_targetPos.m_x - l_pos.m_x) * l_speed, (l_targetPos.m_y - l_pos.m_y) * l_speed, (l_targetPos.m_z - l_pos.m_z) * l_speed, a_obj.m_currentMovement.m_directionNSpeed);
        }
        SetMovementPattern(a_obj, 7);
    }

    /// <summary>
    /// Flees (pattern 5) while life is below the fixed value 175, regardless of the definition's
    /// start life. Otherwise it falls through to ChaseWhenNearBehaviour, so a healthier object
    /// chases or patrols.
    /// </summary>
    internal static void FleeWhenWeakBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, int a_enemyType)
    {
        if (a_obj.m_currentLifeLevels < 175.0f)
        {
            byte obj_movementPattern = a_obj.m_movementPattern;
            if (obj_movementPattern != 5)
            {
                a_obj.m_previousPattern = obj_movementPattern;
                a_obj.m_movementPattern = 5;
            }
        }
        else
        {
            Module1.ChaseWhenNearBehaviour(a_storage, a_obj, a_objDef, a_enemyType);
        }
    }

    /// <summary>
    /// Three distance bands around player 1. Inside 0.8 times the squared m_interactionRadius, the
    /// object holds position (pattern 6). Otherwise, inside m_interactionRadius2, it chases
    /// (pattern 8, calling StoreStartMovement on the switch). Beyond both it patrols. With an
    /// m_interactionRadius of 200, it holds within about 178.9 units, since 0.8 * 40000 = 32000.
    /// The hold test comes first, so it wins where both bands apply.
    /// </summary>
    internal static void HoldOrChaseBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, int a_enemyType)
    {
        float l_distToPlayer;
        float l_weaponInteractionRadius;
        float l_defenseInteractionRadius;

        l_distToPlayer = DistanceSquared(a_obj.m_currentMovement.m_pos, a_storage.m_players[1].m_currentMovement.m_pos);
        l_weaponInteractionRadius = a_objDef.m_interactionRadius;
        l_defenseInteractionRadius = a_objDef.m_interactionRadius2;
        if (l_distToPlayer < (l_weaponInteractionRadius * l_weaponInteractionRadius) * 0.800000011920929)
        {
            byte obj_movementPattern = a_obj.m_movementPattern;
            if (obj_movementPattern != 6)
            {
                a_obj.m_previousPattern = obj_movementPattern;
                a_obj.m_movementPattern = 6;
            }
        }
        else if (l_distToPlayer < l_defenseInteractionRadius * l_defenseInteractionRadius)
        {
            byte obj_movementPattern = a_obj.m_movementPattern;
            if (obj_movementPattern != 8)
            {
                a_obj.m_previousPattern = obj_movementPattern;
                a_obj.m_movementPattern = 8;
                StoreStartMovement(a_obj);
            }
        }
        else
        {
            Module1.PatrolBehaviour(a_storage, a_obj, a_objDef, a_enemyType);
        }
    }

    /// <summary>
    /// Adds a flee band in front of HoldOrChaseBehaviour: below 0.6 times the squared
    /// m_interactionRadius the object flees (pattern 5), and otherwise HoldOrChaseBehaviour
    /// decides. With a radius of 200, it flees within about 154.9 units and holds from there out to
    /// about 178.9. Beyond that it chases out to m_interactionRadius2 and patrols further away.
    /// </summary>
    internal static void FleeWhenCloseBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, int a_enemyType)
    {
        float l_distToPlayer;
        float l_weaponInteractionRadius;

        l_distToPlayer = DistanceSquared(a_obj.m_currentMovement.m_pos, a_storage.m_players[1].m_currentMovement.m_pos);
        l_weaponInteractionRadius = a_objDef.m_interactionRadius;
        if (l_distToPlayer < (l_weaponInteractionRadius *  l_weaponInteractionRadius) * 0.6000000238418579)
        {
            byte obj_movementPattern = a_obj.m_movementPattern;
            if (obj_movementPattern != 5)
            {
                a_obj.m_previousPattern = obj_movementPattern;
                a_obj.m_movementPattern = 5;
            }
        }
        else
        {
            Module1.HoldOrChaseBehaviour(a_storage, a_obj, a_objDef, a_enemyType);
        }
    }

    /// <summary>
    /// Runs the object's behaviour pattern, which picks its movement pattern. Behaviour numbers are
    /// 1-based, since the switch is on m_behaviourPattern - 1. Behaviours 1..20 are the patrol,
    /// chase-when-near, flee-when-weak, hold-or-chase and flee-when-close families, in pairs for
    /// enemy types 1/2 and then 3/4. Behaviours 21..32 each map to a single behaviour, 33..42
    /// repeat the families for types 11/12, 43..52 go straight, 53..62 aim once, and 63..72 home on
    /// every update. Any other number does nothing.
    /// </summary>
    internal static void UpdateBehaviour(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        // Behaviour 0 means unset: the definition's start behaviour is copied in and
        // m_previousPattern is cleared on the first update. If the definition's start value is
        // also 0, this repeats on each update and the switch finds no case.
        if (a_obj.m_behaviourPattern == 0)
        {
            a_obj.m_previousPattern = 0;
            a_obj.m_behaviourPattern = a_objDef.m_startBehaviourPattern;
        }
        switch (a_obj.m_behaviourPattern - 1)
        {
            case 0:
                PatrolBehaviour(a_storage, a_obj, a_objDef, 1);
                return;
            case 1:
                PatrolBehaviour(a_storage, a_obj, a_objDef, 2);
                return;
            case 2:
                ChaseWhenNearBehaviour(a_storage, a_obj, a_objDef, 1);
                return;
            case 3:
                ChaseWhenNearBehaviour(a_storage, a_obj, a_objDef, 2);
                return;
            case 4:
                FleeWhenWeakBehaviour(a_storage, a_obj, a_objDef, 1);
                return;
            case 5:
                FleeWhenWeakBehaviour(a_storage, a_obj, a_objDef, 2);
                return;
            case 6:
                HoldOrChaseBehaviour(a_storage, a_obj, a_objDef, 1);
                return;
            case 7:
                HoldOrChaseBehaviour(a_storage, a_obj, a_objDef, 2);
                return;
            case 8:
                FleeWhenCloseBehaviour(a_storage, a_obj, a_objDef, 1);
                return;
            case 9:
                FleeWhenCloseBehaviour(a_storage, a_obj, a_objDef, 2);
                return;
            case 10:
                PatrolBehaviour(a_storage, a_obj, a_objDef, 3);
                return;
            case 11:
                PatrolBehaviour(a_storage, a_obj, a_objDef, 4);
                return;
            case 12:
                ChaseWhenNearBehaviour(a_storage, a_obj, a_objDef, 3);
                return;
            case 13:
                ChaseWhenNearBehaviour(a_storage, a_obj, a_objDef, 4);
                return;
            case 14:
                FleeWhenWeakBehaviour(a_storage, a_obj, a_objDef, 3);
                return;
            case 15:
                FleeWhenWeakBehaviour(a_storage, a_obj, a_objDef, 4);
                return;
            case 16:
                HoldOrChaseBehaviour(a_storage, a_obj, a_objDef, 3);
                return;
            case 17:
                HoldOrChaseBehaviour(a_storage, a_obj, a_objDef, 4);
                return;
            case 18:
                FleeWhenCloseBehaviour(a_storage, a_obj, a_objDef, 3);
                return;
            case 19:
                FleeWhenCloseBehaviour(a_storage, a_obj, a_objDef, 4);
                return;
            case 20:
                StraightBehaviour(a_storage, a_obj, a_objDef);
                return;
            case 21:
                ShotBehaviour(a_storage, a_obj, a_objDef);
                return;
            // Behaviours 23 and 24 leave the movement pattern as it is.
            case 22:
            case 23:
                return;
            case 24:
                FollowLeftWallBehaviour(a_storage, a_obj, a_objDef);
                return;
            case 25:
                FollowRightWallBehaviour(a_storage, a_obj, a_objDef);
                return;
            case 26:
                HoldPositionBehaviour(a_storage, a_obj, a_objDef);
                return;
            case 27:
                CircleBehaviour(a_storage, a_obj, a_objDef);
                return;
            case 28:
                CircleHereBehaviour(a_obj);
                return;
            case 29:
                ChaseBehaviour(a_storage, a_obj, a_objDef);
                return;
            case 30:
                WanderBehaviour(a_storage, a_obj, a_objDef);
                return;
            case 31:
                FleeBehaviour(a_storage, a_obj, a_objDef);
                return;
            case 32:
                PatrolBehaviour(a_storage, a_obj, a_objDef, 11);
                return;
            case 33:
                PatrolBehaviour(a_storage, a_obj, a_objDef, 12);
                return;
            case 34:
                ChaseWhenNearBehaviour(a_storage, a_obj, a_objDef, 11);
                return;
            case 35:
                ChaseWhenNearBehaviour(a_storage, a_obj, a_objDef, 12);
                return;
            case 36:
                FleeWhenWeakBehaviour(a_storage, a_obj, a_objDef, 11);
                return;
            case 37:
                FleeWhenWeakBehaviour(a_storage, a_obj, a_objDef, 12);
                return;
            case 38:
                HoldOrChaseBehaviour(a_storage, a_obj, a_objDef, 11);
                return;
            case 39:
                HoldOrChaseBehaviour(a_storage, a_obj, a_objDef, 12);
                return;
            case 40:
                FleeWhenCloseBehaviour(a_storage, a_obj, a_objDef, 11);
                return;
            case 41:
                FleeWhenCloseBehaviour(a_storage, a_obj, a_objDef, 12);
                return;
            // Behaviours 43 to 52 all set pattern 7 without aiming; they do not change the
            // velocity.
            case 42:
            case 43:
            case 44:
            case 45:
            case 46:
            case 47:
            case 48:
            case 49:
            case 50:
            case 51:
                SetStraightPattern(a_storage, a_obj);
                return;
            // Behaviours 53 to 62 aim at the nearest target once and then fly straight; see
            // TargetShotBehaviour.
            case 52:
            case 53:
            case 54:
            case 55:
            case 56:
            case 57:
            case 58:
            case 59:
            case 60:
            case 61:
                TargetShotBehaviour(a_storage, a_obj);
                return;
            // Behaviours 63 to 72 re-aim at the nearest target on every update.
            case 62:
            case 63:
            case 64:
            case 65:
            case 66:
            case 67:
            case 68:
            case 69:
            case 70:
            case 71:
                HomingShotBehaviour(a_storage, a_obj);
                return;
        }
    }

    /// <summary>
    /// Returns a pseudo-random byte below a_maxNumber from two int seeds. Each seed becomes its top
    /// 16 bits (arithmetic shift) plus its low 16 bits times a fixed multiplier, and both seeds
    /// advance on every call. Only seed 2 decides the result, because l_newSeed1 * 0x10000 is a
    /// multiple of 256 and the byte cast drops it. For example, seed 2 = 0x00020003 gives 2 + 3 *
    /// 18000 = 54002, and 54002 % 255 = 197. A non-negative seed 2 stays non-negative, since 32767
    /// + 65535 * 18000 fits in an int; the result then lies in 0..a_maxNumber-1. An a_maxNumber of
    /// 0 throws DivideByZeroException.
    /// </summary>
    internal static byte NextRandom(BackEndXNA.PreAllocatedStorage a_storage, byte a_maxNumber)
    {
        int rand1;
        int rand2;
        int l_newSeed1;

        rand1 = a_storage.m_randSeed1;
        l_newSeed1 = (rand1 >> 0x10) + (rand1 & 0xFFFF) * 36969;
        a_storage.m_randSeed1 = l_newSeed1;
        rand2 = a_storage.m_randSeed2;
        rand1 = (rand2 >> 0x10) + (rand2 & 0xFFFF) * 18000;
        a_storage.m_randSeed2 = rand1;
        return (byte)((rand1 % a_maxNumber) + (l_newSeed1 * 0x10000));
    }

    /// <summary>
    /// Bump allocator for bonus slots. It takes the slot at m_upperBonusDefMemoryPos, advances that
    /// position by one, and stamps the slot with its own index as m_bonusId and with a_playerId.
    /// The returned id is the old position: with the position at 5, the bonus gets id 5 and the
    /// next call starts at 6. Slots are not handed back here.
    /// </summary>
    internal static byte AllocateBonus(BackEndXNA.PreAllocatedStorage a_storage, byte a_playerId)
    {
        BackEndXNA.BonusDefinition l_bonus;
        byte upperBonusDefMemoryPos;
        byte l_newBonusDefMemoryPos;

        upperBonusDefMemoryPos = a_storage.m_upperBonusDefMemoryPos;
        l_bonus = a_storage.m_bonuses[upperBonusDefMemoryPos];
        l_newBonusDefMemoryPos = (byte)(upperBonusDefMemoryPos + 1);
        a_storage.m_upperBonusDefMemoryPos = l_newBonusDefMemoryPos;
        l_bonus.m_bonusId = (byte)(l_newBonusDefMemoryPos - 1);
        l_bonus.m_playerId = a_playerId;
        return l_bonus.m_bonusId;
    }

    /// <summary>
    /// A bonus id is its index in m_bonuses, as AllocateBonus assigns it.
    /// </summary>
    internal static BackEndXNA.BonusDefinition GetBonus(BackEndXNA.PreAllocatedStorage a_storage, byte a_bonusId)
    {
        return a_storage.m_bonuses[a_bonusId];
    }

    /// <summary>
    /// Copies the caps chain starting at a_capsToAdd onto the tail of the chain starting at
    /// a_capsToAddTo. Each source node, the head included, gets a fresh link from
    /// CreateObjectCapsLink with the same m_objectCapsId, and the source chain is only read. A node
    /// whose allocation fails is skipped and the walk goes on. For example, target 3 -&gt; 7 and
    /// source 5 -&gt; 9 holding caps ids A and B give 3 -&gt; 7 -&gt; n1 -&gt; n2, with n1 holding
    /// A and n2 holding B. A source id of 0 appends nothing.
    /// </summary>
    internal static void AppendCapsLinks(BackEndXNA.PreAllocatedStorage a_storage, byte a_capsToAddTo, byte a_capsToAdd)
    {
        BackEndXNA.ObjectCapsLinkInstance[] l_links;
        byte l_tempLinkId;
        BackEndXNA.ObjectCapsLinkInstance l_tempLinkInstance;
        BackEndXNA.ObjectCapsLinkInstance l_tempLinkToAdd;

        l_links = a_storage.m_objectCaps;
        l_tempLinkInstance = l_links[a_capsToAddTo];
        l_tempLinkToAdd = l_links[a_capsToAdd];

        // Walk to the last link of the target chain; new links are appended after it.
        l_tempLinkId = l_tempLinkInstance.m_nextLinkInstance;
        if (l_tempLinkId != 0)
        {
            do
            {
                l_tempLinkInstance = l_links[l_tempLinkId];
                l_tempLinkId = l_tempLinkInstance.m_nextLinkInstance;
            }
            while (l_tempLinkId != 0);
        }
        if (a_capsToAdd != 0)
        {
            do
            {
                // The id AllocateObjectCaps returns is only tested against 0; the new link itself
                // comes from CreateObjectCapsLink.
                if (AllocateObjectCaps(a_storage) != 0)
                {
                    l_tempLinkId = CreateObjectCapsLink(a_storage, l_tempLinkToAdd.m_objectCapsId);
                    if (l_tempLinkId != 0)
                    {
                        l_tempLinkInstance.m_nextLinkInstance = l_tempLinkId;
                        l_tempLinkInstance = a_storage.m_objectCaps[l_tempLinkId];
                        // Each new link becomes the tail and is explicitly terminated, so the
                        // chain ends at 0 after every append.
                        l_tempLinkInstance.m_nextLinkInstance  = 0;
                    }
                }
                // Advance along the source chain; its last node has a next id of 0, which stops
                // the loop.
                l_tempLinkId = l_tempLinkToAdd.m_nextLinkInstance;
                if (l_tempLinkId != 0)
                {
                    l_tempLinkToAdd = l_links[l_tempLinkId];
                }
            }
            while (l_tempLinkId != 0);
        }
    }

    /// <summary>
    /// Grants bonus a_bonusId to a_player by copying from the player slot the bonus points at: that
    /// template's ship type if non-zero, its life added to a_player's, and its caps chain appended
    /// to a_player's chain. Life is clamped through SetPlayerLife using a_player's own start life,
    /// so start 100, life 60 and template life 50 give 100. AccumulateCaps is called after the
    /// append with a_player's chain head, so the chain it receives already holds the added links.
    /// </summary>
    internal static void ApplyBonus(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.PlayerInstance a_player, byte a_bonusId)
    {
        BackEndXNA.PlayerInstance l_bonusesPlayer;
        byte l_curShipTypeId;

        l_bonusesPlayer = a_storage.m_players[a_storage.m_bonuses[a_bonusId].m_playerId];

        l_curShipTypeId = l_bonusesPlayer.m_shipTypeId;
        // A template ship type of 0 keeps a_player's current ship.
        if (l_curShipTypeId != 0)
        {
            a_player.m_shipTypeId = l_curShipTypeId;
        }

        Module1.SetPlayerLife(a_player, (l_bonusesPlayer.m_currentLifeLevels + a_player.m_currentLifeLevels));

        Module1.AppendCapsLinks(a_storage, a_player.m_objectCapsLinkInstanceId, l_bonusesPlayer.m_objectCapsLinkInstanceId);
        AccumulateCaps(a_storage, a_player.m_currentAccumulatedCaps, a_player.m_objectCapsLinkInstanceId, 0);
    }

    /// <summary>
    /// Puts an object instance id into the first zero slot of the player's 16-entry inventory and
    /// returns 1. It returns 0 when m_inventoryPos is already 16 or more, or when all 16 slots are
    /// taken. m_inventoryPos is only counted up here, while the slot itself is found by scanning,
    /// so a slot that holds 0 again is reused before later ones. CheckDeath treats a non-zero
    /// result as the object having been taken.
    /// </summary>
    internal static sbyte AddToInventory(BackEndXNA.PlayerInstance a_player, int a_objInstanceId)
    {
        int l_inventoryCount;

        if (a_player.m_inventoryPos < 16)
        {
            l_inventoryCount = 0;
            int[] inventory = a_player.m_inventory;
            while (inventory[l_inventoryCount] != 0)
            {
                l_inventoryCount = l_inventoryCount + 1;
                if (l_inventoryCount == 16)
                {
                    return 0;
                }
            }
            inventory[l_inventoryCount] = a_objInstanceId;
            a_player.m_inventoryPos = (byte)(a_player.m_inventoryPos + 1);
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Returns 1 when player 1's inventory holds at least a_keyCount items whose definition's
    /// m_extendedTypeId has a_keyType in its high nibble, and 0 otherwise; nothing is consumed. All
    /// 16 slots are scanned, and zero entries are skipped. For example, key type 2 and count 4 with
    /// three matching items leave the count at 1 and return 0. A count of 0 or less returns 1
    /// whatever the inventory holds, since the scan can only lower it.
    /// </summary>
    internal static int HasKeys(BackEndXNA.PreAllocatedStorage a_storage, int a_keyType, int a_keyCount)
    {
        BackEndXNA.PlayerInstance l_player;
        int l_inventoryId;

        l_player = a_storage.m_players[1];
        int[] l_inventory = l_player.m_inventory;

        int l_inventPos = 0;
        do
        {
            l_inventoryId = l_inventory[l_inventPos];
            if (l_inventoryId != 0)
            {
                byte l_curObjExtendedTypeId;

                // Inventory entries are instance ids, so the item's type is reached through its
                // instance's definition.
                l_curObjExtendedTypeId = a_storage.m_objectDefinitions[a_storage.m_objectInstances[l_inventoryId].m_objectInstance.m_objectDefId].m_extendedTypeId;
                if ((l_curObjExtendedTypeId >> 4) == a_keyType)
                {
                    a_keyCount--;
                }
            }
            l_inventPos++;
        }
        while (l_inventPos != 16);

        return a_keyCount <= 0 ? 1 : 0;
    }

    /// <summary>
    /// Consumes matching items from player 1's inventory in slot order through UseInventoryItem. It
    /// stops once a_keyCount items have been used or after slot 15. CheckDeath calls it only after
    /// HasKeys has reported enough matching items.
    /// </summary>
    internal static void UseKeys(BackEndXNA.PreAllocatedStorage a_storage, int a_keyType, int a_keyCount)
    {
        int l_reqCount;
        int l_reqType;
        BackEndXNA.PlayerInstance l_player;
        int l_inventoryPos;
        int l_inventoryId;

        l_reqCount = a_keyCount;
        l_reqType = a_keyType;
        l_player = a_storage.m_players[1];
        l_inventoryPos = 0;

        while (true)
        {
            l_inventoryId = l_player.m_inventory[l_inventoryPos];
            if (l_inventoryId != 0)
            {
                BackEndXNA.ObjectDefinition l_objCurDef;
                byte l_curObjExtendedTypeId;
                uint l_neededObjExtendedTypeId;

                l_objCurDef = a_storage.m_objectDefinitions[a_storage.m_objectInstances[l_inventoryId].m_objectInstance.m_objectDefId];
                l_curObjExtendedTypeId = l_objCurDef.m_extendedTypeId;
                l_neededObjExtendedTypeId = (uint)(l_curObjExtendedTypeId >> 4);
                // The high nibble of m_extendedTypeId is the key type, as in HasKeys; the low
                // nibble is not used here.
                if ((byte)l_neededObjExtendedTypeId == l_reqType)
                {
                    l_reqCount -= 1;
                    UseInventoryItem(a_storage, l_inventoryPos);
                    if (l_reqCount == 0)
                    {
                        break;
                    }
                }
            }
            l_inventoryPos += 1;
            if (l_inventoryPos == 16)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Handles an object whose life has dropped to the death threshold and whose m_instanceId is
    /// still non-zero; m_lastUpdateTime is set on every call. A death can be cancelled. A
    /// key-locked definition (flag 256) survives until player 1 holds enough keys. A flag-1
    /// definition survives unless the object's flag bit 1 or game state bit 1 is set. A cancelled
    /// death restores start life and the id. Otherwise the object may grant a random bonus, spawns
    /// its drop objects at its death position, and is freed.
    /// </summary>
    internal static void CheckDeath(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        int l_objInstanceId;
        float l_currentLifeLevels;
        int l_instanceId;
        int l_defFlags;
        byte l_dropObjectId;
        int l_index;
        int l_dropObjInstanceId;
        BackEndXNA.Vector l_deathPos;
        BackEndXNA.Vector l_dropStartPosition;
        BackEndXNA.ObjectInstance l_dropObj;
        byte l_numberOfBonusIdsInList;
        byte l_bonusId;
        uint l_keyType;
        uint l_count;
        uint l_extendedTypeId;

        a_obj.m_lastUpdateTime = a_storage.m_currentTime;
        l_currentLifeLevels = a_obj.m_currentLifeLevels;
        // The threshold is 0.1 rather than 0, so a life of 0.05 already counts as dead.
        if (l_currentLifeLevels < 0.10000000149011612)
        {
            l_objInstanceId = a_obj.m_instanceId;
            if (l_objInstanceId != 0)
            {
                l_instanceId = l_objInstanceId;
                // The id is cleared while the death is handled and written back on each path that
                // revives or frees the object. The inventory path in the flag-1 branch returns
                // with it still 0.
                a_obj.m_instanceId = 0;
                if ((a_objDef.m_flags & 128) == 128)
                {
                    // Game state bit 4 is set before the key check, so it stays set even when a
                    // locked object survives below.
                    a_storage.m_gameStateFlags = a_storage.m_gameStateFlags | 0x4;
                }
                if ((a_objDef.m_flags & 256) == 256)
                {
                    l_extendedTypeId = a_objDef.m_extendedTypeId;
                    // m_extendedTypeId packs the key count in its low nibble and the key type in
                    // its high nibble, so 0x23 means three keys of type 2.
                    l_count = l_extendedTypeId & 15;
                    l_keyType = l_extendedTypeId >> 4;
                    if (HasKeys(a_storage, (int)l_keyType, (int)l_count) == 0)
                    {
                        // Without enough keys, the object returns to its start life and keeps its
                        // id, so it is updated again on the next pass.
                        a_obj.m_currentLifeLevels = a_objDef.m_startLifeLevels;
                        a_obj.m_instanceId = l_instanceId;
                        return;
                    }
                    UseKeys(a_storage, (int)l_keyType, (int)l_count);
                }
                // The id is recorded in the dead list before the flag-1 checks; each revive path
                // below takes it back off by decrementing m_deadObjectCount.
                a_storage.m_deadObjectInstanceIds[a_storage.m_deadObjectCount] = l_instanceId;
                a_storage.m_deadObjectCount = a_storage.m_deadObjectCount + 1;
                l_defFlags = a_objDef.m_flags;
                if ((l_defFlags & 1) == 1)
                {
                    // Flag-1 definitions die only when the object's own flag bit 1 or game state
                    // bit 1 is set; otherwise they are revived at start life.
                    if ((a_obj.m_flags & 1) != 1 && (a_storage.m_gameStateFlags & 1) != 1)
                    {
                        a_obj.m_currentLifeLevels = a_objDef.m_startLifeLevels;
                        a_obj.m_instanceId = l_instanceId;
                        a_storage.m_deadObjectCount = a_storage.m_deadObjectCount - 1;
                        return;
                    }
                    // An object whose definition has flags 1 and 8 goes into player 1's inventory
                    // instead of being freed. On success the method returns with the id still 0
                    // and left in the dead list. With a full inventory, the object is revived.
                    if ((l_defFlags & 8) == 8)
                    {
                        l_index = AddToInventory(a_storage.m_players[1], l_instanceId);
                        if (l_index != 0)
                        {
                            return;
                        }
                        a_obj.m_currentLifeLevels = a_objDef.m_startLifeLevels;
                        a_obj.m_instanceId = l_instanceId;
                        a_storage.m_deadObjectCount = a_storage.m_deadObjectCount - 1;
                        return;
                    }
                }
                l_numberOfBonusIdsInList = a_objDef.m_numberOfBonusIdsInList;
                if (l_numberOfBonusIdsInList > 0)
                {
                    // NextRandom(count) picks an index into the bonus list; a listed id of 0
                    // grants nothing.
                    l_bonusId = a_objDef.m_possibleBonusIdToLeave[Module1.NextRandom(a_storage, l_numberOfBonusIdsInList)];
                    if (l_bonusId != 0)
                    {
                        Module1.ApplyBonus(a_storage, a_storage.m_players[1], l_bonusId);
                    }
                }
                l_count = a_objDef.m_numberOfDropObjects;
                if (l_count > 0)
                {
                    l_index = 0;
                    if (0 != l_count)
                    {
                        do
                        {
                            // Drop entries of 0 are skipped, and a failed allocation skips that
                            // drop without stopping the loop.
                            l_dropObjectId = a_objDef.m_dropObjectIds[l_index];
                            if (l_dropObjectId != 0)
                            {
                                l_dropObjInstanceId = Module1.AllocateObjectInstance(a_storage, l_dropObjectId);
                                if (l_dropObjInstanceId != 0)
                                {
                                    l_dropObj = a_storage.m_objectInstances[l_dropObjInstanceId].m_objectInstance;
                                    Module1.ResetObjectInstance(a_storage, l_dropObj);
                                    l_deathPos = a_obj.m_currentMovement.m_pos;
                                    l_dropStartPosition = l_dropObj.m_startPosition;
                                    // The drop's start position is set to the death position, and
                                    // its current position is then copied from that, so both begin
                                    // where the object died.
                                    l_dropStartPosition.m_x = l_deathPos.m_x;
                                    l_dropStartPosition.m_y = l_deathPos.m_y;
                                    l_dropStartPosition.m_z = l_deathPos.m_z;
                                    CopyVector(l_dropObj.m_currentMovement.m_pos, l_dropStartPosition);
                                }
                            }
                            l_index = l_index + 1;
                        }
                        while (l_index != a_objDef.m_numberOfDropObjects);
                    }
                }
                // The id is written back before FreeObjectInstance, which receives the object with
                // its id set.
                a_obj.m_instanceId = l_instanceId;
                Module1.FreeObjectInstance(a_storage, a_obj);
            }
        }
    }

    /// <summary>
    /// Fires one shot of the shooter's shot type at player 1 when the shot type is non-zero and
    /// more than m_shotIntervalInTicks has passed since the last shot. The compare is strict: with
    /// an interval of 10 and the last shot at 90, time 100 does not fire but any later time does.
    /// The shot starts at the shooter's position and moves toward the player at the shot's own top
    /// speed. If no instance can be allocated, m_lastShotTime is left unchanged and the shot is
    /// tried again on the next call.
    /// </summary>
    internal static void ShootAtPlayer(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        int l_shotInstanceId;
        BackEndXNA.Vector l_newDirVector;
        BackEndXNA.Vector l_playerPos;
        BackEndXNA.Vector l_objPos;
        BackEndXNA.Vector l_toPlayer = new BackEndXNA.Vector();
        BackEndXNA.ObjectInstance l_newInstance;
        BackEndXNA.ObjectCaps l_objCurCaps;
        byte l_objShotTypeId;

        l_objCurCaps = a_obj.m_currentAccumulatedCaps;
        l_objShotTypeId = l_objCurCaps.m_shotTypeId;
        if (l_objShotTypeId != 0)
        {
            if (a_storage.m_currentTime - a_obj.m_lastShotTime > l_objCurCaps.m_shotIntervalInTicks)
            {
                l_shotInstanceId = AllocateObjectInstance(a_storage, l_objShotTypeId);
                if (l_shotInstanceId != 0)
                {
                    a_obj.m_lastShotTime = a_storage.m_currentTime;
                    ResetObjectInstance(a_storage, a_storage.m_objectInstances[l_shotInstanceId].m_objectInstance);
                    l_newInstance = a_storage.m_objectInstances[l_shotInstanceId].m_objectInstance;
                    // The shot is placed at the shooter's position by copying the components, not
                    // by sharing the Vector.
                    CopyVector(l_newInstance.m_currentMovement.m_pos, a_obj.m_currentMovement.m_pos);
                    l_playerPos = a_storage.m_players[1].m_currentMovement.m_pos;
                    l_objPos = a_obj.m_currentMovement.m_pos;
                    l_toPlayer.m_x = l_playerPos.m_x - l_objPos.m_x;
                    l_toPlayer.m_y = l_playerPos.m_y - l_objPos.m_y;
                    l_toPlayer.m_z = l_playerPos.m_z - l_objPos.m_z;

                    // new speed along the direction to the player
                    float l_newTopSpeed;
                    float l_newSpeedX;
                    // l_newTopSpeed is a scale factor: the new shot's top speed, not the
                    // shooter's, times InverseSqrt of the squared distance. For example, a shooter
                    // at (0,0,0), the player at (60,0,80) and a shot top speed of 10 give a
                    // squared distance of 10000. Taking InverseSqrt(10000) as 1/100, the factor is
                    // 0.1 and the velocity is (6, 0, 8).
                    l_newTopSpeed = (float)((double)l_newInstance.m_currentAccumulatedCaps.m_topSpeed *
                            (double)InverseSqrt((float)((double)l_toPlayer.m_x * (double)l_toPlayer.m_x +
                            (double)l_toPlayer.m_y * (double)l_toPlayer.m_y +
                            (double)l_toPlayer.m_z * (double)l_toPlayer.m_z)));
                    l_newSpeedX = l_toPlayer.m_x * l_newTopSpeed;
                    l_toPlayer.m_x = l_newSpeedX;
                    l_toPlayer.m_y *= l_newTopSpeed;
                    l_toPlayer.m_z *= l_newTopSpeed;
                    // The result is written into the shot's existing direction Vector rather than
                    // replacing the reference.
                    l_newDirVector = l_newInstance.m_currentMovement.m_directionNSpeed;
                    l_newDirVector.m_x = l_newSpeedX;
                    l_newDirVector.m_y = l_toPlayer.m_y;
                    l_newDirVector.m_z = l_toPlayer.m_z;
                }
            }
        }
    }


    /// <summary>
    /// Contact attack on player 1: the player's life drops by ApplyAttackDamage with the object's
    /// caps and is clamped by SetPlayerLife. The object is hurt back with the player's caps only
    /// under the same condition as in UpdateCollisionsAndRegeneration: object flag bit 1 or game
    /// state bit 2.
    /// </summary>
    internal static void HitPlayer(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        BackEndXNA.PlayerInstance l_player;

        l_player = a_storage.m_players[1];
        Module1.SetPlayerLife(l_player, ApplyAttackDamage(a_storage, l_player.m_currentLifeLevels, l_player.m_currentAccumulatedCaps, a_obj.m_currentAccumulatedCaps));
        if ((a_obj.m_flags & 1) == 1 || (a_storage.m_gameStateFlags & 2) == 2)
        {
            a_obj.m_currentLifeLevels = ApplyAttackDamage(a_storage, a_obj.m_currentLifeLevels, a_obj.m_currentAccumulatedCaps, l_player.m_currentAccumulatedCaps);
        }
    }

    /// <summary>
    /// Attack step for one object, run by UpdateObject between movement and collisions. Definitions
    /// with flag 16 or flag 1 shoot at player 1 when they have a shot type and the player is within
    /// m_interactionRadius2, and they hit the player when their boxes overlap. Flag 32 makes the
    /// object damage objects on its 2 x 2 tile block through DamageObjectsOnTile. Each test is
    /// separate, so one object can shoot, hit the player and damage neighbours in the same update.
    /// </summary>
    internal static void UpdateAttacks(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
    {
        int l_tx;
        int l_ty;
        BackEndXNA.PlayerInstance l_player;
        int l_defFlags;
        float l_distanceToPlayer;
        float l_interactionRadius;

        l_player = a_storage.m_players[1];
        // The squared distance is computed once and compared against a squared radius, never
        // square-rooted.
        l_distanceToPlayer = DistanceSquared(a_obj.m_currentMovement.m_pos, l_player.m_currentMovement.m_pos);
        l_defFlags = a_objDef.m_flags;
        if (((l_defFlags & 16) == 16) || ((l_defFlags & 1) == 1))
        {
            if (a_obj.m_currentAccumulatedCaps.m_shotTypeId != 0)
            {
                l_interactionRadius = a_objDef.m_interactionRadius2;
                if (l_distanceToPlayer < (double)l_interactionRadius * l_interactionRadius)
                {
                    ShootAtPlayer(a_storage, a_obj, a_objDef);
                }
            }
            // Contact damage is tested independently of the shot test above.
            if (BoxesOverlap(l_player.m_currentMovement.m_pos, a_storage.m_shipTypes[l_player.m_shipTypeId].m_collissionBox, a_obj.m_currentMovement.m_pos, a_objDef.m_collissionBox) != 0)
            {
                HitPlayer(a_storage, a_obj, a_objDef);
            }
        }
        if ((l_defFlags & 32) == 32)
        {
            BackEndXNA.Vector l_pos;
            l_pos = a_obj.m_currentMovement.m_pos;
            // Same 128-unit tile mapping as in UpdateCollisionsAndRegeneration: the tile holding
            // the position plus the tiles at +1 in x, +1 in z, and both.
            l_tx = (int)((double)l_pos.m_x * 0.0078125);
            l_ty = (int)((double)l_pos.m_z * 0.0078125);
            Module1.DamageObjectsOnTile(a_storage, l_tx, l_ty, a_obj, a_objDef);
            Module1.DamageObjectsOnTile(a_storage, l_tx + 1, l_ty, a_obj, a_objDef);
            Module1.DamageObjectsOnTile(a_storage, l_tx, l_ty + 1, a_obj, a_objDef);
            Module1.DamageObjectsOnTile(a_storage, l_tx + 1, l_ty + 1, a_obj, a_objDef);
        }
    }

    /// <summary>
    /// Runs one update of an object with a non-zero m_instanceId in a fixed order: movement,
    /// attacks, collisions and regeneration, behaviour, then the death check. Behaviour comes after
    /// the damage and regeneration steps, so FleeWhenWeakBehaviour sees this update's life.
    /// CheckDeath comes last, so damage the object took in its own attack and collision steps is
    /// judged in the same call.
    /// </summary>
    internal static void UpdateObject(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj)
    {
        if (a_obj.m_instanceId != 0)
        {
            BackEndXNA.ObjectDefinition l_objDef;
            byte l_curObjDefId;
            BackEndXNA.Vector l_playerStartPosV;

            l_objDef = a_storage.m_objectDefinitions[l_curObjDefId = a_obj.m_objectDefId];
            // For definition id 173, the offset from player 1's current position to this object is
            // stored in the m_exitDirection fields on every update.
            if (l_curObjDefId == 173)
            {
                l_playerStartPosV = a_storage.m_players[1].m_currentMovement.m_pos;
                a_storage.m_exitDirectionX = a_obj.m_currentMovement.m_pos.m_x - l_playerStartPosV.m_x;
                a_storage.m_exitDirectionY = a_obj.m_currentMovement.m_pos.m_y - l_playerStartPosV.m_y;
                a_storage.m_exitDirectionZ = a_obj.m_currentMovement.m_pos.m_z - l_playerStartPosV.m_z;
            }
            Module1.UpdateMovementPattern(a_storage, a_obj, l_objDef);
            Module1.UpdateAttacks(a_storage, a_obj, l_objDef);
            Module1.UpdateCollisionsAndRegeneration(a_storage, a_obj, l_objDef);
            Module1.UpdateBehaviour(a_storage, a_obj, l_objDef);
            Module1.CheckDeath(a_storage, a_obj, l_objDef);
        }
    }

    /// <summary>
    /// Pushes a reusable instance id. m_objectInstanceFreeStackPos is both the number of ids on the
    /// stack and the index of the next free entry, so with 3 ids stored the new id goes to index 3
    /// and the count becomes 4.
    /// </summary>
    internal static void PushFreeObjectInstanceId(BackEndXNA.PreAllocatedStorage a_storage, int a_objId)
    {
        int pos = a_storage.m_objectInstanceFreeStackPos;
        a_storage.m_objectInstanceFreeStack[pos] = a_objId;
        a_storage.m_objectInstanceFreeStackPos = pos + 1;
    }

    internal static void PopulateTestWorld(BackEndXNA.PreAllocatedStorage a_storage)
    {
    }
}
