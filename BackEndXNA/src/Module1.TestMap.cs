    internal partial class Module1
    {
        /// <summary>
        /// Builds a fixed test level in a_storage in three phases. First it defines projectiles,
        /// shots, bonuses, enemies, the gem and the keyed objects. Then it walks a 63 by 63 grid of
        /// tile centres and places random instances. Last, it rebuilds the tile object lists. The
        /// local arrays keep the ids returned by the allocators so later phases can refer back to
        /// earlier ones. When a_skipInstanceCreation is nonzero, the definitions and level settings
        /// are still made and the grid walk still draws three random numbers per candidate tile,
        /// but no instances are created.
        /// </summary>
        internal static void PopulateTestMap(BackEndXNA.PreAllocatedStorage a_storage, int a_skipInstanceCreation)
        {
            // shotTypes slot k holds the shot made for group k / 10 with projectile k % 10; only
            // slots 0 to 59 are filled.
            byte[] shotTypes = new byte[100];
            // bonusIds holds the ids of the 80 bonus drop definitions, in slots 0 to 79.
            byte[] bonusIds = new byte[100];
            byte bonusGroup;
            // projectileDefs holds the ten plain definitions from the first loop; they serve as
            // shot projectiles and as the second drop object of each enemy.
            byte[] projectileDefs = new byte[100];
            // enemyDefs is indexed by enemy number 0 to 19, but placement only ever reads slots 1
            // to 19.
            byte[] enemyDefs = new byte[100];
            // extraDefs holds five keyed definitions in slots 0 to 4; they are placed on the map
            // from the highest slot down.
            byte[] extraDefs = new byte[100];
            // stats is per-enemy scratch: slots 0 to 9 are attack damage, 10 to 19 armor and 20 to
            // 29 collision damage, matching the order of the three SetCaps calls.
            float[] stats = new float[100];
            // A single movement value is shared by every enemy placement, so it is cleared before
            // each use to drop values left from the previous enemy.
            BackEndXNA.MovementValues movement = new BackEndXNA.MovementValues();
            BackEndXNA.ObjectCaps caps;
            BackEndXNA.ObjectDefinition definition;
            BackEndXNA.ObjectDefinition gemDefinition;
            BackEndXNA.ObjectInstance instance;
            BackEndXNA.Vector box;
            BackEndXNA.Vector speed;
            BackEndXNA.Vector gemPos;
            byte capsLink;
            // extrasLeft counts keyed objects still to place; because it is decremented before
            // use, it doubles as the index into extraDefs.
            int extrasLeft = 5;
            int gemIndex;
            int i;
            int j;
            int enemyIndex;
            int dropIndex;
            int startLife;
            int kind;
            float kindValue;
            int interval;
            double sizeFactor;
            float size;
            bool hasCollisionValue;
            int row;
            int column;
            int posX;
            int posZ;
            int enemyType;

            // Zeroes all 100 stats slots before any definition is built.
            i = 0;
            do
            {
                stats[i] = 0.0f;
                i++;
            } while (i != 100);
            i = 0;
            // Makes ten projectile definitions. Each gets its own caps link with regen -0.1, start
            // behaviour pattern 23, one life level, and no bonuses, drops or flags.
            do
            {
                // The caps must be allocated before a link to them can be created; the link id is
                // then stored in the definition.
                capsLink = Module1.CreateObjectCapsLink(a_storage, Module1.AllocateObjectCaps(a_storage));
                Module1.GetLinkedObjectCaps(a_storage, capsLink).m_regenlifeLevels = -0.1f;
                definition = Module1.GetObjectDefinition(a_storage, Module1.AllocateObjectDefinition(a_storage));
                box = definition.m_collissionBox;
                box.m_x = 32.0f;
                box.m_y = 0.0f;
                box.m_z = 32.0f;
                definition.m_interactionRadius = 0.0f;
                definition.m_interactionRadius2 = 0.0f;
                definition.m_name = 0;
                definition.m_objectCapsLinkInstance = capsLink;
                // Clears all three bonus slots; the bound of 3 matches the arrays made in
                // AllocateObjectDefinitions, and a larger bound would run past them.
                j = 0;
                do
                {
                    definition.m_possibleBonusIdToLeave[j] = 0;
                    j++;
                } while (j != 3);
                definition.m_startLifeLevels = 1.0f;
                definition.m_numberOfBonusIdsInList = 0;
                definition.m_numberOfDropObjects = 0;
                definition.m_startBehaviourPattern = 23;
                definition.m_flags = 0;
                // Only the allocator's id is kept; shots and enemy drops below refer to these
                // projectiles by this id.
                projectileDefs[i] = definition.m_defId;
                i++;
            } while (i != 10);
            // Sixty shot definitions in six groups of ten. Within a group, the second argument and
            // the projectile index both run 0 to 9. Groups differ only in the fourth and fifth
            // floats and the last two arguments. For example, shotTypes[23] is group 2 (floats 6
            // and 12) with projectile 3.
            shotTypes[0] = Module1.CreateShotDefinition(a_storage, 1.0f, 0, 10.0f, 20.0f, 32.0f, projectileDefs[0], 22, 0);
            shotTypes[1] = Module1.CreateShotDefinition(a_storage, 1.0f, 1, 10.0f, 20.0f, 32.0f, projectileDefs[1], 22, 0);
            shotTypes[2] = Module1.CreateShotDefinition(a_storage, 1.0f, 2, 10.0f, 20.0f, 32.0f, projectileDefs[2], 22, 0);
            shotTypes[3] = Module1.CreateShotDefinition(a_storage, 1.0f, 3, 10.0f, 20.0f, 32.0f, projectileDefs[3], 22, 0);
            shotTypes[4] = Module1.CreateShotDefinition(a_storage, 1.0f, 4, 10.0f, 20.0f, 32.0f, projectileDefs[4], 22, 0);
            shotTypes[5] = Module1.CreateShotDefinition(a_storage, 1.0f, 5, 10.0f, 20.0f, 32.0f, projectileDefs[5], 22, 0);
            shotTypes[6] = Module1.CreateShotDefinition(a_storage, 1.0f, 6, 10.0f, 20.0f, 32.0f, projectileDefs[6], 22, 0);
            shotTypes[7] = Module1.CreateShotDefinition(a_storage, 1.0f, 7, 10.0f, 20.0f, 32.0f, projectileDefs[7], 22, 0);
            shotTypes[8] = Module1.CreateShotDefinition(a_storage, 1.0f, 8, 10.0f, 20.0f, 32.0f, projectileDefs[8], 22, 0);
            shotTypes[9] = Module1.CreateShotDefinition(a_storage, 1.0f, 9, 10.0f, 20.0f, 32.0f, projectileDefs[9], 22, 0);
            shotTypes[10] = Module1.CreateShotDefinition(a_storage, 1.0f, 0, 10.0f, 10.0f, 62.0f, projectileDefs[0], 22, 0);
            shotTypes[11] = Module1.CreateShotDefinition(a_storage, 1.0f, 1, 10.0f, 10.0f, 62.0f, projectileDefs[1], 22, 0);
            shotTypes[12] = Module1.CreateShotDefinition(a_storage, 1.0f, 2, 10.0f, 10.0f, 62.0f, projectileDefs[2], 22, 0);
            shotTypes[13] = Module1.CreateShotDefinition(a_storage, 1.0f, 3, 10.0f, 10.0f, 62.0f, projectileDefs[3], 22, 0);
            shotTypes[14] = Module1.CreateShotDefinition(a_storage, 1.0f, 4, 10.0f, 10.0f, 62.0f, projectileDefs[4], 22, 0);
            shotTypes[15] = Module1.CreateShotDefinition(a_storage, 1.0f, 5, 10.0f, 10.0f, 62.0f, projectileDefs[5], 22, 0);
            shotTypes[16] = Module1.CreateShotDefinition(a_storage, 1.0f, 6, 10.0f, 10.0f, 62.0f, projectileDefs[6], 22, 0);
            shotTypes[17] = Module1.CreateShotDefinition(a_storage, 1.0f, 7, 10.0f, 10.0f, 62.0f, projectileDefs[7], 22, 0);
            shotTypes[18] = Module1.CreateShotDefinition(a_storage, 1.0f, 8, 10.0f, 10.0f, 62.0f, projectileDefs[8], 22, 0);
            shotTypes[19] = Module1.CreateShotDefinition(a_storage, 1.0f, 9, 10.0f, 10.0f, 62.0f, projectileDefs[9], 22, 0);
            shotTypes[20] = Module1.CreateShotDefinition(a_storage, 1.0f, 0, 10.0f, 6.0f, 12.0f, projectileDefs[0], 22, 0);
            shotTypes[21] = Module1.CreateShotDefinition(a_storage, 1.0f, 1, 10.0f, 6.0f, 12.0f, projectileDefs[1], 22, 0);
            shotTypes[22] = Module1.CreateShotDefinition(a_storage, 1.0f, 2, 10.0f, 6.0f, 12.0f, projectileDefs[2], 22, 0);
            shotTypes[23] = Module1.CreateShotDefinition(a_storage, 1.0f, 3, 10.0f, 6.0f, 12.0f, projectileDefs[3], 22, 0);
            shotTypes[24] = Module1.CreateShotDefinition(a_storage, 1.0f, 4, 10.0f, 6.0f, 12.0f, projectileDefs[4], 22, 0);
            shotTypes[25] = Module1.CreateShotDefinition(a_storage, 1.0f, 5, 10.0f, 6.0f, 12.0f, projectileDefs[5], 22, 0);
            shotTypes[26] = Module1.CreateShotDefinition(a_storage, 1.0f, 6, 10.0f, 6.0f, 12.0f, projectileDefs[6], 22, 0);
            shotTypes[27] = Module1.CreateShotDefinition(a_storage, 1.0f, 7, 10.0f, 6.0f, 12.0f, projectileDefs[7], 22, 0);
            shotTypes[28] = Module1.CreateShotDefinition(a_storage, 1.0f, 8, 10.0f, 6.0f, 12.0f, projectileDefs[8], 22, 0);
            shotTypes[29] = Module1.CreateShotDefinition(a_storage, 1.0f, 9, 10.0f, 6.0f, 12.0f, projectileDefs[9], 22, 0);
            // Groups 3 to 5 (ids 30 to 59) pass 1 as the last argument, with 43, 53 and 63 before
            // it. The bonuses below use these groups, while enemies use only groups 0 and 1.
            shotTypes[30] = Module1.CreateShotDefinition(a_storage, 1.0f, 0, 10.0f, 40.0f, 12.0f, projectileDefs[0], 43, 1);
            shotTypes[31] = Module1.CreateShotDefinition(a_storage, 1.0f, 1, 10.0f, 40.0f, 12.0f, projectileDefs[1], 43, 1);
            shotTypes[32] = Module1.CreateShotDefinition(a_storage, 1.0f, 2, 10.0f, 40.0f, 12.0f, projectileDefs[2], 43, 1);
            shotTypes[33] = Module1.CreateShotDefinition(a_storage, 1.0f, 3, 10.0f, 40.0f, 12.0f, projectileDefs[3], 43, 1);
            shotTypes[34] = Module1.CreateShotDefinition(a_storage, 1.0f, 4, 10.0f, 40.0f, 12.0f, projectileDefs[4], 43, 1);
            shotTypes[35] = Module1.CreateShotDefinition(a_storage, 1.0f, 5, 10.0f, 40.0f, 12.0f, projectileDefs[5], 43, 1);
            shotTypes[36] = Module1.CreateShotDefinition(a_storage, 1.0f, 6, 10.0f, 40.0f, 12.0f, projectileDefs[6], 43, 1);
            shotTypes[37] = Module1.CreateShotDefinition(a_storage, 1.0f, 7, 10.0f, 40.0f, 12.0f, projectileDefs[7], 43, 1);
            shotTypes[38] = Module1.CreateShotDefinition(a_storage, 1.0f, 8, 10.0f, 40.0f, 12.0f, projectileDefs[8], 43, 1);
            shotTypes[39] = Module1.CreateShotDefinition(a_storage, 1.0f, 9, 10.0f, 40.0f, 12.0f, projectileDefs[9], 43, 1);
            shotTypes[40] = Module1.CreateShotDefinition(a_storage, 1.0f, 0, 10.0f, 40.0f, 12.0f, projectileDefs[0], 53, 1);
            shotTypes[41] = Module1.CreateShotDefinition(a_storage, 1.0f, 1, 10.0f, 40.0f, 12.0f, projectileDefs[1], 53, 1);
            shotTypes[42] = Module1.CreateShotDefinition(a_storage, 1.0f, 2, 10.0f, 40.0f, 12.0f, projectileDefs[2], 53, 1);
            shotTypes[43] = Module1.CreateShotDefinition(a_storage, 1.0f, 3, 10.0f, 40.0f, 12.0f, projectileDefs[3], 53, 1);
            shotTypes[44] = Module1.CreateShotDefinition(a_storage, 1.0f, 4, 10.0f, 40.0f, 12.0f, projectileDefs[4], 53, 1);
            shotTypes[45] = Module1.CreateShotDefinition(a_storage, 1.0f, 5, 10.0f, 40.0f, 12.0f, projectileDefs[5], 53, 1);
            shotTypes[46] = Module1.CreateShotDefinition(a_storage, 1.0f, 6, 10.0f, 40.0f, 12.0f, projectileDefs[6], 53, 1);
            shotTypes[47] = Module1.CreateShotDefinition(a_storage, 1.0f, 7, 10.0f, 40.0f, 12.0f, projectileDefs[7], 53, 1);
            shotTypes[48] = Module1.CreateShotDefinition(a_storage, 1.0f, 8, 10.0f, 40.0f, 12.0f, projectileDefs[8], 53, 1);
            shotTypes[49] = Module1.CreateShotDefinition(a_storage, 1.0f, 9, 10.0f, 40.0f, 12.0f, projectileDefs[9], 53, 1);
            shotTypes[50] = Module1.CreateShotDefinition(a_storage, 1.0f, 0, 10.0f, 40.0f, 12.0f, projectileDefs[0], 63, 1);
            shotTypes[51] = Module1.CreateShotDefinition(a_storage, 1.0f, 1, 10.0f, 40.0f, 12.0f, projectileDefs[1], 63, 1);
            shotTypes[52] = Module1.CreateShotDefinition(a_storage, 1.0f, 2, 10.0f, 40.0f, 12.0f, projectileDefs[2], 63, 1);
            shotTypes[53] = Module1.CreateShotDefinition(a_storage, 1.0f, 3, 10.0f, 40.0f, 12.0f, projectileDefs[3], 63, 1);
            shotTypes[54] = Module1.CreateShotDefinition(a_storage, 1.0f, 4, 10.0f, 40.0f, 12.0f, projectileDefs[4], 63, 1);
            shotTypes[55] = Module1.CreateShotDefinition(a_storage, 1.0f, 5, 10.0f, 40.0f, 12.0f, projectileDefs[5], 63, 1);
            shotTypes[56] = Module1.CreateShotDefinition(a_storage, 1.0f, 6, 10.0f, 40.0f, 12.0f, projectileDefs[6], 63, 1);
            shotTypes[57] = Module1.CreateShotDefinition(a_storage, 1.0f, 7, 10.0f, 40.0f, 12.0f, projectileDefs[7], 63, 1);
            shotTypes[58] = Module1.CreateShotDefinition(a_storage, 1.0f, 8, 10.0f, 40.0f, 12.0f, projectileDefs[8], 63, 1);
            shotTypes[59] = Module1.CreateShotDefinition(a_storage, 1.0f, 9, 10.0f, 40.0f, 12.0f, projectileDefs[9], 63, 1);
            // All 80 bonus drop definitions share this one group, so it has to exist before the
            // first CreateBonusDropDefinition call.
            bonusGroup = Module1.CreateBonusDropCaps(a_storage);
            // Slots 0 and 1 both use shot 30 with third argument 1; slot 0 also passes 20 as the
            // fourth argument.
            bonusIds[0] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[30], 10.0f, 1, 20.0f, 0.0f));
            // From slot 1 to slot 72 the pattern is: eight shots of a group (x0 to x7) with third
            // argument 1, then 2, then 8 (4 for group 5). Shots ending in 8 or 9 are never given a
            // bonus.
            bonusIds[1] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[30], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[2] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[31], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[3] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[32], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[4] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[33], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[5] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[34], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[6] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[35], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[7] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[36], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[8] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[37], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[9] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[30], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[10] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[31], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[11] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[32], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[12] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[33], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[13] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[34], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[14] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[35], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[15] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[36], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[16] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[37], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[17] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[30], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[18] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[31], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[19] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[32], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[20] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[33], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[21] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[34], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[22] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[35], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[23] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[36], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[24] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[37], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[25] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[40], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[26] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[41], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[27] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[42], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[28] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[43], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[29] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[44], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[30] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[45], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[31] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[46], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[32] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[47], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[33] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[40], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[34] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[41], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[35] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[42], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[36] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[43], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[37] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[44], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[38] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[45], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[39] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[46], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[40] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[47], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[41] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[40], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[42] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[41], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[43] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[42], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[44] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[43], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[45] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[44], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[46] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[45], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[47] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[46], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[48] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[47], 10.0f, 8, 0.0f, 0.0f));
            bonusIds[49] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[50], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[50] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[51], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[51] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[52], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[52] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[53], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[53] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[54], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[54] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[55], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[55] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[56], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[56] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[57], 10.0f, 1, 0.0f, 0.0f));
            bonusIds[57] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[50], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[58] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[51], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[59] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[52], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[60] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[53], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[61] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[54], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[62] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[55], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[63] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[56], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[64] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[57], 10.0f, 2, 0.0f, 0.0f));
            bonusIds[65] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[50], 10.0f, 4, 0.0f, 0.0f));
            bonusIds[66] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[51], 10.0f, 4, 0.0f, 0.0f));
            bonusIds[67] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[52], 10.0f, 4, 0.0f, 0.0f));
            bonusIds[68] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[53], 10.0f, 4, 0.0f, 0.0f));
            bonusIds[69] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[54], 10.0f, 4, 0.0f, 0.0f));
            bonusIds[70] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[55], 10.0f, 4, 0.0f, 0.0f));
            bonusIds[71] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[56], 10.0f, 4, 0.0f, 0.0f));
            bonusIds[72] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, shotTypes[57], 10.0f, 4, 0.0f, 0.0f));
            // Slots 73 to 79 pass shot 0 and a third argument of 0. They vary only the last two
            // floats, and slot 75 is the one negative value.
            bonusIds[73] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, 0, 10.0f, 0, 100.0f, 0.0f));
            bonusIds[74] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, 0, 10.0f, 0, 500.0f, 0.0f));
            bonusIds[75] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, 0, 10.0f, 0, -200.0f, 0.0f));
            bonusIds[76] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, 0, 10.0f, 0, 0.0f, 40.0f));
            bonusIds[77] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, 0, 10.0f, 0, 0.0f, 80.0f));
            bonusIds[78] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, 0, 10.0f, 0, 0.0f, 20.0f));
            bonusIds[79] = Module1.CreateBonusDropDefinition(a_storage, bonusGroup, Module1.CreateBonus(a_storage, 0, 10.0f, 0, 0.0f, 200.0f));
            i = 0;
            do
            {
                stats[i] = 0.0f;
                i++;
            } while (i != 20);
            // Twenty enemy definitions. The loop stops when startLife reaches 80 in steps of 4, so
            // enemyIndex runs 0 to 19 and dropIndex 0 to 57 in steps of 3; changing the step of
            // startLife changes the enemy count.
            enemyIndex = 0;
            dropIndex = 0;
            startLife = 0;
            do
            {
                // kind selects at most one nonzero attack slot. For example, kind 4 sets stats[2]
                // to 2, kind 8 sets stats[6] to 5 and kind 9 sets stats[8] to 9. Kinds 0, 1 and 2
                // leave all ten attack slots at 0.
                kind = enemyIndex % 10;
                kindValue = (float)kind;
                stats[0] = (kind < 1) ? kindValue : 0.0f;
                stats[1] = (kind == 3) ? (float)(kindValue - 2.0) : 0.0f;
                stats[2] = (kind == 4) ? (float)(kindValue - 2.0) : 0.0f;
                stats[3] = (kind == 5) ? (float)(kindValue - 4.0) : 0.0f;
                stats[4] = (kind == 6) ? (float)(kindValue - 2.0) : 0.0f;
                stats[5] = (kind == 7) ? (float)(kindValue - 5.0) : 0.0f;
                stats[6] = (kind == 8) ? (float)(kindValue - 3.0) : 0.0f;
                stats[7] = (kind > 8 && kind < 9) ? (float)(kindValue - 1.0) : 0.0f;
                stats[8] = (kind == 9) ? (float)(kindValue - 0.0) : 0.0f;
                stats[9] = 0.0f;
                // Enemies 0 to 5 get armor 1.0 in all ten slots; from enemy 6 on, the slots follow
                // a cosine pattern.
                if (enemyIndex > 5)
                {
                    i = 10;
                    // j starts at enemyIndex and steps by 25, ending at enemyIndex + 225. That is
                    // at most 244 for enemy 19, so the byte cast never wraps.
                    j = enemyIndex;
                    do
                    {
                        // ByteCos is scaled by 0.75 and offset by 0.75. Any result under 0.3 is
                        // set to exactly 0 rather than kept as a small factor.
                        stats[i] = (float)(Module1.ByteCos((byte)j) * 0.75 + 0.75);
                        if (stats[i] < 0.3f)
                        {
                            stats[i] = 0.0f;
                        }
                        i++;
                        j += 25;
                    } while (i != 20);
                }
                else
                {
                    stats[10] = 1.0f;
                    stats[11] = 1.0f;
                    stats[12] = 1.0f;
                    stats[13] = 1.0f;
                    stats[14] = 1.0f;
                    stats[15] = 1.0f;
                    stats[16] = 1.0f;
                    stats[17] = 1.0f;
                    stats[18] = 1.0f;
                    stats[19] = 1.0f;
                }
                // Tracks whether any of the ten collision slots stays above zero after clamping.
                hasCollisionValue = false;
                i = 20;
                do
                {
                    // The argument equals enemyIndex + (i - 20), so the ten slots sample
                    // consecutive byte angles starting at enemyIndex. Each value is five times the
                    // cosine plus 5, and values under 1 are set to 0.
                    stats[i] = (float)(Module1.CosByteAngle((byte)(enemyIndex - 20 + i)) * 5.0 + 5.0);
                    if (stats[i] < 1.0f)
                    {
                        stats[i] = 0.0f;
                    }
                    if (stats[i] > 0.0f)
                    {
                        hasCollisionValue = true;
                    }
                    i++;
                } while (i != 30);
                // Ensures each enemy has at least one nonzero collision value: if all ten were
                // clamped to 0, slot 20 is forced to 2.
                if (!hasCollisionValue)
                {
                    stats[20] = 2.0f;
                }
                // Each enemy gets its own caps link; the same link id is stored into the enemy's
                // definition a few steps below.
                capsLink = Module1.CreateObjectCapsLink(a_storage, Module1.AllocateObjectCaps(a_storage));
                caps = Module1.GetLinkedObjectCaps(a_storage, capsLink);
                // Armor takes slots 10 to 19, damage 0 to 9 and collision 20 to 29; a change to
                // the stats layout must be made in all three calls.
                Module1.SetCapsArmorLevels(caps, stats[10], stats[11], stats[12], stats[13], stats[14], stats[15], stats[16], stats[17], stats[18], stats[19]);
                Module1.SetCapsDamage(caps, stats[0], stats[1], stats[2], stats[3], stats[4], stats[5], stats[6], stats[7], stats[8], stats[9]);
                Module1.SetCapsCollisionDamage(caps, stats[20], stats[21], stats[22], stats[23], stats[24], stats[25], stats[26], stats[27], stats[28], stats[29]);
                caps.m_nameOfCaps = 0;
                // Enemies 0 to 6 carry shot 0. Enemies 7 to 19 use shotTypes[7] to shotTypes[19],
                // since enemyIndex % 30 equals enemyIndex in this range.
                if (enemyIndex < 7)
                {
                    caps.m_shotTypeId = 0;
                }
                else
                {
                    caps.m_shotTypeId = shotTypes[enemyIndex % 30];
                }
                // interval equals enemyIndex here because enemyIndex stays below 20. The shot
                // interval therefore falls from 30 ticks for enemy 0 to 11 ticks for enemy 19.
                interval = enemyIndex % 20;
                caps.m_shotIntervalInTicks = 30 - interval;
                // This is integer division, so regen is 0 for enemies 0 to 14 and 1 for enemies 15
                // to 19.
                caps.m_regenlifeLevels = interval / 15;
                caps.m_topSpeed = 20.0f;
                definition = Module1.GetObjectDefinition(a_storage, Module1.AllocateObjectDefinition(a_storage));
                // Size grows by one eighth per enemy. Enemy 0 gives factor 1.0, a 32-unit box and
                // radii 90 and 256. Enemy 8 gives factor 2.0, a 64-unit box and radii 180 and 512.
                // Enemy 19 gives factor 3.375 and a 108-unit box.
                sizeFactor = interval * 0.125f + 1.0;
                size = (float)(sizeFactor * 32.0);
                box = definition.m_collissionBox;
                box.m_x = size;
                box.m_y = size;
                box.m_z = size;
                definition.m_interactionRadius = (float)(sizeFactor * 90.0);
                definition.m_interactionRadius2 = (float)(sizeFactor * 256.0);
                definition.m_name = 0;
                definition.m_objectCapsLinkInstance = capsLink;
                j = 0;
                do
                {
                    definition.m_possibleBonusIdToLeave[j] = 0;
                    j++;
                } while (j != 3);
                definition.m_startLifeLevels = startLife;
                definition.m_numberOfBonusIdsInList = 3;
                // The modulo plus one keeps i between 1 and 79, inside the 80 bonus slots; with
                // dropIndex at most 57, only bonusIds[1] to bonusIds[58] are reached. Example:
                // enemy 5 has dropIndex 15, so i is 16, giving bonusIds[16] and projectileDefs[6].
                i = dropIndex % 79 + 1;
                definition.m_dropObjectIds[0] = bonusIds[i];
                // The same i, taken modulo 10, picks which of the ten projectiles is the second
                // drop.
                definition.m_dropObjectIds[1] = projectileDefs[i % 10];
                definition.m_dropObjectIds[2] = 0;
                // Only the first two drop slots are counted; slot 2 is cleared to 0.
                definition.m_numberOfDropObjects = 2;
                // Every enemy uses start pattern 31; the placement code later tests this value
                // against 11 to choose a starting speed.
                definition.m_startBehaviourPattern = 31;
                definition.xtraFloat = 15.0f;
                definition.m_flags = 16;
                definition.m_startLifeLevels = 200.0f;
                // The enemy's id is stored under its loop index so placement can look it up by
                // enemy type.
                enemyDefs[enemyIndex] = definition.m_defId;
                enemyIndex++;
                startLife += 4;
                dropIndex += 3;
            } while (startLife != 80);
            // Gem slots are filled from 49 downward. At most 50 gems are placed, and a negative
            // gemIndex means every slot is taken.
            gemIndex = 49;
            capsLink = Module1.CreateObjectCapsLink(a_storage, Module1.AllocateObjectCaps(a_storage));
            // Reads the new caps straight from the storage arrays through the link's
            // m_objectCapsId. The gem gets neutral caps: no regen, armor 1 in every slot, and no
            // attack or collision damage.
            caps = a_storage.m_objectCapsDefs[a_storage.m_objectCaps[capsLink].m_objectCapsId];
            caps.m_regenlifeLevels = 0.0f;
            Module1.SetCapsArmorLevels(caps, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f);
            Module1.SetCapsDamage(caps, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
            Module1.SetCapsCollisionDamage(caps, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
            // The gem definition is taken directly from m_objectDefinitions at the allocated
            // index; its m_defId is what m_gemDef and every gem instance refer to.
            gemDefinition = a_storage.m_objectDefinitions[Module1.AllocateObjectDefinition(a_storage)];
            box = gemDefinition.m_collissionBox;
            box.m_x = 32.0f;
            box.m_y = 0.0f;
            box.m_z = 32.0f;
            gemDefinition.m_interactionRadius = 0.0f;
            gemDefinition.m_interactionRadius2 = 0.0f;
            gemDefinition.m_name = 0;
            gemDefinition.m_extendedTypeId = 16;
            gemDefinition.m_objectCapsLinkInstance = capsLink;
            i = 0;
            do
            {
                gemDefinition.m_possibleBonusIdToLeave[i] = 0;
                i++;
            } while (i != 3);
            gemDefinition.m_startLifeLevels = 10.0f;
            gemDefinition.m_numberOfBonusIdsInList = 0;
            gemDefinition.m_numberOfDropObjects = 0;
            gemDefinition.m_startBehaviourPattern = 23;
            gemDefinition.m_flags = 73;
            // These level settings are written whether or not instances are created later.
            a_storage.m_gemDef = gemDefinition.m_defId;
            a_storage.m_gemsToEndLevel = 4;
            // extraDefs[0] gets m_gemsToEndLevel (4) as its first value, a new block definition
            // and 64. Slots 1 to 4 get 1, 0 and 128. Because extrasLeft counts down, extraDefs[0]
            // is placed last and only appears if all five extras are placed.
            extraDefs[0] = Module1.CreateKeyedDefinition(a_storage, a_storage.m_gemsToEndLevel, Module1.CreateBlockDefinition(a_storage), 64.0f);
            i = 1;
            do
            {
                extraDefs[i] = Module1.CreateKeyedDefinition(a_storage, 1, 0, 128.0f);
                i++;
            } while (i != 5);
            // Rows and columns both start at 64 and step by 128, stopping at 8128. Each axis
            // therefore covers 63 tile centres (64, 192, ..., 8000), with row and column as the
            // matching tile indexes.
            row = 0;
            posZ = 64;
            do
            {
                column = 0;
                posX = 64;
                do
                {
                    // Only tiles whose number, taken as a byte, is below 10 are candidates for any
                    // placement.
                    if ((byte)Module1.GetTile(a_storage, column, row).m_tileNo < 10)
                    {
                        // NextRandom is called before the skip flag is tested. The random sequence
                        // therefore advances on every candidate tile, whether or not instances are
                        // being created. An enemy is placed when the draw from
                        // NextRandom(a_storage, 10) is below 2.
                        if (Module1.NextRandom(a_storage, 10) < 2 && a_skipInstanceCreation == 0)
                        {
                            // Maps the tile to an enemy type from 1 to 19, so enemyDefs[0] is
                            // never placed. Example: row 10, column 5 gives 3.17 + 5 = 8.17,
                            // truncated to 8; 8 mod 19 is 8, plus 1 gives type 9.
                            enemyType = (int)(row * 0.31746033f + column) % 19 + 1;
                            instance = Module1.GetObjectInstance(a_storage, Module1.AllocateObjectInstance(a_storage, enemyDefs[enemyType]));
                            // Instance fields are set before ResetObjectInstance is called.
                            // m_xtraInt is 255 for enemies, the gem slot for gems and 0 for
                            // extras.
                            instance.m_behaviourPattern = 0;
                            instance.m_previousPattern = 0;
                            instance.m_movementPattern = 0;
                            instance.m_creationTime = 0.0;
                            instance.m_currentLifeLevels = 100.0f;
                            instance.m_nextInteractionTime = 0;
                            instance.m_lastUpdateTime = 0.0;
                            instance.m_xtraByte = 0;
                            instance.m_xtraInt = 255;
                            instance.m_flags = 0;
                            Module1.ResetObjectInstance(a_storage, instance);
                            // Builds the start position in the shared movement value at the tile
                            // centre, with y left as cleared.
                            Module1.ClearMovement(movement);
                            movement.m_pos.m_x = posX;
                            movement.m_pos.m_z = posZ;
                            movement.m_acceleration = 0.0f;
                            definition = Module1.GetObjectDefinition(a_storage, enemyDefs[enemyType]);
                            // Every enemy definition above has start pattern 31, so these
                            // placements take the zero-speed branch and make no extra random draw.
                            // The other branch moves at 10 or -10, along x for odd patterns or z
                            // for even ones, depending on whether a draw is below 5.
                            if (definition.m_startBehaviourPattern < 11)
                            {
                                i = Module1.NextRandom(a_storage, 10);
                                if ((definition.m_startBehaviourPattern & 1) == 1)
                                {
                                    speed = movement.m_directionNSpeed;
                                    speed.m_x = (i < 5) ? 10.0f : -10.0f;
                                    speed.m_y = 0.0f;
                                    speed.m_z = 0.0f;
                                }
                                else
                                {
                                    speed = movement.m_directionNSpeed;
                                    speed.m_x = 0.0f;
                                    speed.m_y = 0.0f;
                                    speed.m_z = (i < 5) ? 10.0f : -10.0f;
                                }
                            }
                            else
                            {
                                speed = movement.m_directionNSpeed;
                                speed.m_x = 0.0f;
                                speed.m_y = 0.0f;
                                speed.m_z = 0.0f;
                            }
                            // Transfers the prepared movement into the instance's current
                            // movement, after which the shared value can be reused for the next
                            // enemy.
                            Module1.CopyMovement(instance.m_currentMovement, movement);
                            // Looks the definition up again through the instance's m_objectDefId
                            // and adds its linked caps into the instance's accumulated caps, with
                            // a count of 1.
                            Module1.AccumulateCaps(a_storage, instance.m_currentAccumulatedCaps, Module1.GetObjectDefinition(a_storage, instance.m_objectDefId).m_objectCapsLinkInstance, 1);
                        }
                        // A gem is placed when the draw from NextRandom(a_storage, 20) is below 2,
                        // but only while a slot is free; the draw happens even when every slot is
                        // full.
                        if (Module1.NextRandom(a_storage, 20) < 2 && gemIndex >= 0 && a_skipInstanceCreation == 0)
                        {
                            instance = Module1.GetObjectInstance(a_storage, Module1.AllocateObjectInstance(a_storage, gemDefinition.m_defId));
                            instance.m_behaviourPattern = 0;
                            instance.m_previousPattern = 0;
                            instance.m_movementPattern = 0;
                            instance.m_creationTime = 0.0;
                            instance.m_currentLifeLevels = 100.0f;
                            instance.m_nextInteractionTime = 0;
                            instance.m_lastUpdateTime = 0.0;
                            instance.m_xtraByte = 0;
                            // m_xtraInt stores the gem's slot, so the instance and the slot arrays
                            // m_gemPos, m_gemsRemoveTime and m_gems can be matched both ways.
                            instance.m_xtraInt = gemIndex;
                            instance.m_flags = 0;
                            Module1.ResetObjectInstance(a_storage, instance);
                            // Gems write their position straight into the instance's own movement
                            // instead of the shared value.
                            Module1.ClearMovement(instance.m_currentMovement);
                            instance.m_currentMovement.m_pos.m_x = posX;
                            instance.m_currentMovement.m_pos.m_z = posZ;
                            instance.m_currentMovement.m_acceleration = 0.0f;
                            // Records the slot's position, a remove time equal to the current
                            // storage time, and the instance id.
                            gemPos = a_storage.m_gemPos[gemIndex];
                            gemPos.m_x = posX;
                            gemPos.m_z = posZ;
                            a_storage.m_gemsRemoveTime[gemIndex] = a_storage.m_currentTime;
                            a_storage.m_gems[gemIndex] = instance.m_instanceId;
                            // The next gem goes into the slot below this one.
                            gemIndex--;
                        }
                        // Extras use the same one-in-ten test on a draw from NextRandom(a_storage,
                        // 20) and stop once all five have been placed.
                        if (Module1.NextRandom(a_storage, 20) < 2 && extrasLeft > 0 && a_skipInstanceCreation == 0)
                        {
                            // Decrementing first makes the indexes used 4, 3, 2, 1 and then 0.
                            extrasLeft = extrasLeft - 1;
                            instance = Module1.GetObjectInstance(a_storage, Module1.AllocateObjectInstance(a_storage, extraDefs[extrasLeft]));
                            instance.m_behaviourPattern = 0;
                            instance.m_previousPattern = 0;
                            instance.m_movementPattern = 0;
                            instance.m_creationTime = 0.0;
                            instance.m_currentLifeLevels = 100.0f;
                            instance.m_nextInteractionTime = 0;
                            instance.m_lastUpdateTime = 0.0;
                            instance.m_xtraByte = 0;
                            instance.m_xtraInt = 0;
                            instance.m_flags = 0;
                            Module1.ResetObjectInstance(a_storage, instance);
                            Module1.ClearMovement(instance.m_currentMovement);
                            instance.m_currentMovement.m_pos.m_x = posX;
                            instance.m_currentMovement.m_pos.m_z = posZ;
                            instance.m_currentMovement.m_acceleration = 0.0f;
                        }
                    }
                    // posX and column advance together: column is the index given to GetTile, and
                    // posX is the world coordinate of that tile's centre.
                    column++;
                    posX += 128;
                } while (posX != 8128);
                row++;
                posZ += 128;
            } while (posZ != 8128);
            // The gem count is 50 whenever creation was not skipped and 0 otherwise.
            a_storage.m_gemCnt = (byte)((a_skipInstanceCreation != 0) ? 0 : 50);
            // The tile lists are cleared and then relinked after all placement, so the linking
            // covers every instance created above.
            Module1.ClearTileObjectLists(a_storage);
            Module1.LinkObjectsToTiles(a_storage);
        }

        /// <summary>
        /// Gives a caps object its armor, collision-damage and attack-damage arrays, each with 11
        /// floats. Every caps object made with new ObjectCaps() needs these before any code writes
        /// into the arrays.
        /// </summary>
        internal static void AllocateCapsArrays(BackEndXNA.ObjectCaps a_val)
        {
            a_val.m_armorFactors = new float[11];
            a_val.m_damageStatsOnCollission = new float[11];
            a_val.m_attackDamage = new float[11];
        }

        /// <summary>
        /// Replaces every slot of a_objects with a new caps object that has its arrays.
        /// </summary>
        internal static void AllocateObjectCapsArray(BackEndXNA.ObjectCaps[] a_objects)
        {
            int index = 0;
            // The length check is needed because a do-while runs its body once before testing.
            // Without it, an empty array would throw on index 0. A null array throws when Length
            // is read.
            if (0 != a_objects.Length)
            {
                do
                {
                    a_objects[index] = new BackEndXNA.ObjectCaps();
                    AllocateCapsArrays(a_objects[index]);
                    index++;
                } while (index != a_objects.Length);
            }
        }

        /// <summary>
        /// Gives a player a 16-slot inventory and the three 11-float arrays of its accumulated
        /// caps. m_currentAccumulatedCaps must already be non-null, since only its arrays are
        /// created here.
        /// </summary>
        internal static void AllocatePlayerArrays(BackEndXNA.PlayerInstance a_player)
        {
            a_player.m_inventory = new int[16];
            BackEndXNA.ObjectCaps m_currentAccumulatedCaps = a_player.m_currentAccumulatedCaps;
            m_currentAccumulatedCaps.m_armorFactors = new float[11];
            m_currentAccumulatedCaps.m_damageStatsOnCollission = new float[11];
            m_currentAccumulatedCaps.m_attackDamage = new float[11];
        }

        /// <summary>
        /// Replaces every player slot with a new player and its arrays, using the same empty-array
        /// guard as the other allocators.
        /// </summary>
        internal static void AllocatePlayers(BackEndXNA.PlayerInstance[] a_players)
        {
            int index = 0;
            if (0 != a_players.Length)
            {
                do
                {
                    a_players[index] = new BackEndXNA.PlayerInstance();
                    AllocatePlayerArrays(a_players[index]);
                    index++;
                } while (index != a_players.Length);
            }
        }

        /// <summary>
        /// Each new definition gets two 3-byte lists: the bonus slots and the drop slots. They
        /// match the three-slot loops and drop indexes 0 to 2 used in PopulateTestMap.
        /// </summary>
        internal static void AllocateObjectDefinitions(BackEndXNA.ObjectDefinition[] a_objects)
        {
            int index = 0;
            if (0 != a_objects.Length)
            {
                do
                {
                    a_objects[index] = new BackEndXNA.ObjectDefinition();
                    BackEndXNA.ObjectDefinition item = a_objects[index];
                    item.m_possibleBonusIdToLeave = new byte[3];
                    item.m_dropObjectIds = new byte[3];
                    index++;
                } while (index != a_objects.Length);
            }
        }

        /// <summary>
        /// Creates the three 11-float arrays of the instance's accumulated caps; the caps object
        /// itself must already exist.
        /// </summary>
        internal static void AllocateInstanceArrays(BackEndXNA.ObjectInstance a_objectInstance)
        {
            BackEndXNA.ObjectCaps m_currentAccumulatedCaps = a_objectInstance.m_currentAccumulatedCaps;
            m_currentAccumulatedCaps.m_armorFactors = new float[11];
            m_currentAccumulatedCaps.m_damageStatsOnCollission = new float[11];
            m_currentAccumulatedCaps.m_attackDamage = new float[11];
        }

        /// <summary>
        /// Creates each link, then the caps arrays of the instance it holds. This relies on a new
        /// link already containing an m_objectInstance.
        /// </summary>
        internal static void AllocateObjectInstances(BackEndXNA.ObjectInstanceLink[] a_link)
        {
            int index = 0;
            if (0 != a_link.Length)
            {
                do
                {
                    a_link[index] = new BackEndXNA.ObjectInstanceLink();
                    AllocateInstanceArrays(a_link[index].m_objectInstance);
                    index++;
                } while (index != a_link.Length);
            }
        }

        /// <summary>
        /// Fills every slot with a default bonus definition; no inner arrays are created.
        /// </summary>
        internal static void AllocateBonuses(BackEndXNA.BonusDefinition[] a_array)
        {
            int index = 0;
            if (0 != a_array.Length)
            {
                do
                {
                    a_array[index] = new BackEndXNA.BonusDefinition();
                    index++;
                } while (index != a_array.Length);
            }
        }

        /// <summary>
        /// Fills every slot with a default ship type, with the same empty-array guard as the other
        /// allocators.
        /// </summary>
        internal static void AllocateShipTypes(BackEndXNA.ShipType[] a_array)
        {
            int index = 0;
            if (0 != a_array.Length)
            {
                do
                {
                    a_array[index] = new BackEndXNA.ShipType();
                    index++;
                } while (index != a_array.Length);
            }
        }
    }
