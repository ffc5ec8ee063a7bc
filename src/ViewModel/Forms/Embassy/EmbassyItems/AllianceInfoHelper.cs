/*
 * Builds localized display strings for alliance territory, territory points, the achievement
 * rating bonus and achievement influence. Territory values are rounded to two decimals and then
 * rounded up before they are shown. Each string is empty when its value is not positive; the
 * territory string is empty only when a title is requested. The achievement bonus reads the
 * alliance's completed levels from AppModel.AllianceNotes and uses
 * AllianceAchievementHelper.GetRatingBonus as a percentage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Debug = UnityEngine.Debug;

namespace Assets.ViewModel.Forms.Embassy.EmbassyItems
{
    public class AllianceInfoHelper
    {
        public static string GetAllianceOccupiedTerritoryString(double val, bool showTitle)
        {
            // Rounding to two places first keeps tiny float noise from pushing the value up;
            // 12.0000001 stays 12 instead of becoming 13.
            double valueRoundedUp = Math.Ceiling(Math.Round(val, 2));

            double thousandsOfArea = Math.Round(valueRoundedUp / 1000, 1);

            // Values above one thousand are shown in thousands with one decimal, so 1530 gives
            // 1.5. At 1000, and at 1040, the result rounds to exactly 1, so the value stays in
            // plain units.
            string territoryValueString = thousandsOfArea > 1 ?
                string.Format("{0} {1}", thousandsOfArea, Localizer.Instance.Localize("controls-allianceRatingItem-towersAreaOverThousand")) :
                string.Format("{0} {1}", valueRoundedUp, Localizer.Instance.Localize("controls-allianceRatingItem-towersAreaLessThousand"));

            string res = showTitle? string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceAchievementBonus-territoryBonus"), territoryValueString) : territoryValueString;

            // With a title, zero territory yields an empty string; without a title, the bare value
            // is returned even when it is zero.
            return valueRoundedUp > 0 || !showTitle ? res : string.Empty;
        }

        public static string GetUserPointsForTerrytoryString(UserReadContext user)
        {
            double valueRoundedUp = Math.Ceiling(Math.Round(user.Alliance.Towers.OccupiedTeritoryPure, 2));
            return GetPointsForTerrytoryString(valueRoundedUp);
        }

        public static string GetPointsForTerrytoryString(double territory)
        {
            return territory > 0
                       ? string.Format("{0} {1}",
                                       Localizer.Instance.Localize("controls-allianceAchievementBonus-pointsForTerritory"),
                                       Math.Ceiling(Math.Round(territory, 2)).ToString(CultureInfo.InvariantCulture))
                       : string.Empty;
        }

        public static string GetBonusForAchievementsString(double territory, long allianceId)
        {
            double k = AllianceAchievementHelper.GetRatingBonus(AppModel.AllianceNotes[allianceId].CompletedAchievementLevels);
            // k is a percentage, so territory 2000 with k 5 gives a bonus of 100; the bonus is
            // rounded to a whole number.
            double bonus = Math.Round(territory * k / 100);

            return k > 0 && bonus > 0
                       ? string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-bonusForAllianceAchievements"), bonus, k)
                    : string.Empty;
        }

        public static double ConvertAchievementInfluencePoints(double val)
        {
            // Each raw influence point counts as 45 displayed points.
            return val * 45;
        }

        public static string GetInfluenceForAchievementsString(List<AllianceAchievement> achievements)
        {
            if (!achievements.Any()) return string.Empty;

            double totalInfluence = 0;
            foreach (var ach in achievements)
            {
                var type = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(a => a.TypeId == ach.TypeId);
                // Achievements whose type or level is absent from static data are skipped rather
                // than counted as zero.
                if (type == null) continue;
                var info = type.GetLevelInfo(ach.Level);

                if(info == null) continue;

                totalInfluence += ConvertAchievementInfluencePoints(info.BonusInfo.InfluencePoints);
            }

            return totalInfluence > 0 ? string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceAchievementBonus-influenceForAllianceAchievements"), totalInfluence) : string.Empty;
        }

    }
}
