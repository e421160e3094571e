/*
 * Static entry points that a host calls against one PreAllocatedStorage. Setup runs through
 * MockCode or the DeSerialize methods. Each frame SetCurrentTime and UpdateGameState are called,
 * and the getters then read positions, inventory, game-state bits and the dead-object list. Editor
 * calls place, delete, select and retile objects. SerializeAll and DeSerializeAll walk the same
 * seven sections in the same order, so each section's reader must consume exactly what its writer
 * produced.
 */
namespace BackEndXNA
{
    public class ExposedFunctions
    {
        /// <summary>
        /// Game-state values are single bits (1, 2, 4, 8) combined in m_gameStateFlags; for
        /// example, Started plus GameOngoing is 3.
        /// </summary>
        private const int GameState_Started = 1;
        private const int GameState_GameOngoing = 2;
        private const int GameState_GameComplete = 4;
        private const int GameState_GameOver = 8;
        private const byte PlayerInstance_Flag_Shoot = 1;
        private const int DEVICE_NUM_OF_DAMAGE_TYPES = 8;
        private const int DEVICE_MEM_MAX_DEAD_OBJECTS = 255;
        private const byte ObjectInstanceBehaviourPattern_None = 0;
        private const byte ObjectInstanceMovementPattern_None = 0;
        /// <summary>
        /// Walk patterns span 0–10 and bounce patterns span 33–42; AddObjectInstanceAt gives an
        /// object a starting direction only when its definition's start pattern falls in one of
        /// these ranges.
        /// </summary>
        private const byte ObjectInstanceBehaviourPattern__VeryFirstWalk_ = 0;
        private const byte ObjectInstanceBehaviourPattern__VeryFirstWalk_HalfMaxIndex_EndIndex = 10;
        private const byte ObjectInstanceBehaviourPattern__VeryFirstBounce_ = 33;
        private const byte ObjectInstanceBehaviourPattern__VeryFirstBounce_HalfMaxIndex_EndIndex = 42;
        private const float DEVICE_POS_INIT_CURRENT_OBJECT_LIFE_VALUE = 100.0f;
        /// <summary>
        /// Definition ids up to 149 are excluded from GetLivingObjectCount.
        /// </summary>
        private const int DEFID_MAX_PROTECTED_OBJECTINSTANCE = 149;
        private const int DEFID_EXIT_DOOR_KEY_COUNT = 173;

        public static int IsFloorTile(byte a_tileNo)
        {
            // Tile numbers 0–9 count as floor; for example, 9 returns 1 and 10 returns 0.
            return a_tileNo < 10 ? 1 : 0;
        }

        /// <summary>
        /// Player 1 is hard-coded as the controlled player throughout this per-frame update.
        /// </summary>
        public static void UpdateGameState(PreAllocatedStorage a_storage, float a_x, float a_y, float a_z, int a_calcShotDir)
        {
            int l_playerWasPushed;


            // Cleared first so the dead-object list read through DeadObjectCount starts empty for
            // this update.
            a_storage.m_deadObjectCount = 0;
            Module1.UpdatePlayerMovement(a_storage.m_players[1], a_x, a_y, a_z, a_calcShotDir);
            // In editor mode (nonzero) objects are frozen, but the player still moves, collides
            // and shoots.
            if (a_storage.m_editorMode == 0)
            {
                Module1.UpdateObjects(a_storage);
            }

            // Tile object lists are rebuilt after objects move and before push tiles and player
            // movement, so both work from this frame's object positions.
            Module1.ClearTileObjectLists(a_storage);
            Module1.LinkObjectsToTiles(a_storage);
            l_playerWasPushed = Module1.ApplyPushTiles(a_storage, a_storage.m_players[1]);
            Module1.MovePlayer(a_storage, a_storage.m_players[1], l_playerWasPushed);

            Module1.AccumulateCaps(a_storage,
                a_storage.m_players[1].m_currentAccumulatedCaps,
                a_storage.m_players[1].m_objectCapsLinkInstanceId, 1);

            Module1.RegeneratePlayerLife(a_storage, a_storage.m_players[1]);
            Module1.UpdatePlayerShooting(a_storage, a_storage.m_players[1]);
            // GameOver is ORed in, so once set it stays set through later updates until MockCode
            // overwrites the flags.
            if (a_storage.m_players[1].m_currentLifeLevels <= 0.2f)
            {
                a_storage.m_gameStateFlags = a_storage.m_gameStateFlags | GameState_GameOver;
            }

        }


