partial class Module1
{
/// <summary>
/// Zeroes all 11 collision slots and then writes the ten arguments into slots 1 to 10, so slot 0
/// always ends at 0. AccumulateCaps and ApplyCollisionDamage read all 11 slots, so the array must
/// hold at least 11 entries.
/// </summary>
internal static void SetCapsCollisionDamage(BackEndXNA.ObjectCaps a_caps, float a_fire, float a_electric, float a_lazer, float a_lightning, float a_phasing, float a_electroMagneticImpact, float a_electroMagneticPulse, float a_custom1, float a_custom2, float a_custom3)
{
	float[] damageStats;
	int i;
	damageStats = a_caps.m_damageStatsOnCollission;
	i = 0;
	do
	{
		damageStats[i] = 0.0f;
		i = i + 1;
	} while (i != 11);
	damageStats[1] = a_fire;
	damageStats[2] = a_electric;
	damageStats[3] = a_lazer;
	damageStats[4] = a_lightning;
	damageStats[5] = a_phasing;
	damageStats[6] = a_electroMagneticImpact;
	damageStats[7] = a_electroMagneticPulse;
	damageStats[8] = a_custom1;
	damageStats[9] = a_custom2;
	damageStats[10] = a_custom3;
}
/// <summary>
/// Creates a caps entry and a link to it, and returns the link id rather than the caps index. Armor
/// and collision damage are uniform over all ten damage arguments. a_attackDamage goes only into
/// the third SetCapsDamage argument, the slot that CreateShotDefinition fills for damage type 2.
/// Shots fire every 30 ticks, one at a time, at top speed 30.
/// </summary>
internal static byte CreateObjectCaps(BackEndXNA.PreAllocatedStorage a_storage, float a_armorVal, float a_attackDamage, float a_collissionDamage, byte a_shotType, float a_regenlifeLevel, sbyte[] a_name)
{
	byte capsLinkId;
	BackEndXNA.ObjectCaps caps;
	capsLinkId = CreateObjectCapsLink(a_storage, AllocateObjectCaps(a_storage));
	caps = a_storage.m_objectCapsDefs[a_storage.m_objectCaps[capsLinkId].m_objectCapsId];
	SetCapsArmorLevels(caps, a_armorVal, a_armorVal, a_armorVal, a_armorVal, a_armorVal, a_armorVal, a_armorVal, a_armorVal, a_armorVal, a_armorVal);
	SetCapsDamage(caps, 0.0f, 0.0f, a_attackDamage, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
	SetCapsCollisionDamage(caps, a_collissionDamage, a_collissionDamage, a_collissionDamage, a_collissionDamage, a_collissionDamage, a_collissionDamage, a_collissionDamage, a_collissionDamage, a_collissionDamage, a_collissionDamage);
	caps.m_nameOfCaps = AddString(a_name, a_storage);
	caps.m_shotTypeId = a_shotType;
	caps.m_shotIntervalInTicks = 30.0;
	caps.m_simShotCount = 1;
	caps.m_regenlifeLevels = a_regenlifeLevel;
	caps.m_topSpeed = 30.0f;
	return capsLinkId;
}
/// <summary>
/// A bump allocator over m_players: it returns the current upper cursor and advances it, and it
/// never takes a slot back. pos and nextPos - 1 are the same value. Because the cursor is a byte,
/// it wraps to 0 after 255. The slot's m_instanceId is set to its index, which
/// SetPlayerInstanceAttributes later returns.
/// </summary>
internal static byte AllocatePlayer(BackEndXNA.PreAllocatedStorage a_storage)
{
	BackEndXNA.PlayerInstance player;
	byte pos;
	byte nextPos;
	pos = a_storage.m_upperPlayerMemoryPos;
	player = a_storage.m_players[pos];
	nextPos = (byte)(pos + 1);
	a_storage.m_upperPlayerMemoryPos = nextPos;
	pos = (byte)(nextPos - 1);
	player.m_instanceId = pos;
	return pos;
}
/// <summary>
/// Puts a player into a starting state. Acceleration and direction are zeroed and all 16 inventory
/// slots are cleared. Ship type, caps link and both life levels are set, the accumulated top speed
/// is fixed at 100 and flags are cleared. The player's position is not changed.
/// </summary>
internal static byte SetPlayerInstanceAttributes(BackEndXNA.PlayerInstance a_player, byte a_shipId, byte objectCapsId, float a_lifeLevels)
{
	BackEndXNA.MovementValues movement;
	BackEndXNA.Vector direction;
	byte i;
	movement = a_player.m_currentMovement;
	movement.m_acceleration = 0.0f;
	direction = movement.m_directionNSpeed;
	direction.m_x = 0.0f;
	direction.m_y = 0.0f;
	direction.m_z = 0.0f;
	i = 0;
	do
	{
		a_player.m_inventory[i] = 0;
		i = (byte)(i + 1);
	} while (i != 16);
	a_player.m_objectCapsLinkInstanceId = objectCapsId;
	a_player.m_shipTypeId = a_shipId;
	a_player.m_currentLifeLevels = a_lifeLevels;
	a_player.m_startLifeLevels = a_lifeLevels;
	a_player.m_currentAccumulatedCaps.m_topSpeed = 100.0f;
	a_player.m_flags = 0;
	return a_player.m_instanceId;
}
/// <summary>
/// Uses the same bump scheme as AllocatePlayer, applied to object definitions. The m_defId stored
/// here is the value every Create*Definition builder returns.
/// </summary>
internal static byte AllocateObjectDefinition(BackEndXNA.PreAllocatedStorage a_storage)
{
	BackEndXNA.ObjectDefinition definition;
	byte pos;
	byte nextPos;
	pos = a_storage.m_upperObjectDefinitionMemoryPos;
	definition = a_storage.m_objectDefinitions[pos];
	nextPos = (byte)(pos + 1);
	a_storage.m_upperObjectDefinitionMemoryPos = nextPos;
	pos = (byte)(nextPos - 1);
	definition.m_defId = pos;
	return pos;
}
internal static BackEndXNA.ObjectDefinition GetObjectDefinition(BackEndXNA.PreAllocatedStorage a_storage, byte a_objDefId)
{
	return a_storage.m_objectDefinitions[a_objDefId];
}
/// <summary>
/// A general definition builder with a 32-unit collision cube and interaction radii of 90 and 128.
/// The name is stored through AddString. All three bonus slots get a_bonusId, and there is exactly
/// one drop object. Returns the index of the new definition.
/// </summary>
internal static byte CreateObjectDefinition(BackEndXNA.PreAllocatedStorage a_storage, sbyte[] a_name, byte a_objectCapsLinkInstance, byte a_startPattern, byte a_bonusId, byte a_dropObjectId, float a_lifeLevels, int a_flags)
{
	byte defId;
	BackEndXNA.ObjectDefinition definition;
	BackEndXNA.Vector box;
	int i;
	defId = AllocateObjectDefinition(a_storage);
	definition = a_storage.m_objectDefinitions[defId];
	box = definition.m_collissionBox;
	box.m_x = 32.0f;
	box.m_y = 32.0f;
	box.m_z = 32.0f;
	definition.m_interactionRadius = 90.0f;
	definition.m_interactionRadius2 = 128.0f;
	definition.m_name = AddString(a_name, a_storage);
	definition.m_objectCapsLinkInstance = a_objectCapsLinkInstance;
	i = 0;
	do
	{
		definition.m_possibleBonusIdToLeave[i] = a_bonusId;
		i = i + 1;
	} while (i != 3);
	definition.m_startLifeLevels = a_lifeLevels;
	definition.m_numberOfBonusIdsInList = 3;
	definition.m_dropObjectIds[0] = a_dropObjectId;
	definition.m_numberOfDropObjects = 1;
	definition.m_startBehaviourPattern = a_startPattern;
	definition.m_flags = a_flags;
	return definition.m_defId;
}
/// <summary>
/// Hands out an object instance slot. The first 2048 ids come straight from the upper cursor; after
/// that, ids are popped from the free stack that FreeObjectInstance pushes onto. If the stack is
/// empty, it returns 0 without touching any slot.
/// </summary>
internal static int AllocateObjectInstance(BackEndXNA.PreAllocatedStorage a_storage, byte a_defId)
{
	int upperPos;
	int instanceId;
	int freeStackPos;
	BackEndXNA.ObjectInstanceLink link;
	BackEndXNA.ObjectInstance instance;
	upperPos = a_storage.m_upperObjectInstanceMemoryPos;
	if (upperPos < 2048)
	{
		instanceId = upperPos;
		a_storage.m_upperObjectInstanceMemoryPos = upperPos + 1;
	}
	else
	{
		freeStackPos = a_storage.m_objectInstanceFreeStackPos;
		if (freeStackPos < 1)
		{
			return 0;
		}
		freeStackPos = freeStackPos - 1;
		a_storage.m_objectInstanceFreeStackPos = freeStackPos;
		instanceId = a_storage.m_objectInstanceFreeStack[freeStackPos];
	}
	// Clears the slot's list link and gives the instance its own id, a zero next interaction time
	// and the definition id. ResetObjectInstance later reads that definition id.
	link = a_storage.m_objectInstances[instanceId];
	link.m_nextObjectInstance = 0;
	instance = link.m_objectInstance;
	instance.m_instanceId = instanceId;
	instance.m_nextInteractionTime = 0;
	instance.m_objectDefId = a_defId;
	return instanceId;
}
internal static double GetCurrentTime(BackEndXNA.PreAllocatedStorage a_storage)
{
	return a_storage.m_currentTime;
}
/// <summary>
/// Fills a_accumulated by walking the caps link chain from a_objectCapsLinkId until it reaches a
/// link whose m_nextLinkInstance is 0. A start id of 0 means no caps and leaves a_accumulated
/// unchanged. The 11 armor, attack and collision slots, plus regen, acceleration and top speed, are
/// summed over every caps in the chain. Without a reset, the sums add onto whatever a_accumulated
/// already held.
/// </summary>
internal static void AccumulateCaps(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectCaps a_accumulated, byte a_objectCapsLinkId, byte a_resetCapsFirst)
{
	BackEndXNA.ObjectCaps caps;
	byte shotCount;
	byte shotType;
	BackEndXNA.ObjectCapsLinkInstance link;
	int shotTypeChanged;
	float shotSourceCount;
	shotTypeChanged = 0;
	shotSourceCount = 0.0f;
	if (a_objectCapsLinkId != 0)
	{
		if (a_resetCapsFirst != 0)
		{
			ClearObjectCaps(a_accumulated);
		}
		// The shot count restarts at 1 on every call, even when a_resetCapsFirst is 0.
		a_accumulated.m_simShotCount = 1;
		link = a_storage.m_objectCaps[a_objectCapsLinkId];
		float[] accArmor;
		float[] accAttack;
		float[] accCollission;
		accArmor = a_accumulated.m_armorFactors;
		accAttack = a_accumulated.m_attackDamage;
		accCollission = a_accumulated.m_damageStatsOnCollission;
		do
		{
			caps = a_storage.m_objectCapsDefs[link.m_objectCapsId];
			int i;
			float[] armor;
			float[] attack;
			float[] collission;
			armor = caps.m_armorFactors;
			attack = caps.m_attackDamage;
			collission = caps.m_damageStatsOnCollission;
			i = 0;
			do
			{
				accArmor[i] = (float)((double)accArmor[i] + (double)armor[i]);
				accAttack[i] = (float)((double)accAttack[i] + (double)attack[i]);
				accCollission[i] = (float)((double)accCollission[i] + (double)collission[i]);
				i = i + 1;
			} while (i != 11);
			a_accumulated.m_regenlifeLevels = (float)((double)caps.m_regenlifeLevels + (double)a_accumulated.m_regenlifeLevels);
			a_accumulated.m_topAcceleration = (float)((double)caps.m_topAcceleration + (double)a_accumulated.m_topAcceleration);
			a_accumulated.m_topSpeed = (float)((double)caps.m_topSpeed + (double)a_accumulated.m_topSpeed);
			// A nonzero shot type in a later caps overrides the earlier one. Switching to a
			// different type discards the shot sources counted so far, so only caps after the last
			// switch shape the interval.
			shotType = caps.m_shotTypeId;
			if (shotType != 0)
			{
				if (shotType == a_accumulated.m_shotTypeId)
				{
					shotTypeChanged = 0;
				}
				else
				{
					shotTypeChanged = 1;
				}
				a_accumulated.m_shotTypeId = shotType;
			}
			if (shotTypeChanged == 1)
			{
				shotSourceCount = 0.0f;
				shotTypeChanged = 0;
				a_accumulated.m_simShotCount = 1;
			}
			// Each caps with a positive interval counts as one shot source. The interval uses only
			// the current caps' value, stretched by a quarter per simultaneous shot and divided by
			// the number of sources. Two caps of one type, each with interval 30 and one shot,
			// give 30*1.25/1 = 37.5 and then 30*1.25/2 = 18.75.
			if (caps.m_shotIntervalInTicks > 0.0)
			{
				shotSourceCount = shotSourceCount + 1.0f;
				byte accShotCount;
				byte capsShotCount;
				accShotCount = a_accumulated.m_simShotCount;
				capsShotCount = caps.m_simShotCount;
				if (accShotCount > capsShotCount)
				{
					shotCount = accShotCount;
				}
				else
				{
					shotCount = capsShotCount;
				}
				a_accumulated.m_simShotCount = shotCount;
				a_accumulated.m_shotIntervalInTicks = (float)(caps.m_shotIntervalInTicks * ((float)shotCount * 0.25 + 1.0) / shotSourceCount);
			}
			// Moves to the next link. The loop stops after the link whose next id is 0 has been
			// summed.
			a_objectCapsLinkId = link.m_nextLinkInstance;
			link = a_storage.m_objectCaps[a_objectCapsLinkId];
		} while (a_objectCapsLinkId != 0);
	}
}
/// <summary>
/// Restarts an instance from its definition. It restores the behaviour pattern and life, stamps the
/// current time as creation time, clears movement, zeroes the start position and direction, and
/// rebuilds the accumulated caps with a reset. m_objectDefId must already be set before this is
/// called.
/// </summary>
internal static void ResetObjectInstance(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj)
{
	BackEndXNA.Vector startPosition;
	BackEndXNA.Vector startDirection;
	BackEndXNA.ObjectDefinition definition;
	definition = a_storage.m_objectDefinitions[a_obj.m_objectDefId];
	a_obj.m_behaviourPattern = definition.m_startBehaviourPattern;
	a_obj.m_previousPattern = 0;
	a_obj.m_creationTime = a_storage.m_currentTime;
	a_obj.m_currentLifeLevels = definition.m_startLifeLevels;
	ClearMovement(a_obj.m_currentMovement);
	a_obj.m_movementPattern = 0;
	a_obj.m_nextInteractionTime = 0;
	startPosition = a_obj.m_startPosition;
	startPosition.m_x = 0.0f;
	startPosition.m_y = 0.0f;
	startPosition.m_z = 0.0f;
	startDirection = a_obj.m_startDirection;
	startDirection.m_x = 0.0f;
	startDirection.m_y = 0.0f;
	startDirection.m_z = 0.0f;
	AccumulateCaps(a_storage, a_obj.m_currentAccumulatedCaps, definition.m_objectCapsLinkInstance, 1);
}
internal static BackEndXNA.ObjectInstance GetObjectInstance(BackEndXNA.PreAllocatedStorage a_storage, int a_objId)
{
	return a_storage.m_objectInstances[a_objId].m_objectInstance;
}
/// <summary>
/// Pushes the instance's id onto the free stack and zeroes the instance's m_instanceId.
/// AllocateObjectInstance only reuses such ids once its upper cursor has reached 2048.
/// </summary>
internal static void FreeObjectInstance(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj)
{
	int instanceId;
	int freeStackPos;
	instanceId = a_obj.m_instanceId;
	a_obj.m_instanceId = 0;
	freeStackPos = a_storage.m_objectInstanceFreeStackPos;
	a_storage.m_objectInstanceFreeStack[freeStackPos] = instanceId;
	freeStackPos = freeStackPos + 1;
	a_storage.m_objectInstanceFreeStackPos = freeStackPos;
}
/// <summary>
/// Saves the current position and direction as the start values. SentryMovement uses them as the
/// patrol origin and CircleMovement uses them as the circle centre. Nothing is saved when the
/// previous pattern is 5 or higher, so the old start values remain.
/// </summary>
internal static void StoreStartMovement(BackEndXNA.ObjectInstance a_obj)
{
	BackEndXNA.MovementValues movement;
	BackEndXNA.Vector direction;
	BackEndXNA.Vector startPosition;
	BackEndXNA.Vector position;
	BackEndXNA.Vector startDirection;
	if (a_obj.m_previousPattern < 5)
	{
		movement = a_obj.m_currentMovement;
		position = movement.m_pos;
		startPosition = a_obj.m_startPosition;
		startPosition.m_x = position.m_x;
		startPosition.m_y = position.m_y;
		startPosition.m_z = position.m_z;
		direction = movement.m_directionNSpeed;
		startDirection = a_obj.m_startDirection;
		startDirection.m_x = direction.m_x;
		startDirection.m_y = direction.m_y;
		startDirection.m_z = direction.m_z;
	}
}
/// <summary>
/// Copies acceleration, direction and position component by component into the destination's own
/// vectors.
/// </summary>
internal static void CopyMovement(BackEndXNA.MovementValues a_dest, BackEndXNA.MovementValues a_src)
{
	a_dest.m_acceleration = a_src.m_acceleration;
	BackEndXNA.Vector destDirection;
	BackEndXNA.Vector srcDirection;
	BackEndXNA.Vector srcPosition;
	BackEndXNA.Vector destPosition;
	srcDirection = a_src.m_directionNSpeed;
	destDirection = a_dest.m_directionNSpeed;
	destDirection.m_x = srcDirection.m_x;
	destDirection.m_y = srcDirection.m_y;
	destDirection.m_z = srcDirection.m_z;
	srcPosition = a_src.m_pos;
	destPosition = a_dest.m_pos;
	destPosition.m_x = srcPosition.m_x;
	destPosition.m_y = srcPosition.m_y;
	destPosition.m_z = srcPosition.m_z;
}
/// <summary>
/// Fields that ResetObjectInstance does not touch are zeroed explicitly here, such as last update
/// time, the extra byte and int, and flags. ResetObjectInstance then sets the behaviour pattern,
/// creation time and life from the definition. CopyMovement has to run last because the reset
/// clears the movement.
/// </summary>
internal static int CreateObjectInstance(BackEndXNA.PreAllocatedStorage a_storage, float a_lifeLevels, BackEndXNA.MovementValues a_currentMovement, byte a_defId)
{
	int instanceId;
	BackEndXNA.ObjectInstance instance;
	instanceId = AllocateObjectInstance(a_storage, a_defId);
	instance = a_storage.m_objectInstances[instanceId].m_objectInstance;
	instance.m_behaviourPattern = 0;
	instance.m_previousPattern = 0;
	instance.m_movementPattern = 0;
	instance.m_creationTime = 0.0;
	instance.m_currentLifeLevels = a_lifeLevels;
	instance.m_nextInteractionTime = 0;
	instance.m_lastUpdateTime = 0.0;
	instance.m_xtraByte = 0;
	instance.m_xtraInt = 0;
	instance.m_flags = 0;
	ResetObjectInstance(a_storage, instance);
	CopyMovement(instance.m_currentMovement, a_currentMovement);
	return instance.m_instanceId;
}
internal static void SetTile(BackEndXNA.PreAllocatedStorage a_storage, int a_x, int a_y, byte a_tileNo, int a_objectLinkId)
{
	BackEndXNA.Tile tile;
	tile = a_storage.m_tileMap[(a_y - a_x / 63) * 63 + a_x];
	tile.m_objectInstanceLinkId = a_objectLinkId;
	// The tile number is stored as an sbyte, so values from 128 to 255 become negative; for
	// example, 200 is stored as -56. IsBlockingTile treats negative tile numbers as non-blocking.
	tile.m_tileNo = (sbyte)a_tileNo;
}
/// <summary>
/// Adding 254 in byte arithmetic maps tile numbers 2 to 5 onto 0 to 3 and pushes every other value
/// above 3. For example, tile 2 gives 256, which wraps to 0 and counts as a push tile. Tile 1 gives
/// 255 and tile 6 gives 4, so neither counts.
/// </summary>
internal static int IsPushTile(byte a_tileNo)
{
	int result;
	if ((byte)(a_tileNo + 254) <= 3)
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
/// Tile numbers above 9 block everyone. Tiles 0 to 9 and negative numbers do not block, with one
/// exception: push tiles block player 1 when the player was not pushed. Each push tile blocks only
/// one direction of travel: 2 blocks negative x, 3 positive x, 4 negative z and 5 positive z. The
/// direction is always read from m_players[1].
/// </summary>
internal static int IsBlockingTile(BackEndXNA.PreAllocatedStorage a_storage, int a_tileX, int a_tileY, int a_player, int a_playerWasPushed)
{
	byte tileNoUnsigned;
	sbyte tileNo;
	BackEndXNA.Vector direction;
	tileNo = GetTile(a_storage, a_tileX, a_tileY).m_tileNo;
	if (!(tileNo > 9))
	{
		// A negative sbyte becomes 128 to 255 here. For example, -1 becomes 255, which turns into
		// 253 after adding 254, so it is not a push tile.
		tileNoUnsigned = (byte)tileNo;
		if ((byte)(tileNoUnsigned + 254) <= 3)
		{
			if (a_player == 1)
			{
				if (a_playerWasPushed == 0)
				{
					direction = a_storage.m_players[1].m_currentMovement.m_directionNSpeed;
					if (direction.m_x < 0.0f)
					{
						if (tileNo == 2)
						{
							return 1;
						}
					}
					if (direction.m_x > 0.0f)
					{
						if (tileNo == 3)
						{
							return 1;
						}
					}
					if (direction.m_z < 0.0f)
					{
						if (tileNo == 4)
						{
							return 1;
						}
					}
					if (direction.m_z > 0.0f)
					{
						if (tileNo == 5)
						{
							return 1;
						}
					}
				}
			}
		}
	}
	else
	{
		return 1;
	}
	return 0;
}
internal static float Abs(float a_val)
{
	float result = 0.0f;
	if (a_val < 0.0f)
	{
		result = -a_val;
	}
	else
	{
		result = a_val;
	}
	return result;
}
/// <summary>
/// Treats each box as axis-aligned, centred on its position, with full widths along each axis. Any
/// axis where the centre distance exceeds half the summed widths separates the boxes; an exact
/// touch still counts as overlap. For example, x centres at 0 and 100 with widths 64 and 128 give a
/// limit of 96, and 100 &gt; 96 returns 0.
/// </summary>
internal static int BoxesOverlap(BackEndXNA.Vector a_pos1, BackEndXNA.Vector a_box1, BackEndXNA.Vector a_pos2, BackEndXNA.Vector a_box2)
{
	float delta = 0.0f;
	float distance = 0.0f;
	delta = (float)((double)a_pos1.m_x - (double)a_pos2.m_x);
	if (delta < 0.0f)
	{
		distance = -delta;
	}
	else
	{
		distance = delta;
	}
	if (distance > a_box1.m_x * 0.5 + a_box2.m_x * 0.5)
	{
		return 0;
	}
	delta = (float)((double)a_pos1.m_y - (double)a_pos2.m_y);
	if (delta < 0.0f)
	{
		distance = -delta;
	}
	else
	{
		distance = delta;
	}
	if (distance > a_box1.m_y * 0.5 + a_box2.m_y * 0.5)
	{
		return 0;
	}
	delta = (float)((double)a_pos1.m_z - (double)a_pos2.m_z);
	if (delta < 0.0f)
	{
		distance = -delta;
	}
	else
	{
		distance = delta;
	}
	if (distance > a_box1.m_z * 0.5 + a_box2.m_z * 0.5)
	{
		return 0;
	}
	return 1;
}
/// <summary>
/// Tile (x, y) is a 128-unit square centred at ((x+0.5)*128, (y+0.5)*128), with the tile's y
/// mapping to world z. Tile 0,0 is centred at 64, 64. The 1000-unit height centred on y 0 makes
/// height rarely separate the boxes. Returns 1 only when the boxes overlap and the tile also
/// blocks. The blocking lookup is skipped when there is no overlap.
/// </summary>
internal static int CollidesWithTile(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.Vector a_pos, BackEndXNA.Vector a_box, int a_tileX, int a_tileY, int a_player, int a_playerWasPushed)
{
	BackEndXNA.Vector tilePos;
	BackEndXNA.Vector tileBox;
	int overlaps = 0;
	int blocked = 0;
	tilePos = new BackEndXNA.Vector();
	tileBox = new BackEndXNA.Vector();
	tilePos.m_x = (float)(((float)a_tileX + 0.5) * 128.0);
	tilePos.m_y = 0.0f;
	tilePos.m_z = (float)(((float)a_tileY + 0.5) * 128.0);
	tileBox.m_x = 128.0f;
	tileBox.m_y = 1000.0f;
	tileBox.m_z = 128.0f;
	overlaps = BoxesOverlap(a_pos, a_box, tilePos, tileBox);
	if (overlaps == 0)
	{
		return 0;
	}
	blocked = IsBlockingTile(a_storage, a_tileX, a_tileY, a_player, a_playerWasPushed);
	if (blocked == 0)
	{
		return 0;
	}
	return overlaps;
}
/// <summary>
/// Advances an object by its direction times the time since m_lastUpdateTime, which this method
/// does not update. The move is accepted only if the target stays on the map and clears the four
/// surrounding tiles. Returns 1 on success, with the new position written. On failure it returns 0
/// and leaves the position unchanged; depending on flag bits, it may also set life to -1.
/// </summary>
internal static int MoveObject(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage)
{
	BackEndXNA.Vector target;
	BackEndXNA.Vector direction;
	BackEndXNA.Vector position;
	int collides = 0;
	BackEndXNA.MovementValues movement;
	int tileX = 0;
	int tileZ = 0;
	float elapsed = 0.0f;
	target = new BackEndXNA.Vector();
	elapsed = (float)(a_storage.m_currentTime - a_obj.m_lastUpdateTime);
	movement = a_obj.m_currentMovement;
	direction = movement.m_directionNSpeed;
	// The stored direction is multiplied by (1 + acceleration) in place. With a nonzero
	// acceleration, the speed therefore compounds on each call; an acceleration of 0 leaves it
	// unchanged.
	direction.m_x = (float)((movement.m_acceleration + 1.0) * direction.m_x);
	direction.m_y = (float)((movement.m_acceleration + 1.0) * direction.m_y);
	direction.m_z = (float)((movement.m_acceleration + 1.0) * direction.m_z);
	target.m_x = (float)(movement.m_pos.m_x + (double)direction.m_x * (double)elapsed);
	target.m_y = (float)((double)movement.m_directionNSpeed.m_y * (double)elapsed + movement.m_pos.m_y);
	target.m_z = (float)((double)movement.m_directionNSpeed.m_z * (double)elapsed + movement.m_pos.m_z);
	// x and z must stay within 0 to 8064, which is 63 tiles of 128. Leaving that range fails the
	// move and, with flag bit 4, kills the object. A negative target y keeps the old height
	// instead of failing.
	if (!(target.m_x < 0.0f) && !(target.m_x > 8064.0))
	{
		if (target.m_y < 0.0f)
		{
			target.m_y = a_obj.m_currentMovement.m_pos.m_y;
		}
		if (!(target.m_z < 0.0f) && !(target.m_z > 8064.0))
		{
			// The tile index is x/128 - 0.5, truncated toward zero. A target x of 200 gives
			// 1.0625, so tile 1 is checked along with its neighbour, tile 2. Any x below 192 gives
			// tile 0; for example, x 32 gives -0.25, which truncates to 0.
			tileX = (int)(target.m_x * 0.0078125 - 0.5);
			tileZ = (int)(target.m_z * 0.0078125 - 0.5);
			// Checks a 2x2 block of tiles starting at the computed one. Because player is passed
			// as 0, push tiles never block objects.
			collides = CollidesWithTile(a_storage, target, a_objDef.m_collissionBox, tileX, tileZ, 0, 0);
			collides = collides | CollidesWithTile(a_storage, target, a_objDef.m_collissionBox, tileX + 1, tileZ, 0, 0);
			collides = collides | CollidesWithTile(a_storage, target, a_objDef.m_collissionBox, tileX, tileZ + 1, 0, 0);
			if ((CollidesWithTile(a_storage, target, a_objDef.m_collissionBox, tileX + 1, tileZ + 1, 0, 0) | collides) == 0)
			{
				position = a_obj.m_currentMovement.m_pos;
				position.m_x = target.m_x;
				position.m_y = target.m_y;
				position.m_z = target.m_z;
				return 1;
			}
			// With flag bit 2, hitting a blocking tile sets life to -1.
			if ((a_objDef.m_flags & 2) == 2)
			{
				a_obj.m_currentLifeLevels = -1.0f;
			}
			return 0;
		}
		if ((a_objDef.m_flags & 4) == 4)
		{
			a_obj.m_currentLifeLevels = -1.0f;
		}
		return 0;
	}
	if ((a_objDef.m_flags & 4) == 4)
	{
		a_obj.m_currentLifeLevels = -1.0f;
	}
	return 0;
}
internal static float AbsoluteValue(float a_val)
{
	float result = 0.0f;
	if (a_val < 0.0f)
	{
		result = -a_val;
	}
	else
	{
		result = a_val;
	}
	return result;
}
/// <summary>
/// Modes 0 and 1 patrol along one axis: mode 1 along x, mode 0 along z. They reverse that axis once
/// the object is at least m_xtraInt units from its start, then move. Modes 2 and above simply move
/// and bounce back when blocked.
/// </summary>
internal static void SentryMovement(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage, int a_horisontalSentry)
{
	int distance = 0;
	float absDelta = 0.0f;
	float delta = 0.0f;
	BackEndXNA.Vector direction;
	BackEndXNA.MovementValues movement;
	if (a_horisontalSentry < 2)
	{
		a_obj.m_nextInteractionTime = 0;
		if (a_horisontalSentry == 1)
		{
			movement = a_obj.m_currentMovement;
			delta = (float)((double)a_obj.m_startPosition.m_x - (double)movement.m_pos.m_x);
			if (delta < 0.0f)
			{
				absDelta = -delta;
			}
			else
			{
				absDelta = delta;
			}
			// The distance is truncated to an int before it is compared with m_xtraInt. For
			// example, with start x 1000, a position of 1256.7 gives 256, which triggers the
			// reversal when m_xtraInt is 256.
			distance = (int)absDelta;
		}
		else
		{
			movement = a_obj.m_currentMovement;
			delta = (float)((double)a_obj.m_startPosition.m_z - (double)movement.m_pos.m_z);
			if (delta < 0.0f)
			{
				absDelta = -delta;
			}
			else
			{
				absDelta = delta;
			}
			distance = (int)absDelta;
		}
		if (distance >= a_obj.m_xtraInt)
		{
			if (a_horisontalSentry == 1)
			{
				direction = movement.m_directionNSpeed;
				direction.m_x = -direction.m_x;
			}
			else
			{
				direction = movement.m_directionNSpeed;
				direction.m_z = -direction.m_z;
			}
		}
		MoveObject(a_obj, a_objDef, a_storage);
	}
	else
	{
		// When the move is blocked, both x and z of the direction are negated and the move is
		// retried. If that also fails, up to 100 more attempts follow, stopping at the first
		// success.
		if (MoveObject(a_obj, a_objDef, a_storage) == 0)
		{
			direction = a_obj.m_currentMovement.m_directionNSpeed;
			direction.m_x = -direction.m_x;
			direction.m_z = -direction.m_z;
			distance = 0;
			if (MoveObject(a_obj, a_objDef, a_storage) == 0)
			{
				while (distance < 100)
				{
					distance = distance + 1;
					if (MoveObject(a_obj, a_objDef, a_storage) != 0)
					{
						break;
					}
				}
			}
		}
	}
}
/// <summary>
/// Tries step1 as the direction and records a_xtraByte if the move succeeds. Otherwise it tries
/// step2: if that succeeds, m_xtraByte is left as it was, and if it also fails, a_xtraBytefallback
/// is stored.
/// </summary>
internal static void TryStep(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.Vector a_step1, BackEndXNA.Vector a_step2, byte a_xtraByte, byte a_xtraBytefallback)
{
	BackEndXNA.Vector direction;
	direction = a_obj.m_currentMovement.m_directionNSpeed;
	direction.m_x = a_step1.m_x;
	direction.m_y = a_step1.m_y;
	direction.m_z = a_step1.m_z;
	if (MoveObject(a_obj, a_objDef, a_storage) != 0)
	{
		a_obj.m_xtraByte = a_xtraByte;
		return;
	}
	direction = a_obj.m_currentMovement.m_directionNSpeed;
	direction.m_x = a_step2.m_x;
	direction.m_y = a_step2.m_y;
	direction.m_z = a_step2.m_z;
	if (MoveObject(a_obj, a_objDef, a_storage) == 0)
	{
		a_obj.m_xtraByte = a_xtraBytefallback;
	}
}
internal static void SetVector(float a_x, float a_y, float a_z, BackEndXNA.Vector a_vec)
{
	a_vec.m_x = a_x;
	a_vec.m_y = a_y;
	a_vec.m_z = a_z;
}
/// <summary>
/// A wall follower whose state is stored in m_xtraByte (1 to 4). Each state tries a preferred
/// direction first and a second one if that is blocked, then advances or falls back to another
/// state through TryStep. Any state outside 1 to 4 moves straight along x and switches to state 1
/// once blocked.
/// </summary>
internal static void FollowWallMovement(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage, int a_leftRotating)
{
	BackEndXNA.ObjectCapsLinkInstance capsLink;
	BackEndXNA.ObjectCaps caps;
	float topSpeed = 0.0f;
	float negativeSpeed = 0.0f;
	BackEndXNA.Vector step1;
	BackEndXNA.Vector step2;
	BackEndXNA.Vector direction;
	step1 = new BackEndXNA.Vector();
	step2 = new BackEndXNA.Vector();
	step1.m_x = 0.0f;
	step1.m_y = 0.0f;
	step1.m_z = 0.0f;
	step2.m_x = 0.0f;
	step2.m_y = 0.0f;
	step2.m_z = 0.0f;
	// The speed comes from the first caps in the definition's chain, not from the object's
	// accumulated caps.
	capsLink = a_storage.m_objectCaps[a_objDef.m_objectCapsLinkInstance];
	caps = a_storage.m_objectCapsDefs[capsLink.m_objectCapsId];
	topSpeed = caps.m_topSpeed;
	if (a_leftRotating != 0)
	{
		// For left rotation, state 1 tries -x then -z, state 2 tries +z then -x, state 3 tries +x
		// then +z, and state 4 tries -z then +x. Success on the first step moves to the next
		// state, from 4 back to 1. Failing both steps moves back one state, from 1 to 4.
		switch (a_obj.m_xtraByte - 1)
		{
		case 0:
			negativeSpeed = -topSpeed;
			step1.m_x = negativeSpeed;
			step1.m_y = 0.0f;
			step1.m_z = 0.0f;
			step2.m_x = 0.0f;
			step2.m_y = 0.0f;
			step2.m_z = negativeSpeed;
			TryStep(a_obj, a_objDef, a_storage, step1, step2, 2, 4);
			break;
		case 1:
			step1.m_x = 0.0f;
			step1.m_y = 0.0f;
			step1.m_z = topSpeed;
			step2.m_x = -topSpeed;
			step2.m_y = 0.0f;
			step2.m_z = 0.0f;
			TryStep(a_obj, a_objDef, a_storage, step1, step2, 3, 1);
			break;
		case 2:
			step1.m_x = topSpeed;
			step1.m_y = 0.0f;
			step1.m_z = 0.0f;
			step2.m_x = 0.0f;
			step2.m_y = 0.0f;
			step2.m_z = topSpeed;
			TryStep(a_obj, a_objDef, a_storage, step1, step2, 4, 2);
			break;
		case 3:
			step1.m_x = 0.0f;
			step1.m_y = 0.0f;
			step1.m_z = -topSpeed;
			step2.m_x = topSpeed;
			step2.m_y = 0.0f;
			step2.m_z = 0.0f;
			TryStep(a_obj, a_objDef, a_storage, step1, step2, 1, 3);
			break;
		default:
			direction = a_obj.m_currentMovement.m_directionNSpeed;
			direction.m_x = -topSpeed;
			direction.m_y = 0.0f;
			direction.m_z = 0.0f;
			if (MoveObject(a_obj, a_objDef, a_storage) != 0)
			{
				break;
			}
			a_obj.m_xtraByte = 1;
			break;
		}
	}
	else
	{
		// For right rotation, the same state transitions apply. The steps are: state 1 +x then -z,
		// state 2 +z then +x, state 3 -x then +z, and state 4 -z then -x.
		switch (a_obj.m_xtraByte - 1)
		{
		case 0:
			step1.m_x = topSpeed;
			step1.m_y = 0.0f;
			step1.m_z = 0.0f;
			step2.m_x = 0.0f;
			step2.m_y = 0.0f;
			step2.m_z = -topSpeed;
			TryStep(a_obj, a_objDef, a_storage, step1, step2, 2, 4);
			break;
		case 1:
			step1.m_x = 0.0f;
			step1.m_y = 0.0f;
			step1.m_z = topSpeed;
			step2.m_x = topSpeed;
			step2.m_y = 0.0f;
			step2.m_z = 0.0f;
			TryStep(a_obj, a_objDef, a_storage, step1, step2, 3, 1);
			break;
		case 2:
			step1.m_x = -topSpeed;
			step1.m_y = 0.0f;
			step1.m_z = 0.0f;
			step2.m_x = 0.0f;
			step2.m_y = 0.0f;
			step2.m_z = topSpeed;
			TryStep(a_obj, a_objDef, a_storage, step1, step2, 4, 2);
			break;
		case 3:
			step1.m_x = 0.0f;
			step1.m_y = 0.0f;
			negativeSpeed = -topSpeed;
			step1.m_z = negativeSpeed;
			step2.m_x = negativeSpeed;
			step2.m_y = 0.0f;
			step2.m_z = 0.0f;
			TryStep(a_obj, a_objDef, a_storage, step1, step2, 1, 3);
			break;
		default:
			direction = a_obj.m_currentMovement.m_directionNSpeed;
			direction.m_x = topSpeed;
			direction.m_y = 0.0f;
			direction.m_z = 0.0f;
			if (MoveObject(a_obj, a_objDef, a_storage) != 0)
			{
				break;
			}
			a_obj.m_xtraByte = 1;
			break;
		}
	}
}
/// <summary>
/// An input of 0 gives positive infinity, and a negative input gives NaN.
/// </summary>
internal static float InverseSqrt(float a_val)
{
	return (float)(1.0 / System.Math.Sqrt(a_val));
}
/// <summary>
/// Writes the offset from the player to the object and its squared length, not its actual length.
/// An offset of (3, 0, 4) gives 25. If the two positions coincide, the collision box sizes are used
/// as the offset, so the length stays nonzero unless the box is zero.
/// </summary>
internal static unsafe void OffsetToPlayer(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PlayerInstance a_player, float* a_dX, float* a_dY, float* a_dZ, float* a_dist)
{
	BackEndXNA.Vector playerPos;
	BackEndXNA.Vector objPos;
	BackEndXNA.Vector box;
	float deltaZ = 0.0f;
	double dX = 0.0;
	double dY = 0.0;
	double dZ = 0.0;
	playerPos = a_player.m_currentMovement.m_pos;
	objPos = a_obj.m_currentMovement.m_pos;
	(*a_dX) = (float)((double)objPos.m_x - (double)playerPos.m_x);
	(*a_dY) = (float)((double)objPos.m_y - (double)playerPos.m_y);
	deltaZ = (float)((double)objPos.m_z - (double)playerPos.m_z);
	(*a_dZ) = deltaZ;
	if ((*a_dX) == 0.0f && (*a_dY) == 0.0f && deltaZ == 0.0f)
	{
		box = a_objDef.m_collissionBox;
		(*a_dX) = box.m_x;
		(*a_dY) = box.m_y;
		(*a_dZ) = box.m_z;
	}
	dX = (*a_dX);
	dY = (*a_dY);
	dZ = (*a_dZ);
	(*a_dist) = (float)(dY * dY + dX * dX + dZ * dZ);
}
/// <summary>
/// Scales the horizontal offset so that the full 3D offset would have length topSpeed times a_away.
/// An offset of (3, 0, 4) with top speed 10 gives a scale of 10/5 = 2 and a direction of (6, 0, 8).
/// Because y is dropped but counted in the distance, any height difference lowers the horizontal
/// speed. A negative a_away heads toward the player.
/// </summary>
internal static unsafe void MoveAwayFromPlayer(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage, float a_away = 1.0f)
{
	float dX = 0.0f;
	float dY = 0.0f;
	float dZ = 0.0f;
	float dist = 0.0f;
	float speed = 0.0f;
	BackEndXNA.Vector direction;
	OffsetToPlayer(a_obj, a_objDef, a_storage.m_players[1], &dX, &dY, &dZ, &dist);
	speed = (float)((double)a_away * (double)a_obj.m_currentAccumulatedCaps.m_topSpeed * (double)InverseSqrt(dist));
	direction = a_obj.m_currentMovement.m_directionNSpeed;
	direction.m_x = dX * speed;
	direction.m_y = 0.0f;
	direction.m_z = dZ * speed;
	MoveObject(a_obj, a_objDef, a_storage);
}
/// <summary>
/// Zeroes the direction only. MoveObject is not called, so the position does not change.
/// </summary>
internal static void HoldPosition(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage)
{
	SetVector(0.0f, 0.0f, 0.0f, a_obj.m_currentMovement.m_directionNSpeed);
}
internal static void MoveStraight(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage)
{
	MoveObject(a_obj, a_objDef, a_storage);
}
internal static void MoveTowardsPlayer(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage)
{
	MoveAwayFromPlayer(a_obj, a_objDef, a_storage, -1.0f);
}
/// <summary>
/// Steers toward a point at distance m_xtraInt from the start position. x comes from CosByteAngle
/// of the byte angle in m_xtraByte, and z from CosByteAngle of that angle plus 64, wrapping as a
/// byte. The direction is set to the vector from the current position to that point, and y is left
/// as it was.
/// </summary>
internal static void CircleMovement(BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef, BackEndXNA.PreAllocatedStorage a_storage)
{
	BackEndXNA.MovementValues movement;
	BackEndXNA.Vector position;
	BackEndXNA.Vector direction;
	BackEndXNA.Vector center;
	BackEndXNA.Vector target;
	byte angle;
	float radius = 0.0f;
	float targetX = 0.0f;
	float cosine = 0.0f;
	target = new BackEndXNA.Vector();
	movement = a_obj.m_currentMovement;
	position = movement.m_pos;
	direction = movement.m_directionNSpeed;
	angle = a_obj.m_xtraByte;
	radius = a_obj.m_xtraInt;
	center = a_obj.m_startPosition;
	targetX = (float)((double)CosByteAngle(angle) * (double)radius + center.m_x);
	target.m_x = targetX;
	cosine = CosByteAngle((byte)(angle + 64));
	target.m_z = (float)(center.m_z + (double)radius * (double)cosine);
	direction.m_x = (float)((double)targetX - (double)position.m_x);
	direction.m_z = (float)((double)target.m_z - (double)position.m_z);
	if (MoveObject(a_obj, a_objDef, a_storage) != 0)
	{
		// The angle advances by 2 only after a successful move, wrapping after 255, so a blocked
		// object keeps aiming at the same point.
		a_obj.m_xtraByte = (byte)(a_obj.m_xtraByte + 2);
	}
}
/// <summary>
/// Maps pattern 1 to 12 onto its movement handler: 1 and 2 are axis sentries, 3 and 4 follow walls,
/// 5 moves away from the player, 6 holds, 7 and 9 move straight, 8 moves toward the player, 10
/// circles, and 11 and 12 bounce. Pattern 0 and any value above 12 do nothing.
/// </summary>
internal static void UpdateMovementPattern(BackEndXNA.PreAllocatedStorage a_storage, BackEndXNA.ObjectInstance a_obj, BackEndXNA.ObjectDefinition a_objDef)
{
	switch (a_obj.m_movementPattern - 1)
	{
	case 0:
		SentryMovement(a_obj, a_objDef, a_storage, 1);
		break;
	case 1:
		SentryMovement(a_obj, a_objDef, a_storage, 0);
		break;
	case 2:
		FollowWallMovement(a_obj, a_objDef, a_storage, 1);
		break;
	case 3:
		FollowWallMovement(a_obj, a_objDef, a_storage, 0);
		break;
	case 4:
		MoveAwayFromPlayer(a_obj, a_objDef, a_storage);
		break;
	case 5:
		HoldPosition(a_obj, a_objDef, a_storage);
		break;
	case 6:
		MoveObject(a_obj, a_objDef, a_storage);
		break;
	case 7:
		MoveTowardsPlayer(a_obj, a_objDef, a_storage);
		break;
	case 8:
		MoveObject(a_obj, a_objDef, a_storage);
		break;
	case 9:
		CircleMovement(a_obj, a_objDef, a_storage);
		break;
	case 10:
		SentryMovement(a_obj, a_objDef, a_storage, 3);
		break;
	case 11:
		SentryMovement(a_obj, a_objDef, a_storage, 2);
		break;
	}
}
/// <summary>
/// Returns the squared distance without a square root. It must be compared against squared
/// thresholds.
/// </summary>
internal static float DistanceSquared(BackEndXNA.Vector a_lhs, BackEndXNA.Vector a_rhs)
{
	double dX = 0.0;
	double dY = 0.0;
	double dZ = 0.0;
	float deltaX = 0.0f;
	float deltaY = 0.0f;
	float deltaZ = 0.0f;
	deltaX = (float)((double)a_lhs.m_x - (double)a_rhs.m_x);
	deltaY = (float)((double)a_lhs.m_y - (double)a_rhs.m_y);
	deltaZ = (float)((double)a_lhs.m_z - (double)a_rhs.m_z);
	dY = deltaY;
	dX = deltaX;
	dZ = deltaZ;
	return (float)(dX * dX + dY * dY + dZ * dZ);
}
/// <summary>
/// Subtracts the sum over all 11 slots of attacker attack damage times owner armor factor. For
/// example, life 10, an attack of 5 in one slot and armor 1 there leaves 5. An armor factor of 0 in
/// a slot cancels that damage type entirely.
/// </summary>
internal static float ApplyAttackDamage(BackEndXNA.PreAllocatedStorage a_storage, float a_lifeToAffect, BackEndXNA.ObjectCaps a_lifeOwnersCaps, BackEndXNA.ObjectCaps a_attackersCaps)
{
	int i = 0;
	float damage = 0.0f;
	float[] armor;
	float[] attack;
	armor = a_lifeOwnersCaps.m_armorFactors;
	attack = a_attackersCaps.m_attackDamage;
	do
	{
		damage = (float)((double)attack[i] * (double)armor[i] + damage);
		i = i + 1;
	} while (i != 11);
	return (float)((double)a_lifeToAffect - (double)damage);
}
/// <summary>
/// Uses the same sum as ApplyAttackDamage, but with the attacker's collision damage stats instead
/// of its attack damage.
/// </summary>
internal static float ApplyCollisionDamage(BackEndXNA.PreAllocatedStorage a_storage, float a_lifeToAffect, BackEndXNA.ObjectCaps a_lifeOwnersCaps, BackEndXNA.ObjectCaps a_attackersCaps)
{
	int i = 0;
	float damage = 0.0f;
	float[] armor;
	float[] collission;
	armor = a_lifeOwnersCaps.m_armorFactors;
	collission = a_attackersCaps.m_damageStatsOnCollission;
	do
	{
		damage = (float)((double)collission[i] * (double)armor[i] + damage);
		i = i + 1;
	} while (i != 11);
	return (float)((double)a_lifeToAffect - (double)damage);
}
}
