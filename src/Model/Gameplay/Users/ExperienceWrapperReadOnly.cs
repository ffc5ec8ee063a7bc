/*
 * Read-only view of a user's progress: level, experience, sign-in and registration times, novice
 * protection, the experience a building or technology is worth, and bonuses summed from learned
 * skills. The constructor keeps updatable references to the account, alliance, skill and common
 * parts of the user's game data. The derived ExperienceWrapper changes user state through these
 * same fields. OnChanged and OnLevelChanged live here so readers can subscribe, while
 * ExperienceWrapper enqueues them.
 */
using Assets.Model.Common;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Users.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;

namespace Assets.Model.Gameplay.Users
{
  public abstract class ExperienceWrapperReadOnly 
  {
    protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    protected readonly UserAccount AccountData;
    protected readonly UserAllianceData AllianceData;
    protected readonly UserSkillData SkillData;
    protected readonly UserCommonData CommonData;
    protected readonly UserWrapper User;
    public UserEvent OnChanged = new UserEvent("Experience.OnChanged");
    public UserEvent OnLevelChanged = new UserEvent("Experience.OnLevelChanged");

    protected ExperienceWrapperReadOnly(User user, UserWrapper wrapper)
    {
      AccountData = user.GameData.Account.MustBeUpdatable();
      AllianceData = user.GameData.AllianceData.MustBeUpdatable();
      SkillData = user.GameData.SkillData.MustBeUpdatable();
      CommonData = user.GameData.CommonData.MustBeUpdatable();
      User = wrapper;
    }

    public int Level
    {
      get { return AccountData.Level; }
    }

    /// <summary>
    /// Set only by the writer class: the level before the last level up, or null after a level down
    /// or before any change.
    /// </summary>
    public int? OldLevel { get; protected set; }

    public long Experience
    {
      get { return AccountData.Experience; }
    }

    /// <summary>
    /// Experience still needed for the next level (PointsForLevel[Level] is its threshold); 0 at
    /// the last level.
    /// </summary>
    public long GetNeededExperience()
    {
      var points = StaticData.Current.UserLevelData.PointsForLevel;
      if (Level >= points.Length)
        return 0;
      // Example: at level 3 with PointsForLevel[3] = 400 and Experience 350, 50 remains;
      // experience already past the threshold gives 0.
      return Math.Max(0, points[Level] - Experience);
    }

    public DateTime? PrevSignInTime
    {
      get { return CommonData.LastSignInTimePrev; }
    }

    public DateTime RegistratinTime
    {
      get { return CommonData.RegistrationTime; }
    }

    public bool IsUserUnderNoviceProtection()
    {
      // True only when the feature flag is on, the user registered no more than NoviceUserDays ago
      // (fractional days count) and the level is at most NoviceUserLevel. Age is measured against
      // User.Normalization.Time, not the server clock that UserNoteManager's version uses.
      return AppModel.Settings.Features.Unit.NoviceProtectionEnabled &&
             (User.Normalization.Time - User.Experience.RegistratinTime).TotalDays <= StaticData.Current.NoviceUserDays &&
             User.Experience.Level <= StaticData.Current.NoviceUserLevel;
    }