        public static void MockCode(PreAllocatedStorage a_storage, int a_skipInstanceCreation)
        {

            // Starts from cleared storage with fixed seeds, so repeated calls start from the same
            // random sequence.
            Module1.ClearStorage(a_storage);
            a_storage.m_randSeed1 = 55;
            a_storage.m_randSeed2 = 55123;

            byte l_playerId;
            // Zero-filled 10-byte name buffers are passed as the caps and ship names.
            sbyte[] l_playerCapsName = new sbyte[10];
            sbyte[] l_shipName = new sbyte[10];

            sbyte[] l_shipCapsName = new sbyte[10];


            l_playerId = Module1.AllocatePlayer(a_storage);

            var l_shipCapsLink = Module1.CreateObjectCaps(a_storage, -0.4f, 0.01f, 1.0f, 51, 0.0f, l_shipCapsName);
            var l_shipTypeId = Module1.CreateShipType(a_storage, l_shipName, 100.0f, l_shipCapsLink);

            Module1.SetPlayerInstanceAttributes(a_storage.m_players[l_playerId],
                l_shipTypeId,
                Module1.CreateObjectCaps(a_storage, 1.0f, 1000.1f, 10.01f, 0, 0.1f, l_playerCapsName),
                1000.0f);

            //Set the speed for player to be something.
            a_storage.m_players[1].m_currentAccumulatedCaps.
                m_topSpeed = 100.0f;


            //movementVals, acceleration = 5.0f, and 0.0f in the directions.
            MovementValues l_movement = new MovementValues();
            l_movement.m_acceleration = 5.0f;
            l_movement.m_directionNSpeed.m_x = 0.0f;
            l_movement.m_directionNSpeed.m_y = 0.0f;
            l_movement.m_directionNSpeed.m_z = 0.0f;
            l_movement.m_pos.m_x = 0.0f;
            l_movement.m_pos.m_y = 0.0f;
            l_movement.m_pos.m_z = 0.0f;

            // Test object instances are created only when a_skipInstanceCreation is 0; the test
            // map is built either way and also receives the flag.
            if (a_skipInstanceCreation == 0)
            {
                Module1.PopulateTestWorld(a_storage);
            }

            Module1.PopulateTestMap(a_storage, a_skipInstanceCreation);
            // Assigned rather than ORed, so any GameOver or GameComplete bit from an earlier game
            // is dropped.
            a_storage.m_gameStateFlags = GameState_Started | GameState_GameOngoing;
        }

        public static int GetTileNo(PreAllocatedStorage a_storage, int a_x, int a_y)
        {
            Tile l_tile = Module1.GetTile(a_storage, a_x, a_y);
            return l_tile.m_tileNo;
        }

        public static int GetTileObjectInstanceLinkId(PreAllocatedStorage a_storage, int a_x, int a_y)
        {
            Tile l_tile = Module1.GetTile(a_storage, a_x, a_y);
            return l_tile.m_objectInstanceLinkId;
        }


        /// <summary>
        /// Returns the sum of the counts from ToggleAllObjectsSelectionAtTile over a 2×2 block of
        /// tiles around the point. Negative coordinates return 0 before any tile is touched.
        /// </summary>
        public static int ToggleAllObjectsSelectionAtPoint(PreAllocatedStorage a_storage, float a_x, float a_y)
        {
            int l_retVal;
            int l_tileX;
            int l_tileY;

            if (a_x < 0.0f || a_y < 0.0f)
            {
                return 0;
            }


            // Tiles are 128 units wide, offset by half a tile; for example, a_x = 300 gives 2.34 −
            // 0.5 = 1.84, truncated to 1, so tile columns 1 and 2 are checked.
            l_tileX = (int)((a_x / 128.0f) - 0.5f);
            l_tileY = (int)((a_y / 128.0f) - 0.5f);
            l_retVal = Module1.ToggleAllObjectsSelectionAtTile(a_storage, l_tileX, l_tileY, a_x, a_y);
            l_retVal += Module1.ToggleAllObjectsSelectionAtTile(a_storage, l_tileX + 1, l_tileY, a_x, a_y);
            // Second row of the 2×2 block: same two columns, next tile row.
            l_tileY++;
            l_retVal += Module1.ToggleAllObjectsSelectionAtTile(a_storage, l_tileX, l_tileY, a_x, a_y);
            l_retVal += Module1.ToggleAllObjectsSelectionAtTile(a_storage, l_tileX + 1, l_tileY, a_x, a_y);
            return l_retVal;
        }

