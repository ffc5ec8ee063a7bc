using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Model.Base.Common.Misc
{
    /// <summary>
    /// helper class
    /// </summary>
    public static class LocationsHelper
    {
        /// <summary>
        /// in game km equals to _kmPerLevel * tower level
        /// </summary>
        public const int KmPerLevel = 30;

        /// <summary>
        /// tower defence bonus per level
        /// </summary>
        public const int DefBonusPerLevel = 5;

        /// <summary> Tower upgrades count in tower's lvl. </summary>
        public const int TowerUpgradesCountPerLevel = 100;

        /// <summary>
        /// Mines locations kinds
        /// </summary>
        public static readonly string[] MineKinds = {"mine_uranium", 
                                         "mine_titanite",
                                         "mine_money",
                                         "mine_goldMoney",
                                         "mine_goldMoney",
                                         "mine_goldMoney"};


        /// <summary>
        /// Преобразует Игровые кординаты в строку вида x:5 y:6
        /// </summary>
        public static string GetMapPosString(Model.Base.Gameplay.Map.MapPos mapPos)
        {
            // A null position still yields a formatted string, with "??" in place of both
            // coordinates, so callers need no null check.
            return mapPos == null ? GetMapPosString("??", "??") : GetMapPosString(mapPos.X, mapPos.Y);
        }


        /// <summary>
        /// Преобразует Игровые кординаты в строку вида x:5 y:6
        /// </summary>
        public static string GetMapPosString(MapPosStruct mapPos)
        {
            return GetMapPosString(mapPos.X, mapPos.Y);
        }

        /// <summary>
        /// Преобразует Игровые кординаты в строку вида x:5 y:6
        /// </summary>
        public static string GetMapPosString(int x, int y)
        {
            // Both axis labels come from the localizer, so the output is e.g. "X 5; Y 6" only when
            // those keys localize to "X" and "Y".
            return string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), 
                x, Localizer.Instance.Localize("forms-common-mapPosY"), y);
        }

        /// <summary>
        /// Преобразует Игровые кординаты в строку вида x:5 y:6
        /// </summary>
        public static string GetMapPosString(string x, string y)
        {
            return string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), 
                x, Localizer.Instance.Localize("forms-common-mapPosY"), y);
        }

        /// <summary>
        /// Gets the tower influence radius for level.
        /// </summary>
        /// <param name="level">The tower level.</param>
        /// <returns>influence radius in km</returns>
        public static int GetTowerInfluenceRadius(int level)
        {
            // Linear in level: level 3 gives 3 * 30 = 90 km; level 0 gives 0 and a negative level
            // gives a negative radius.
            return level * KmPerLevel;
        }

        /// <summary>
        /// Gets the tower defence bonus for level.
        /// </summary>
        /// <param name="level">The tower level.</param>
        /// <returns>defence bonus in %</returns>
        public static int GetTowerDefenceBonus(int level)
        {
			// Linear in level: level 4 gives 4 * 5 = 20 percent.
			return level * DefBonusPerLevel;
        }

        /// <summary>
        /// Checks the raid location existance.
        /// </summary>
        /// <param name="user">The user read context.</param>
        public static bool CheckRaidLocationExistance(UserReadContext user)
        {
            // A null location list counts as no open raid location; only locations that are not
            // closed and have a type are counted.
            var result =
                user.Raids.Locations == null ? null : user.Raids.Locations.Where(loc => !loc.Closed && loc.Type != null);
            return result != null && AotFixes.AotAny(result);
        }

        public static System.TimeSpan GetTimeLeftToNextday(UserReadContext user)
        {
            // Midnight UTC at the start of the next server day.
            System.DateTime date = AppModel.ServerTime.UtcNow.Date.AddDays(1);
            // Measured from the user's normalization time rather than the current server time, so
            // the result depends on how recent that time is.
            return date - user.Normalization.Time;
        }

    }
}
