/*
 * Turns trophy data into display values. It maps a VIP activator duration in seconds, or a VIP
 * point amount, to an index into fixed tables, and builds a trophy's label from its type, id and
 * count. It also picks description text and icon indexes for certain black market items. Troop
 * names and boost titles come from StaticData lookups and texts from the shared Localizer; the
 * class keeps only its two read-only tables.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using System;
using System.Globalization;

namespace Assets.ViewModel.Base.Common.Misc {
  public static class TrophyHelper
  {
    /// <summary>
    /// Minutes per activator type, indexed by the value GetVipActivatorType returns; for example,
    /// index 1 is 60 minutes, or 3600 seconds.
    /// </summary>
    private static readonly int[] VipActivatorDuration = new int[6]
    {
      30,
      60,
      1440,
      2880,
      10080,
      43200
    };
    /// <summary>
    /// Point amounts per VIP points type, searched by GetVipPointsType.
    /// </summary>
    private static readonly int[] VipPoints = new int[8]
    {
      1,
      5,
      20,
      40,
      75,
      100,
      150,
      600
    };

    public static int GetVipActivatorType(int duration)
    {
      for (int index = 0; index < TrophyHelper.VipActivatorDuration.Length; ++index)
      {
        // Each entry is read as minutes through TimeSpan(hours, minutes, seconds) and converted to
        // seconds for the comparison, so entry 30 matches a duration of 1800.
        int totalSeconds = (int) new TimeSpan(0, TrophyHelper.VipActivatorDuration[index], 0).TotalSeconds;
        if (duration == totalSeconds)
          return index;
      }
      // A duration matching no entry falls back to 0, the same index that 1800 seconds returns.
      return 0;
    }

    public static int GetVipPointsType(int points)
    {
      int pointsType = 0;
      // The loop never breaks, so the last matching index wins. Points outside the table, such as
      // 2, return 0, just like points of 1.
      for (int index = 0; index < TrophyHelper.VipPoints.Length; ++index)
      {
        if (points == TrophyHelper.VipPoints[index])
          pointsType = index;
      }
      return pointsType;
    }

    public static string SetName(Types type, int? id, double count)
    {
      switch (type)
      {
        case Types.Resources:
        case Types.Experience:
        case Types.SkillPoints:
        case Types.VipPointsItem:
        case Types.VipPoints:
          // Count-only types format with the invariant culture, so 1.5 shows as "1.5" in every
          // locale.
          return count.ToString(CultureInfo.InvariantCulture);
        case Types.Troops:
          if (id.HasValue)
          {
            LocalizedText name = StaticData.GetObjectType(id.Value).Name;
            // Unlike the count-only branch, this format uses the current culture for the count.
            return string.Format("{0}: {1}", name, count);
          }
          // A troop without an id falls out of the switch and gets the empty string.
          break;
        case Types.TimeBoost:
          // A time boost without an id yields null rather than the empty string.
          if (!id.HasValue)
            return null;
          BlackMarketItem timeBoostItem = StaticData.Current.BlackMarketData.GetType(id.Value);
          return BlackMarketItemHelper.GetConstructionTimeAcceleration(timeBoostItem);
        case Types.ResourceBoost:
          // A missing id becomes 0 through GetValueOrDefault, so the lookup runs with id 0.
          BlackMarketItem resourceBoostItem = StaticData.Current.BlackMarketData.GetType(id.GetValueOrDefault());
          return BlackMarketItemHelper.GetResourceBoostTitle(resourceBoostItem);
      }
      return string.Empty;
    }

    public static int GetTroopKingId(int id)
    {
      SceneObjectType sceneObjectType = StaticData.GetObjectType(id);
      // An unknown type, or one without TroopsInfo, gives 0; otherwise the result is the numeric
      // value of the kind enum.
      return sceneObjectType == null || sceneObjectType.TroopsInfo == null ? 0 : (int) sceneObjectType.TroopsInfo.KindId;
    }

    public static string GetUpgradePackDescription(BlackMarketPackType type)
    {
      switch (type)
      {
        case BlackMarketPackType.UpgradeTechnology1:
          return Localizer.Instance.Localize("controls-trophyItem-upgradeTechnology1Info");
        case BlackMarketPackType.UpgradeTechnology2:
          return Localizer.Instance.Localize("controls-trophyItem-upgradeTechnology2Info");
        default:
          // Beyond the two technology packs, only UpgradeBuilding has a text; every other pack
          // type reaches the empty string below.
          if (type != BlackMarketPackType.UpgradeBuilding)
            break;
          return Localizer.Instance.Localize("controls-trophyItem-ugradeBuildingInfo");
      }
      return string.Empty;
    }

    public static int GetAutoMoveTroopsBunkerIconId(BlackMarketItemId bmId)
    {
      // Returns the icon index for a bunker auto-move item. Any other id falls back to 0, the same
      // index as the 4H item.
      switch (bmId)
      {
        case BlackMarketItemId.EffectUserAutoMoveTroopsBunker4H:
          return 0;
        case BlackMarketItemId.EffectUserAutoMoveTroopsBunker4HBlack:
          return 1;
        case BlackMarketItemId.EffectUserAutoMoveTroopsBunker8H:
          return 2;
        default:
          return 0;
      }
    }
  }
}