        public static void DeSelectAllObjects(PreAllocatedStorage a_storage)
        {
            int i;
            for (i = 0; i < a_storage.m_upperObjectInstanceMemoryPos; i++)
            {
                ObjectInstance l_inst = a_storage.m_objectInstances[i].m_objectInstance;
                // Mask 0xFE clears only bit 0 of each instance's flags, the bit this method treats
                // as selection, and leaves the other seven bits as they were.
                l_inst.m_flags = (byte)(l_inst.m_flags & 0xFE);
            }
        }

        public static void SetPlayerShoot(PreAllocatedStorage a_storage, byte a_playerId, int a_shooting)
        {
            int l_flags;
            PlayerInstance l_player = a_storage.m_players[a_playerId];
            // Any positive value sets the shoot bit; zero or negative clears it.
            if (a_shooting > 0)
            {
                l_flags = l_player.m_flags | PlayerInstance_Flag_Shoot;
            }
            else
            {
                // 255 − 1 = 254 (0xFE), so only bit 0 is cleared.
                l_flags = l_player.m_flags & ((byte)255 - (byte)PlayerInstance_Flag_Shoot);
            }

            l_player.m_flags = (byte)l_flags;
        }

        public static void GetObjectCollissionBox(PreAllocatedStorage a_storage, int instanceId, Vector a_box)
        {
            // The box comes from the instance's object definition, so all instances of one
            // definition share the same box.
            Vector l_box = a_storage.m_objectDefinitions[
                a_storage.m_objectInstances[instanceId].m_objectInstance.m_objectDefId].m_collissionBox;

            // Copies the components into the caller-supplied a_box instead of handing out the
            // definition's own box object.
            a_box.m_x = l_box.m_x;
            a_box.m_y = l_box.m_y;
            a_box.m_z = l_box.m_z;
        }



        public static int GetInventoryPictureIdFromInstance(PreAllocatedStorage a_storage, int a_instanceId)
        {
            ObjectInstance l_inst = a_storage.m_objectInstances[a_instanceId].m_objectInstance;
            // The object definition id serves as the inventory picture id.
            return l_inst.m_objectDefId;
        }

        public static int UseInventoryObjectOnPlayer(PreAllocatedStorage a_storage, int a_inventoryPos)
        {
            int l_instanceId;
            PlayerInstance l_player = a_storage.m_players[1];
            // Only slots 0–15 are considered; an id of 0 marks an empty slot, and gem objects are
            // never used this way. Returns 1 only when the item is passed to UseInventoryItem.
            if (a_inventoryPos < 16)
            {
                l_instanceId = l_player.m_inventory[a_inventoryPos];
                if (l_instanceId != 0)
                {
                    if (a_storage.m_objectInstances[l_instanceId].m_objectInstance.m_objectDefId != a_storage.m_gemDef)
                    {
                        Module1.UseInventoryItem(a_storage, a_inventoryPos);
                        return 1;
                    }
                }
            }
            return 0;
        }

        public static float GetPlayerLifePercentage(PreAllocatedStorage a_storage, byte a_playerId)
        {
            PlayerInstance l_player;
            l_player = a_storage.m_players[a_playerId];
            if (l_player != null)
            {
                // Returns a fraction, not a percent; for example, 500 current over 1000 start
                // gives 0.5. A null player slot gives 0.
                return l_player.m_currentLifeLevels / l_player.m_startLifeLevels;
            }
            return 0.0f;
        }

