/*
 * Static helpers for map and location display. They build localized coordinate labels, scale tower
 * radius and defence bonus linearly with level, check for open raid locations, and measure the
 * time until the next server day. They keep no state beyond the constants and the mine kind table.
 */
using System;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.ViewModel.Controls.MainScene.Map;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;

namespace Assets.Model.Common.Misc
{
    public static class LocationsHelper
    {
        /// <summary>
        /// Linear per-level multipliers: a level 4 tower reaches 120 and gets a defence bonus of
        /// 20.
        /// </summary>
        public const int KmPerLevel = 30;
        public const int DefBonusPerLevel = 5;
        public const int TowerUpgradesCountPerLevel = 100;

        public static readonly string[] MineKinds =
        {
            "mine_uranium", "mine_titanite", "mine_money", "mine_goldMoney", "mine_goldMoney", "mine_goldMoney"
        };

        public static string GetMapPosString(MapPos mapPos)
        {
            return GetMapPosString(mapPos.X, mapPos.Y);
        }

        public static string GetMapPosString(MapPosStruct mapPos)
        {
            return GetMapPosString(mapPos.X, mapPos.Y);
        }

        /// <summary>
        /// Both struct overloads call this one, so the localized label format is built in a single
        /// place.
        /// </summary>
        public static string GetMapPosString(int x, int y)
        {
            return string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), x, Localizer.Instance.Localize("forms-common-mapPosY"), y);
        }

        public static int GetTowerInfluenceRadius(int level)
        {
            return level * KmPerLevel;
        }

        public static int GetTowerDefenceBonus(int level)
        {
            return level * DefBonusPerLevel;
        }

        public static bool CheckRaidLocationExistance(UserReadContext user)
        {
            // A location counts only when it is open and has a type. A null location list means
            // there are none.
            var raidLocations = user.Raids.Locations == null ? null : user.Raids.Locations.Where(loc => !loc.Closed && loc.Type != null);
            return raidLocations != null && raidLocations.Any();
        }

        public static TimeSpan GetTimeLeftToNextday(UserReadContext user)
        {
            // Server UTC date plus one day, which is the next UTC midnight. The result is that
            // moment minus the user's normalized time.
            var userCurrentTime = AppModel.ServerTime.UtcNow.Date.AddDays(1);
            return userCurrentTime - user.Normalization.Time;
        }
    }
}
