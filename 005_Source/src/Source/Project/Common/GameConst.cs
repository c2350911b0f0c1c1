/*
 * Shares integer IDs: -1 marks invalid character, skill, data and equip IDs, and 99999 is the
 * battle character.
 */
namespace Game.Common
{
    public class GameConst
    {
        public static int ms_InvalidCharacterID = -1;

        public static int ms_InvalidSkillID = -1;

        public static int ms_InvalidCharacterDataID = -1;

        public static int ms_InvalidEquipID = -1;

        public static int ms_BattleCharacterID = 99999;
    }
}