        /// <summary>
        /// Builds an 8-bit mask with bit i set when armor factor i exceeds 0.1; for example,
        /// factors above 0.1 only at indices 1 and 7 give 0b10000010 = 130. Reads
        /// DEVICE_NUM_OF_DAMAGE_TYPES entries of m_armorFactors.
        /// </summary>
        public static byte VulnerabilityBits(PreAllocatedStorage a_storage, int a_instId)
        {
            ObjectInstance l_instance = a_storage.m_objectInstances[a_instId].m_objectInstance;

            byte returnVal = 0;
            byte vulnerabilityBit = 1;
            byte index = 0;
            float[] temp = l_instance.m_currentAccumulatedCaps.m_armorFactors;
            do
            {
                if (temp[index] > 0.1)
                {
                    returnVal = (byte)(returnVal | vulnerabilityBit);
                }
                vulnerabilityBit = (byte)(vulnerabilityBit << 1);
                index++;
            } while (index != DEVICE_NUM_OF_DAMAGE_TYPES);
            return returnVal;
        }

        public static int GetGameEndKeyCount(PreAllocatedStorage a_storage)
        {
            return a_storage.m_gemsToEndLevel;
        }

        public static int IsGameOver(PreAllocatedStorage a_storage)
        {
            return ((a_storage.m_gameStateFlags & GameState_GameOver) == GameState_GameOver) ? 1 : 0;
        }

        public static int IsGameComplete(PreAllocatedStorage a_storage)
        {
            return ((a_storage.m_gameStateFlags & GameState_GameComplete) == GameState_GameComplete) ? 1 : 0;
        }

        public static float GetPlayerPosX(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_players[a_playerId].m_currentMovement.m_pos.m_x;
        }

        public static float GetPlayerPosY(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_players[a_playerId].m_currentMovement.m_pos.m_y;
        }
        public static float GetPlayerPosZ(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_players[a_playerId].m_currentMovement.m_pos.m_z;
        }

        public static int GetInventoryItemId(PreAllocatedStorage a_storage, byte a_playerId, int a_itemId)
        {
            return a_storage.m_players[a_playerId].m_inventory[a_itemId];
        }

        /// <summary>
        /// The closest-key and exit-door direction getters ignore a_playerId and return the single
        /// value held in storage.
        /// </summary>
        public static float GetClosestKeyX(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_closestKeyDirX;
        }


        public static float GetClosestKeyY(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_closestKeyDirY;
        }

        public static float GetClosestKeyZ(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_closestKeyDirZ;
        }

        public static float GetExitDoorDirX(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_exitDirectionX;
        }


        public static float GetExitDoorDirY(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_exitDirectionY;
        }

        public static float GetExitDoorDirZ(PreAllocatedStorage a_storage, byte a_playerId)
        {
            return a_storage.m_exitDirectionZ;
        }


        public static int DeadObjectCount(PreAllocatedStorage a_storage)
        {
            return a_storage.m_deadObjectCount;
        }

        public static int GetDeadObjectInstanceId(PreAllocatedStorage a_storage, int a_deadObjectNo)
        {
            // Indices at or beyond the 255-slot capacity return −1 rather than reading the array.
            if (a_deadObjectNo >= DEVICE_MEM_MAX_DEAD_OBJECTS)
            {
                return -1;
            }


            return a_storage.m_deadObjectInstanceIds[a_deadObjectNo];
        }


        public static int GetObjectDefId(PreAllocatedStorage a_storage, int a_instanceId)
        {
            return a_storage.m_objectInstances[a_instanceId].m_objectInstance.m_objectDefId;
        }

        public static float GetObjectPosX(PreAllocatedStorage a_storage, int a_instanceId)
        {
            return a_storage.m_objectInstances[a_instanceId].m_objectInstance.
                m_currentMovement.m_pos.m_x;
        }
        public static float GetObjectPosY(PreAllocatedStorage a_storage, int a_instanceId)
        {
            return a_storage.m_objectInstances[a_instanceId].m_objectInstance.
                m_currentMovement.m_pos.m_y;
        }