    /// <summary>
    /// With forNextLevel true the points are for the level the object would reach next; with false,
    /// for its current level.
    /// </summary>
    public int GetPoints(SceneObject sceneObject, bool forNextLevel = true)
    {
      if (sceneObject == null)
      {
        throw new ArgumentNullException("sceneObject");
      }

      var level = sceneObject.Level;

      if (forNextLevel)
      {
        level++;
        // An object in progress moves one level further, so a level 2 object in progress is scored
        // for level 4.
        if (sceneObject.InProgress)
        {
          level++;
        }

        var saleableTypeInfo = sceneObject.Type.SaleableInfo;
        // Past the type's last level there is nothing to earn, so the result is 0.
        if (saleableTypeInfo.LevelsCount < level)
        {
          return 0;
        }
      }

      var isBuilding = sceneObject.Type.IsBuilding;
      var isFunctionalBuilding = isBuilding && sceneObject.Type.BuildingInfo.IsFunctional;
      var isApplyBonusForBuilding = isBuilding && !sceneObject.Type.BuildingInfo.NotApplyBonusForBuilding;
      var isTechnology = sceneObject.Type.IsTechnology;
      var isTechnologyWithDrawings = isTechnology && UserReadContext.Current.Technologies.TechnologyRequiresDrawings(sceneObject.Type);
      // Only buildings and technologies earn points; any other type throws.
      if (!isTechnology && !isBuilding)
      {
        throw new InvalidOperationException("Method could add points for buildings or technologies only");
      }

      // Level 1 counts as first construction or learning, and any higher level counts as an
      // upgrade.
      var isUpgrade = level > 1;
      var pointsInfo = StaticData.Current.UserLevelData;
      var points = 0;
      if (isBuilding)
      {
        if (isFunctionalBuilding && !isUpgrade)
        {
          points = pointsInfo.BuildingFunctionalPoints;
        }

        if (isFunctionalBuilding && isUpgrade)
        {
          points = pointsInfo.BuildingFunctionalUpgradePoints;
        }

        if (!isFunctionalBuilding)
        {
          var buildingInfo = sceneObject.Type.BuildingInfo;
          // A building with no defensive kind is treated as a wall, so it earns by price.
          var defKind = buildingInfo.DefensiveKind ?? DefensiveKind.Wall;
          var price = User.Shop.GetPrice(sceneObject.Type, level, false);

          if (defKind == DefensiveKind.Gate
              || defKind == DefensiveKind.Wall
              || defKind == DefensiveKind.Tower
              || defKind == DefensiveKind.DefenseObjects
              || defKind == DefensiveKind.Road)
          {
            // One point per five gold of the price, truncated: a price of 1003 gold gives 200
            // points.
            points = (int)(price.GoldMoney / 5);
          }
          else
          {
            // для всего остального (трава, пыль, лес и т.п.)
            if (price.GoldMoney > 0 && sceneObject.Type.GraphicsInfo.SizeX != null && sceneObject.Type.GraphicsInfo.SizeY != null)
            {
              // Points equal the footprint area, so a 2 by 3 object earns 6; an object with no
              // gold price or an unknown size earns 0.
              points = sceneObject.Type.GraphicsInfo.SizeX.Value * sceneObject.Type.GraphicsInfo.SizeY.Value;
            }
          }
        }

        // Types flagged NotApplyBonusForBuilding earn nothing, whatever was computed above.
        if (!isApplyBonusForBuilding)
        {
          points = 0;
        }
      }

      if (isTechnology)
      {
        if (isUpgrade)
        {
          points = pointsInfo.TechnologyUpgradePoints;
        }
        else
        {
          // Technologies that need drawings have their own first-learn value.
          points = isTechnologyWithDrawings
            ? pointsInfo.TechnologyWithDrawingsLearnedPoints
            : pointsInfo.TechnologyLearnedPoints;
        }
      }

      return points;
    }

    public double GetResourcesConsumptionBonus()
    {
      return GetBonus(SkillEffectTypeId.TroopsResourcesConsumtion);
    }

    public double GetMutationCostBonus()
    {
      return GetBonus(SkillEffectTypeId.MutationCost);
    }

    public double GetMutationBonus()
    {
      // Scales the summed MutationCost bonus by 0.01, so 15 becomes 0.15.
      return GetMutationCostBonus() * 0.01;
    }

    public int GetAdditionalRobberyCountBonus()
    {
      // The cast truncates, so a summed 2.7 becomes 2.
      return (int)GetBonus(SkillEffectTypeId.AdditionalRobberyCount);
    }

    public int GetAdditionalOccupiedLocationsBonus()
    {
      return (int)GetBonus(SkillEffectTypeId.OccupiedLocationsLimit);
    }

    /// <summary>
    /// Sums EffectValue at the learned level of every skill with the given effect type. LevelInfos
    /// is indexed from 0, so level 2 reads entry 1, and skills at level 0 add nothing. Missing
    /// skill data gives 0. Example: matching skills with values 5 and 3 at their levels give 8.
    /// </summary>
    private double GetBonus(SkillEffectTypeId skillEffectTypeId)
    {
      if (SkillData == null)
      {
        return 0;
      }

      var result = 0.0;
      var skills = SkillData.Skills.Where(skill => skill.SkillType.EffectTypeId == skillEffectTypeId);
      foreach (var skill in skills)
      {
        result += skill.ConstructionInfo.Level == 0
          ? 0
          : skill.SkillType.LevelInfos[skill.ConstructionInfo.Level - 1].EffectValue;
      }

      return result;
    }

    /// <summary>
    /// Maps each affected troop type id to the sum of TroopsTrainingSpeed effects from learned
    /// skills, so a troop type listed by two skills gets both values. Returns null, not an empty
    /// map, when skill data is missing.
    /// </summary>
    public Dictionary<int, double> GetTroopsTrainingBonus()
    {
      if (SkillData == null)
      {
        return null;
      }
      var result = new Dictionary<int, double>();
      var skills = SkillData.Skills.Where(s => s.SkillType.EffectTypeId == SkillEffectTypeId.TroopsTrainingSpeed && s.SkillType.AffectedTypes != null && s.ConstructionInfo.Level > 0);
      foreach (var skill in skills)
      {
        var skillEffectValue = skill.SkillType.GetLevelInfo(skill.ConstructionInfo.Level).EffectValue;
        foreach (var troopType in skill.SkillType.AffectedTypes)
        {
          if (!result.ContainsKey(troopType))
          {
            result.Add(troopType, skillEffectValue);
          }
          else
          {
            result[troopType] += skillEffectValue;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Sums TechnologyResearchSpeed skill effects in the same way as the other bonus getters.
    /// </summary>
    public double GetTechnologyResearchSpeedBonus(UserReadContext cx)
    {
      return GetBonus(SkillEffectTypeId.TechnologyResearchSpeed);
    }
  }
}
