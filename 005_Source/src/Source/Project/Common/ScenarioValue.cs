/*
 * Shares scenario defaults: 0 for invalid table and mark IDs, -100 for the main role table ID.
 */
namespace Game.Common
{
    public class ScenarioValue
    {
        public static int ms_TableInvalidID = 0;

        public static int ms_MainRoleTableID = -100;

        public static int ms_MarkInvalidID = 0;

        public static string ms_SimpleDialogDesc = "Simple";
    }
}
