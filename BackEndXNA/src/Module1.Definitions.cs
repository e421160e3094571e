internal partial class Module1
{
  /// <summary>
  /// Builds a drop definition that reuses the caller's existing caps link instead of creating a new
  /// caps entry. Its collision box is a 16-unit cube, and the same 16 is used for both interaction
  /// radii. It carries the bonus id and no drop objects. The returned m_defId is the slot index
  /// that AllocateObjectDefinition wrote into the definition.
  /// </summary>
  internal static byte CreateBonusDropDefinition(BackEndXNA.PreAllocatedStorage storage, byte dropObjectCapsLinkId, byte bonusId)
  {
    BackEndXNA.ObjectDefinition definition = storage.m_objectDefinitions[AllocateObjectDefinition(storage)];
    BackEndXNA.Vector box = definition.m_collissionBox;
    box.m_x = 16f;
    box.m_y = 16f;
    box.m_z = 16f;
    definition.m_interactionRadius = 16f;
    definition.m_interactionRadius2 = 16f;
    definition.m_name = 0;
    definition.m_objectCapsLinkInstance = dropObjectCapsLinkId;
    int i = 0;
    // Writes bonusId into all three bonus slots. This matches the count of 3 set below.
    do
    {
      definition.m_possibleBonusIdToLeave[i] = bonusId;
      i++;
    }
    while (i != 3);
    definition.m_startLifeLevels = 1f;
    definition.m_numberOfBonusIdsInList = 3;
    // Slot 0 is cleared even though the drop count is 0, so no stale id stays in the array.
    definition.m_dropObjectIds[0] = 0;
    definition.m_numberOfDropObjects = 0;
    definition.m_startBehaviourPattern = 24;
    definition.m_flags = 9;
    return definition.m_defId;
  }

  /// <summary>
  /// Creates a fresh caps entry with armor factor 1 for all ten damage arguments, no damage, no
  /// shot and top speed 20. It then builds a 64-unit cube definition linked to that caps entry,
  /// with no bonuses and no drops.
  /// </summary>
  internal static byte CreateBlockDefinition(BackEndXNA.PreAllocatedStorage storage)
  {
    byte capsLink = CreateObjectCapsLink(storage, AllocateObjectCaps(storage));
    // CreateObjectCapsLink returns a link index, not a caps index. The caps entry therefore has to
    // be reached through the link's m_objectCapsId.
    BackEndXNA.ObjectCaps caps = storage.m_objectCapsDefs[storage.m_objectCaps[capsLink].m_objectCapsId];
    SetCapsArmorLevels(caps, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f);
    SetCapsCollisionDamage(caps, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
    SetCapsDamage(caps, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
    caps.m_nameOfCaps = 0;
    caps.m_shotTypeId = 0;
    caps.m_shotIntervalInTicks = 0d;
    caps.m_regenlifeLevels = 0f;
    caps.m_topSpeed = 20f;
    byte defIndex = AllocateObjectDefinition(storage);
    BackEndXNA.ObjectDefinition definition = storage.m_objectDefinitions[defIndex];
    BackEndXNA.Vector box = definition.m_collissionBox;
    box.m_x = 64f;
    box.m_y = 64f;
    box.m_z = 64f;
    definition.m_interactionRadius = 64f;
    definition.m_interactionRadius2 = 64f;
    definition.m_name = 0;
    definition.m_objectCapsLinkInstance = capsLink;
    int i = 0;
    do
    {
      definition.m_possibleBonusIdToLeave[i] = 0;
      i++;
    }
    while (i != 3);
    definition.m_startLifeLevels = 1f;
    definition.m_numberOfBonusIdsInList = 0;
    definition.m_dropObjectIds[0] = 0;
    definition.m_numberOfDropObjects = 0;
    definition.m_startBehaviourPattern = 24;
    definition.m_flags = 129;
    return definition.m_defId;
  }

  /// <summary>
  /// Uses the same caps setup as CreateBlockDefinition. The cube side and both interaction radii
  /// come from size, and dropObjectDefId becomes the single drop object.
  /// </summary>
  internal static byte CreateKeyedDefinition(BackEndXNA.PreAllocatedStorage storage, int keyCount, byte dropObjectDefId, float size)
  {
    byte capsLink = CreateObjectCapsLink(storage, AllocateObjectCaps(storage));
    BackEndXNA.ObjectCaps caps = storage.m_objectCapsDefs[storage.m_objectCaps[capsLink].m_objectCapsId];
    SetCapsArmorLevels(caps, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f);
    SetCapsCollisionDamage(caps, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
    SetCapsDamage(caps, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
    caps.m_nameOfCaps = 0;
    caps.m_shotTypeId = 0;
    caps.m_shotIntervalInTicks = 0d;
    caps.m_regenlifeLevels = 0f;
    caps.m_topSpeed = 20f;
    byte defIndex = AllocateObjectDefinition(storage);
    BackEndXNA.ObjectDefinition definition = storage.m_objectDefinitions[defIndex];
    BackEndXNA.Vector box = definition.m_collissionBox;
    box.m_x = size;
    box.m_y = size;
    box.m_z = size;
    definition.m_interactionRadius = size;
    definition.m_interactionRadius2 = size;
    definition.m_name = 0;
    // Keeps only the low four bits of keyCount and always sets the value 16. For example, keyCount
    // 3 gives 19, and keyCount 17 gives 1 | 16 = 17.
    definition.m_extendedTypeId = (byte)(keyCount &15 | 16);
    definition.m_objectCapsLinkInstance = capsLink;
    int i = 0;
    do
    {
      definition.m_possibleBonusIdToLeave[i] = 0;
      i++;
    }
    while (i != 3);
    definition.m_startLifeLevels = 1f;
    definition.m_numberOfBonusIdsInList = 0;
    definition.m_dropObjectIds[0] = dropObjectDefId;
    definition.m_numberOfDropObjects = 1;
    definition.m_startBehaviourPattern = 24;
    definition.m_flags = 1808;
    return definition.m_defId;
  }

  /// <summary>
  /// Returns amount only when damageType equals the expected type, and 0 otherwise. This lets a
  /// caller fan one damage value out to a single slot.
  /// </summary>
  internal static float DamageIfType(byte damageType, int expectedDamageType, float amount)
  {
    float toReturn;
    if (damageType == expectedDamageType)
    {
      toReturn = amount;
    }
    else
    {
      toReturn = 0f;
    }
    return toReturn;
  }

  /// <summary>
  /// Creates a caps entry and a definition for a projectile. Armor is the same for all damage
  /// arguments, collision damage is zero, and the whole damageAmount goes to the one slot chosen by
  /// damageType. topSpeed, shotSize and behaviour come from the caller, and explosionId becomes the
  /// single drop object.
  /// </summary>
  internal static byte CreateShotDefinition(BackEndXNA.PreAllocatedStorage storage, float armorLevel, byte damageType, float damageAmount, float topSpeed, float shotSize, byte explosionId, int behaviour, int playerShot)
  {
    byte capsLink = CreateObjectCapsLink(storage, AllocateObjectCaps(storage));
    BackEndXNA.ObjectCaps caps = storage.m_objectCapsDefs[storage.m_objectCaps[capsLink].m_objectCapsId];
    SetCapsArmorLevels(caps, armorLevel, armorLevel, armorLevel, armorLevel, armorLevel, armorLevel, armorLevel, armorLevel, armorLevel, armorLevel);
    SetCapsCollisionDamage(caps, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
    // Each call compares damageType with one type from 0 to 9. For damageType 2 and amount 5, only
    // lazerDamage is 5 and the other nine are 0. A damageType above 9 leaves every slot at 0.
    float custom3Damage = DamageIfType(damageType, 9, damageAmount);
    float custom2Damage = DamageIfType(damageType, 8, damageAmount);
    float custom1Damage = DamageIfType(damageType, 7, damageAmount);
    float electroMagneticPulseDamage = DamageIfType(damageType, 6, damageAmount);
    float electroMagneticImpactDamage = DamageIfType(damageType, 5, damageAmount);
    float phasingDamage = DamageIfType(damageType, 4, damageAmount);
    float lightningDamage = DamageIfType(damageType, 3, damageAmount);
    float lazerDamage = DamageIfType(damageType, 2, damageAmount);
    float electricDamage = DamageIfType(damageType, 1, damageAmount);
    float fireDamage = DamageIfType(damageType, 0, damageAmount);
    SetCapsDamage(caps, fireDamage, electricDamage, lazerDamage, lightningDamage, phasingDamage, electroMagneticImpactDamage, electroMagneticPulseDamage, custom1Damage, custom2Damage, custom3Damage);
    caps.m_nameOfCaps = 0;
    caps.m_shotTypeId = 0;
    caps.m_shotIntervalInTicks = 0d;
    caps.m_regenlifeLevels = 0f;
    caps.m_topSpeed = topSpeed;
    byte defIndex = AllocateObjectDefinition(storage);
    BackEndXNA.ObjectDefinition definition = storage.m_objectDefinitions[defIndex];
    BackEndXNA.Vector box = definition.m_collissionBox;
    box.m_x = shotSize;
    box.m_y = shotSize;
    box.m_z = shotSize;
    definition.m_interactionRadius = shotSize;
    definition.m_interactionRadius2 = shotSize;
    definition.m_name = 0;
    definition.m_objectCapsLinkInstance = capsLink;
    int i = 0;
    do
    {
      definition.m_possibleBonusIdToLeave[i] = 0;
      i++;
    }
    while (i != 3);
    definition.m_startLifeLevels = 1f;
    definition.m_numberOfBonusIdsInList = 0;
    definition.m_dropObjectIds[0] = explosionId;
    definition.m_numberOfDropObjects = 1;
    // The cast to byte keeps only the low eight bits of behaviour.
    definition.m_startBehaviourPattern = (byte)behaviour;
    // A playerShot of zero selects flag value 16, and any nonzero value selects 32.
    if (playerShot == 0)
    {
      definition.m_flags = 16;
    }
    else
    {
      definition.m_flags = 32;
    }
    // Adds bits 2 and 4. MoveObject reads these bits and sets life to -1 when the shot hits a
    // blocking tile (bit 2) or leaves the map (bit 4).
    definition.m_flags |= 6;
    return definition.m_defId;
  }
}