        public static float GetObjectPosZ(PreAllocatedStorage a_storage, int a_instanceId)
        {
            return a_storage.m_objectInstances[a_instanceId].m_objectInstance.
                m_currentMovement.m_pos.m_z;
        }

        public static void SetCurrentTime(PreAllocatedStorage a_storage, double a_currentTime)
        {
            a_storage.m_currentTime = a_currentTime;
        }

        public static ObjectInstance GetObjectInst(PreAllocatedStorage a_storage, int a_objId)
        {
            return a_storage.m_objectInstances[a_objId].m_objectInstance;
        }

        public static int GetObjectInstLink_LinkId(PreAllocatedStorage a_storage, int a_objId)
        {
            // Returns the link id stored in this slot's m_nextObjectInstance, not a field of the
            // instance itself.
            return a_storage.m_objectInstances[a_objId].m_nextObjectInstance;
        }

        public static void ResetStorage(PreAllocatedStorage a_storage)
        {
            Module1.ClearStorage(a_storage);
        }

        public static void SetTileNo(PreAllocatedStorage a_storage, int a_x, int a_z, byte a_tileNo)
        {
            // The byte is stored as sbyte, so values above 127 wrap; for example, setting 200
            // makes GetTileNo return −56.
            Module1.GetTile(a_storage, a_x, a_z).m_tileNo = (sbyte)a_tileNo;
        }

        public static void SetEditorMode(PreAllocatedStorage a_storage, int a_editorMode)
        {
            // Any nonzero value stops UpdateGameState from calling UpdateObjects.
            a_storage.m_editorMode = (byte)a_editorMode;
        }

