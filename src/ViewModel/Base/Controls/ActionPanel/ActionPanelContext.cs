/*
 * Combines the action panel's child contexts and derives a hero summary from the skill, powdering
 * and upgrading processes, plus badge texts that count how many processes are running. On each
 * normalization tick, if any hero process is running, it shows the progress and remaining time of
 * whichever inventory process ends sooner. Otherwise it resets the hero values. The badges are
 * recomputed on both paths. Virtual members let a subclass change the badge suffixes, the skill
 * flags and an extra research count.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Base;
using Assets.Model;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
  public class ActionPanelContext : RefreshableContext
  {
    public readonly ActionPanelResearchContext Research = new ActionPanelResearchContext(TechProcessType.Research);
    public readonly ActionPanelSkillContext Skill = new ActionPanelSkillContext();
    public readonly ActionPanelBuildContext Build = new ActionPanelBuildContext();
    public readonly ActionPanelResearchContext Discovering = new ActionPanelResearchContext(TechProcessType.Discovering);
    public readonly ActionPanelResearchContext Update = new ActionPanelResearchContext(TechProcessType.Update);
    public readonly ActionPanelTrainingContext Training = new ActionPanelTrainingContext();
    public readonly ActionPanelTrackingContext Tracking = new ActionPanelTrackingContext();
    public readonly ActionPanelInventoryContext Powdering = new ActionPanelInventoryContext(InventoryType.Powdering);
    public readonly ActionPanelInventoryContext Upgrading = new ActionPanelInventoryContext(InventoryType.Upgrading);

    public readonly FloatProperty HeroProgress = new FloatProperty();
    public readonly BoolProperty HeroHasFreeBoost = new BoolProperty();
    public readonly StringProperty HeroTimeLeft = new StringProperty();
    public readonly BoolProperty HeroInProgress = new BoolProperty();
    public readonly StringProperty HeroBadge = new StringProperty();
    public readonly BoolProperty HeroInventoryEnabled = new BoolProperty();
    public readonly StringProperty ResearchBadge = new StringProperty();
    
    /// <summary>
    /// Suffixes added to the in-progress counts, so two running hero processes show "2/3".
    /// </summary>
    public virtual string BageTailHero { get { return "/3"; } }
    public virtual string BageTailReserch { get { return "/2"; } }

    /// <summary>
    /// Virtual so that a subclass can supply the skill flags from elsewhere; the hero summary and
    /// badge read them only through these properties.
    /// </summary>
    public virtual bool GetSkillInProgress { get { return Skill.InProgress; } }
    public virtual bool GetSkillFreeBoost { get { return Skill.HasFreeBoost; } }

    protected override void Initialize(UserReadContext user)
    {
      // Read once at initialization rather than on each tick.
      HeroInventoryEnabled.Set(AppModel.Settings.Features.Inventory.Enabled);
    }

    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.EnableOnNormalized();
    }

    protected override void RefreshOnNormalized(UserReadContext user)
    {
      if (GetSkillInProgress || Powdering.InProgress || Upgrading.InProgress)
      {
        // Only the upgrading and powdering infos are compared, so the skill process affects only
        // the in-progress check, the free boost flag and the badge. If neither info has a
        // remaining time, the values are reset below.
        var heroProcess = CompareLeftTime(Upgrading.ObjInfo, Powdering.ObjInfo);
        if (heroProcess != null && heroProcess.LeftTime != null)
        {
          // Percentage becomes a 0–1 fraction, so 30 becomes 0.3; a missing value gives 0.
          var progress = heroProcess.Progress == null ? 0 : (heroProcess.Progress.Value / 100.0f);
          // The free boost flag is set if any of the three processes offers one, not only the
          // process whose time is shown.
          var freeBoost = Powdering.HasFreeBoost || Upgrading.HasFreeBoost || GetSkillFreeBoost;
          var timeLeft = FormatHelper.GetDateTimeString(heroProcess.LeftTime.Value, DateFormatModes.ThreeValues, true);
          SetPropertiesHero(progress, freeBoost, timeLeft, true);
          return;
        }
      }

      SetPropertiesHero();
    }

    /// <summary>
    /// The default arguments give the idle state (no progress, no boost, empty time), which the
    /// tick uses when nothing is running.
    /// </summary>
    protected void SetPropertiesHero(float progress = 0, bool freeBoost = false, string timeLeft = "", bool inProgress = false)
    {
      HeroProgress.Set(progress);
      HeroHasFreeBoost.Set(freeBoost);
      HeroTimeLeft.Set(timeLeft);
      HeroInProgress.Set(inProgress);

      HeroBadge.Set(GetBadgeValue(GetSkillInProgress, Powdering.InProgress, Upgrading.InProgress));
      ResearchBadge.Set(GetResearchBadgeString());
    }

    /// <summary>
    /// Returns whichever info has the shorter remaining time; when the times are equal the second
    /// wins. An info that is null or has no time is skipped, and null is returned only if both lack
    /// a time.
    /// </summary>
    protected static ConstructionObjInfo CompareLeftTime(ConstructionObjInfo first, ConstructionObjInfo second)
    {
      if (first != null && first.LeftTime != null && second != null && second.LeftTime != null)
        return (first.LeftTime.Value < second.LeftTime.Value) ? first : second;
      if (first != null && first.LeftTime != null)
        return first;
      if (second != null && second.LeftTime != null)
        return second;
      return null;
    }

    /// <summary>
    /// Counts running discovering and update processes plus the virtual dragon count, so one
    /// running discovering process gives "1/2".
    /// </summary>
    private string GetResearchBadgeString()
    {
      var progressCount = 0;
      if (Discovering.InProgress)
        progressCount++;
      if (Update.InProgress)
        progressCount++;

      progressCount += DragonAbilityInProgress();

      return progressCount + BageTailReserch;
    }

    /// <summary>
    /// The base panel has no dragon abilities to count; a subclass can override this to add to the
    /// research badge.
    /// </summary>
    protected virtual int DragonAbilityInProgress()
    {
      return 0;
    }

    private string GetBadgeValue(bool first, bool second, bool third)
    {
      int progressCount = 0;
      if (first)
        progressCount++;
      if (second)
        progressCount++;
      if (third)
        progressCount++;

      return progressCount + BageTailHero;
    }
  }
}
