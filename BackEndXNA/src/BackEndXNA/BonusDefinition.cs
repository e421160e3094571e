/*
 * A bonus: its own slot id and the player slot ApplyBonus copies from.
 */
namespace BackEndXNA
{
    public class BonusDefinition
    {
        public byte m_bonusId;
        public byte m_playerId;
    }
}