        /// <summary>
        /// Creates an instance of a_defId at tile-map coordinates (a_x, a_z). It resets the
        /// instance's state and records its start movement. Walk and bounce definitions get an
        /// initial speed of 10 whose axis comes from the pattern's parity and whose sign comes from
        /// a_upDown. A gem definition also registers the instance in the gem arrays.
        /// </summary>
        public static void AddObjectInstanceAt(PreAllocatedStorage a_storage, int a_x, int a_z, int a_defId,
            int a_upDown)
        {
            ObjectInstance l_inst;
            float l_upDown;
            Vector l_gemPos;


            // a_defId is truncated to a byte for allocation and lookup; for example, 256 becomes
            // 0.
            byte l_def_id = (byte)a_defId;
            int l_objId = Module1.AllocateObjectInstance(a_storage, l_def_id);

            l_inst = a_storage.m_objectInstances[l_objId].m_objectInstance;
            l_inst.m_behaviourPattern = ObjectInstanceBehaviourPattern_None;
            l_inst.m_previousPattern = ObjectInstanceBehaviourPattern_None;
            l_inst.m_movementPattern = ObjectInstanceMovementPattern_None;
            l_inst.m_creationTime = 0;
            l_inst.m_currentLifeLevels = DEVICE_POS_INIT_CURRENT_OBJECT_LIFE_VALUE;
            l_inst.m_nextInteractionTime = 0;
            l_inst.m_lastUpdateTime = 0;
            // The extra fields start at 0xFF; gems overwrite m_xtraInt below with their gem index.
            l_inst.m_xtraByte = 0xFF;
            l_inst.m_xtraInt = 0xFF;
            l_inst.m_flags = 0;

            Module1.ResetObjectInstance(a_storage, l_inst);
            MovementValues l_mov = l_inst.m_currentMovement;
            Module1.ClearMovement(l_mov);

            Vector l_pos = l_mov.m_pos;
            l_pos.m_x = a_x;
            l_pos.m_z = a_z;
            l_mov.m_acceleration = 0.0f;
            l_mov.m_directionNSpeed.m_x = 0.0f;
            l_mov.m_directionNSpeed.m_y = 0.0f;
            l_mov.m_directionNSpeed.m_z = 0.0f;


            // Called after the position is set and the speed zeroed, so the stored start movement
            // holds this position with no speed.
            Module1.StoreStartMovement(l_inst);
            ObjectDefinition l_def = a_storage.m_objectDefinitions[l_def_id];
            byte l_pattern = l_def.m_startBehaviourPattern;

            if (((l_pattern >= ObjectInstanceBehaviourPattern__VeryFirstWalk_) &&
                (l_pattern <= ObjectInstanceBehaviourPattern__VeryFirstWalk_HalfMaxIndex_EndIndex)) ||

                ((l_pattern >= ObjectInstanceBehaviourPattern__VeryFirstBounce_) &&
                (l_pattern <= ObjectInstanceBehaviourPattern__VeryFirstBounce_HalfMaxIndex_EndIndex)))
            {
                // Odd patterns move along x and even patterns along z. a_upDown 0 gives +10 and
                // any other value gives −10. For example, pattern 3 with a_upDown 1 gives speed
                // (−10, 0, 0), and pattern 34 with a_upDown 0 gives (0, 0, 10).
                if ((l_pattern & 0x01) == 0x01)
                {
                    //Hoizontal
                    if (a_upDown == 0)
                    {
                        l_upDown = 10.0f;
                    }
                    else
                    {
                        l_upDown = -10.0f;
                    }
                    // l_pos is reused here to point at the speed vector, not the position.
                    l_pos = l_inst.m_currentMovement.m_directionNSpeed;
                    l_pos.m_x = l_upDown;
                    l_pos.m_y = 0.0f;
                    l_pos.m_z = 0.0f;
                }
                else
                {
                    l_pos = l_inst.m_currentMovement.m_directionNSpeed;
                    l_pos.m_x = 0.0f;
                    l_pos.m_y = 0.0f;
                    if (a_upDown == 0)
                    {
                        l_upDown = 10.0f;
                    }
                    else
                    {
                        l_upDown = -10.0f;
                    }
                    l_pos.m_z = l_upDown;
                }
            }



            // Accumulates the definition's caps into the instance's current caps with the final
            // argument 1, as UpdateGameState does for the player.
            Module1.AccumulateCaps(a_storage, l_inst.m_currentAccumulatedCaps,
                a_storage.m_objectDefinitions[l_inst.m_objectDefId].m_objectCapsLinkInstance, 1);


            // Gem instances are appended at index m_gemCnt. That index records the position and
            // instance id, and m_xtraInt keeps the gem's index.
            if (a_storage.m_gemDef == a_defId)
            {
                l_gemPos = a_storage.m_gemPos[a_storage.m_gemCnt];
                l_gemPos.m_x = l_inst.m_currentMovement.m_pos.m_x;
                l_gemPos.m_y = l_inst.m_currentMovement.m_pos.m_y;
                l_gemPos.m_z = l_inst.m_currentMovement.m_pos.m_z;
                a_storage.m_gems[a_storage.m_gemCnt] = l_inst.m_instanceId;
                l_inst.m_xtraInt = a_storage.m_gemCnt;
                a_storage.m_gemCnt = (byte)(a_storage.m_gemCnt + 1);


            }
        }

        public static void DeleteObjectInstance(PreAllocatedStorage a_storage, int a_instance)
        {
            ObjectInstance l_inst = a_storage.m_objectInstances[a_instance].m_objectInstance;
            Module1.FreeObjectInstance(a_storage, l_inst);
        }


        /// <summary>
        /// Returns the number of bytes consumed, which is the iterator's final position.
        /// </summary>
        public static int DeSerializeTiles(PreAllocatedStorage a_storage, byte[] a_inData)
        {
            ByteIter l_iter = new ByteIter();
            l_iter.m_data = a_inData;
            l_iter.m_pos = 0;
            Module1.ReadTileMap(a_storage, l_iter);
            return l_iter.m_pos;
        }


        public static int DeSerializeInstances(PreAllocatedStorage a_storage, byte[] a_inData)
        {
            ByteIter l_iter = new ByteIter();
            l_iter.m_data = a_inData;
            l_iter.m_pos = 0;
            Module1.ReadObjectInstances(a_storage, l_iter);
            return l_iter.m_pos;
        }



