/*
 * Applies experience gains and losses to the account and moves the user's level to match the
 * static per-level thresholds. AddPoints and RemovePoints change Experience and count how many
 * thresholds were crossed. LevelUp or DownLevel then shift AccountData.Level and grant or take
 * back the rewards for every level in between: CrystalsForLevel resources, skill points, black
 * market items and alliance mobilizers. The reward steps read Level as the new level, so the level
 * field must already be changed when they run. Each level change also updates this user's note and
 * enqueues OnLevelChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Users
{
  public class ExperienceWrapper : ExperienceWrapperReadOnly
  {
    public ExperienceWrapper(User user, UserWrapper wrapper): base(user, wrapper)
    { }

    /// <summary>
    /// Makes the inherited protected setter public; LevelUp stores the pre-change level here and
    /// DownLevel clears it to null.
    /// </summary>
    public new int? OldLevel
    {
      get { return base.OldLevel;}
      set { base.OldLevel = value;}
    }

    /// <summary>
    /// The setter writes the account value as is; only AddPoints and RemovePoints recompute the
    /// level after a change.
    /// </summary>
    public new long Experience
    {
      get { return AccountData.Experience; }
      set { AccountData.Experience = value; }
    }

    /// <summary>
    /// Awards points for the object's current level (forNextLevel false), so GetPoints skips its
    /// next-level bump. OnChanged is enqueued here, not in AddPoints.
    /// </summary>
    public void AddPointsForObject(SceneObject sceneObject)
    {
      var points = GetPoints(sceneObject, false);
      AddPoints(points);
      OnChanged.Enqueue();
    }

    /// <summary>
    /// Negative amounts are logged and ignored; zero leaves Experience unchanged but still runs the
    /// threshold check.
    /// </summary>
    public void AddPoints(long amount)
    {
      if (amount < 0)
      {
        Log.WarnFormat("Negative experience points amount to add");
        return;
      }

      Experience += amount;
      var levelsToSkip = 0;
      // Counts consecutive levels above the current one whose threshold is met, stopping at the
      // first unmet one or at level 100.
      for (var i = Level + 1; i <= 100; i++)
      {
        // The threshold for level i sits at index i - 1. Example: at level 3 with Experience now
        // 500, PointsForLevel[3] = 400 and PointsForLevel[4] = 600 give one level to skip, so the
        // user reaches level 4.
        var pointsForLevel = StaticData.Current.UserLevelData.PointsForLevel[i - 1];
        var isEnough = pointsForLevel <= Experience;
        if (isEnough)
        {
          levelsToSkip++;
        }
        else
        {
          break;
        }
      }

      if (levelsToSkip > 0)
      {
        LevelUp(levelsToSkip);
      }
    }

    public void RemovePoints(long amount)
    {
      if (amount < 0)
      {
        Log.WarnFormat("Negative experience points amount to add");
        return;
      }

      Experience -= amount;
      var levelsToSkip = 0;
      // Counts levels from the current one downward whose threshold is now above Experience.
      // Example: at level 5 with thresholds 600 for level 5 and 400 for level 4, Experience 450
      // counts only level 5, so DownLevel(1) brings the user to level 4.
      for (var i = Level; i >= 1; i--)
      {
        var pointsForLevel = StaticData.Current.UserLevelData.PointsForLevel[i - 1];
        var isEnough = pointsForLevel > Experience;
        if (isEnough)
        {
          levelsToSkip++;
        }
        else
        {
          break;
        }
      }

      if (levelsToSkip > 0)
      {
        DownLevel(levelsToSkip);
      }
    }

    /// <summary>
    /// Raises the level by numberOfLevels and grants each newly reached level's rewards once, for
    /// levels OldLevel + 1 through the new level.
    /// </summary>
    private void LevelUp(int numberOfLevels)
    {
      // OldLevel must be captured before the increment, because the reward loops and the skill and
      // black market steps use it as their lower bound.
      OldLevel = AccountData.Level;
      AccountData.Level += numberOfLevels;
      var realResource = 0;

      if (StaticData.Current.UserLevelData.CrystalsForLevel != null)
      {
        // Sums the per-level value for each new level, so going from 3 to 5 adds the values for
        // levels 4 and 5. With no CrystalsForLevel table the sum stays zero.
        for (var i = OldLevel.Value + 1; i <= AccountData.Level; i++)
        {
          realResource += GetSomeByUserLevel(i, StaticData.Current.UserLevelData.CrystalsForLevel);
        }
      }

      User.Resources.Add(Resources.FromGoldMoney(realResource));

      // These read Level, which is already raised, and throw if it is not above the old level.
      OnSkillsLevelUp(OldLevel.Value);
      OnBlackMarketLevelUp(OldLevel.Value);

      // Gift mobilizers if need
      var mobilizersForLevel = StaticData.Current.UserLevelData.MobilizersForLevel;
      // This range starts after the old level, so only newly reached levels grant mobilizers.
      for (var i = OldLevel.Value + 1; i <= this.Level; i++)
      {
        if (mobilizersForLevel.ContainsKey(i))
        {
          AllianceData.MobilizersCount += mobilizersForLevel[i];
        }
      }

      // Keeps the cached note for this user at the new level.
      AppModel.UserNotes.UpdateLevel(AppModel.UserId, AccountData.Level);

      OnLevelChanged.Enqueue();
    }

    /// <summary>
    /// Reverse of LevelUp: lowers the level and takes back the rewards for each level left, from
    /// the new level + 1 up to the old level, using the same per-level lookups.
    /// </summary>
    private void DownLevel(int numberOfLevels)
    {
      var oldLevel = AccountData.Level;
      AccountData.Level -= numberOfLevels;
      // A level down clears OldLevel rather than recording the higher level.
      OldLevel = null;
      var realResource = 0;

      if (StaticData.Current.UserLevelData.CrystalsForLevel != null)
      {
        for (var i = AccountData.Level + 1; i <= oldLevel; i++)
        {
          realResource += GetSomeByUserLevel(i, StaticData.Current.UserLevelData.CrystalsForLevel);
        }
      }

      // Takes back what LevelUp grants for the same range of levels.
      User.Resources.Substract(Resources.FromGoldMoney(realResource));

      OnSkillsLevelDown(oldLevel);
      OnBlackMarketLevelDown(oldLevel);

      // Remove mobilizers if need
      var mobilizersForLevel = StaticData.Current.UserLevelData.MobilizersForLevel;
      // Runs from above the new level up to the old one, inclusive.
      for (var i = Level + 1; i <= oldLevel; i++)
      {
        if (mobilizersForLevel.ContainsKey(i))
        {
          AllianceData.MobilizersCount -= mobilizersForLevel[i];
        }
      }

      AppModel.UserNotes.UpdateLevel(AppModel.UserId, AccountData.Level);

      OnLevelChanged.Enqueue();
    }

    /// <summary>
    /// Adds the skill points of each level from oldLevel + 1 through Level, and throws
    /// ClientLogicException when the level did not rise.
    /// </summary>
    private void OnSkillsLevelUp(int oldLevel)
    {
      var newLevel = Level;

      if (oldLevel >= newLevel)
      {
        throw new ClientLogicException("Old level {0} passed greater or equals to current level {1}", oldLevel, newLevel);
      }

      for (var level = oldLevel + 1; level <= newLevel; level++)
      {
        var skillPoints = StaticData.GetSkillPointsByUserLevel(level);
        SkillData.SkillPoints += skillPoints;
      }
    }

    private void OnSkillsLevelDown(int oldLevel)
    {
      var newLevel = Level;
      for (var level = newLevel + 1; level <= oldLevel; level++)
      {
        var skillPoints = StaticData.GetSkillPointsByUserLevel(level);
        SkillData.SkillPoints -= skillPoints;
      }
    }

    /// <summary>
    /// Adds black market items for each newly reached level, using the same nearest-lower-key
    /// lookup as the crystal reward.
    /// </summary>
    private void OnBlackMarketLevelUp(int oldLevel)
    {
      var newLevel = Level;
      if (oldLevel >= newLevel)
      {
        throw new ClientLogicException(string.Format("Old level {0} passed greater or equals to current level {1}",
                                                     oldLevel, newLevel));
      }
      var perLevel = StaticData.Current.BlackMarketData.ItemsPerLevel;
      if (perLevel == null)
      {
        return;
      }
      for (var level = oldLevel + 1; level <= newLevel; level++)
      {
        var itemsCount = GetSomeByUserLevel(level, perLevel);
        // A negative count ends the loop, so the remaining levels add nothing.
        if (itemsCount < 0)
        {
          return;
        }

        User.BlackMarket.AddItems(itemsCount, 1, true);
      }
    }

    private void OnBlackMarketLevelDown(int oldLevel)
    {
      var newLevel = Level;
      var perLevel = StaticData.Current.BlackMarketData.ItemsPerLevel;
      if (perLevel == null)
      {
        return;
      }
      for (var level = newLevel + 1; level <= oldLevel; level++)
      {
        var itemsCount = GetSomeByUserLevel(level, perLevel);
        if (itemsCount < 0)
        {
          return;
        }

        User.BlackMarket.RemoveItems(itemsCount, 1);
      }
    }

    /// <summary>
    /// Returns the value for level, or, when level has no entry, the value of the largest key not
    /// above it; a level below every key uses the smallest key. Example: keys 1, 5 and 10 give the
    /// value of 5 for level 7 and the value of 1 for level 0.
    /// </summary>
    public static int GetSomeByUserLevel(int level, Dictionary<int, int> perLevel)
    {
      int value;
      if (perLevel.TryGetValue(level, out value))
      {
        return value;
      }

      var levels = perLevel.Keys.ToList();
      levels.Sort();

      // An empty dictionary makes this index throw.
      var minKey = levels[0];
      for (var i = 1; i < levels.Count; i++)
      {
        if (level >= levels[i])
        {
          minKey = levels[i];
        }
      }

      return perLevel[minKey];
    }
  }
}