        /// <summary>
        /// Section order must match SerializeAll exactly: instances, bonuses, ship types, caps
        /// definitions, object definitions, game state, then tile map.
        /// </summary>
        public static int DeSerializeAll(PreAllocatedStorage a_storage, byte[] a_inData)
        {
            ByteIter l_iter = new ByteIter();
            l_iter.m_data = a_inData;
            l_iter.m_pos = 0;
            Module1.ReadObjectInstances(a_storage, l_iter);
            Module1.ReadBonuses(a_storage, l_iter);
            Module1.ReadShipTypes(a_storage, l_iter);
            Module1.ReadObjectCapsDefs(a_storage, l_iter);
            Module1.ReadObjectDefinitions(a_storage, l_iter);
            Module1.ReadGameState(a_storage, l_iter);
            Module1.ReadTileMap(a_storage, l_iter);
            return l_iter.m_pos;
        }

        public static int SerializeTiles(PreAllocatedStorage a_storage, byte[] a_outData)
        {
            return Module1.WriteTileMap(a_storage, a_outData, 0);
        }

        public static int SerializeInstances(PreAllocatedStorage a_storage, byte[] a_outData)
        {
            return Module1.WriteObjectInstances(a_storage, a_outData, 0);
        }
        /// <summary>
        /// Each writer takes the start offset and returns the next free offset, which feeds the
        /// next writer. The final value is the total number of bytes written.
        /// </summary>
        public static int SerializeAll(PreAllocatedStorage a_storage, byte[] a_outData)
        {
            int l_pos;

            l_pos = Module1.WriteObjectInstances(a_storage, a_outData, 0);
            l_pos = Module1.WriteBonuses(a_storage, a_outData, l_pos);
            l_pos = Module1.WriteShipTypes(a_storage, a_outData, l_pos);
            l_pos = Module1.WriteObjectCapsDefs(a_storage, a_outData, l_pos);
            l_pos = Module1.WriteObjectDefinitions(a_storage, a_outData, l_pos);
            l_pos = Module1.WriteGameState(a_storage, a_outData, l_pos);
            return Module1.WriteTileMap(a_storage, a_outData, l_pos);
        }

        public static int GetLivingObjectCount(PreAllocatedStorage a_storage)
        {
            int objCount = 0;
            int i;

            ObjectInstance l_inst;
            int l_max = a_storage.m_upperObjectInstanceMemoryPos;
            ObjectInstanceLink[] l_objInstLink = a_storage.m_objectInstances;
            // Slot 0 is skipped. An instance counts when its life is above 0.1 and its definition
            // id is above 149.
            for (i = 1; i != l_max; i++)
            {
                l_inst = l_objInstLink[i].m_objectInstance;
                if ((l_inst.m_currentLifeLevels > 0.1) &&
                    (l_inst.m_objectDefId > DEFID_MAX_PROTECTED_OBJECTINSTANCE))
                {
                    objCount++;
                }
            }
            return objCount;
        }


        public static void SetEndKeyCount(PreAllocatedStorage a_storage, byte a_keyCount)
        {
            ObjectDefinition l_def = a_storage.m_objectDefinitions[DEFID_EXIT_DOOR_KEY_COUNT];
            a_storage.m_gemsToEndLevel = a_keyCount;
            // The count is stored twice: in full in m_gemsToEndLevel, and in the exit-door-key
            // definition as its low 4 bits ORed with 0x10. For example, 5 becomes 0x15 and 18
            // becomes 0x12.
            l_def.m_extendedTypeId = (byte)((a_keyCount & 0xF) | 0x10);
        }

        public static int GetStartBehaviourFromDefId(PreAllocatedStorage a_storage, byte a_defId)
        {
            return a_storage.m_objectDefinitions[a_defId].m_startBehaviourPattern;
        }

        /// <summary>
        /// Despite the name, this writes only the ship-type section starting at offset 0;
        /// DeSerializeObjectCapsStorageEx reads back the same section.
        /// </summary>
        public static int SerializeObjectCapsStorageEx(PreAllocatedStorage a_storage, byte[] a_outData)
        {
            return Module1.WriteShipTypes(a_storage, a_outData, 0);
        }


        public static void DeSerializeObjectCapsStorageEx(PreAllocatedStorage a_storage, byte[] a_inData)
        {
            ByteIter l_iter = new ByteIter();
            l_iter.m_data = a_inData;
            l_iter.m_pos = 0;
            Module1.ReadShipTypes(a_storage, l_iter);
        }
    }
}
