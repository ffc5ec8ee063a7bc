/*
 * Builds the technology tree from static tree data as rows of three element contexts, then
 * refreshes each element from the user's technologies. Initialize builds the tree once and fires
 * the tech-tree-opened trigger. Refresh, which also runs when technologies change, updates the
 * black crystal counter and every element. Building the tree also works out whether any available
 * technology asks for black crystals per drawing part, fills the free-technologies mining bonus
 * texts, and takes a one-time scroll target from the quest utilities. InfoState is a toggle
 * between no info panel and one of two panels.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.TechTreeControl;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.ScientificCenter
{
  public class TechTreeContext : RefreshableContext
  {
    public readonly Collection<TreeRowContext<TechTreeElementContext>> TechTreeRows =
      new Collection<TreeRowContext<TechTreeElementContext>>();

    public readonly BoolProperty IsScrollTop = new BoolProperty();
    public readonly IntProperty ScrollIndex = new IntProperty();
    /// <summary>
    /// Holds an InfoStates value as an int. It is reset to ShowNothing each time the context is
    /// enabled.
    /// </summary>
    public readonly IntProperty InfoState = new IntProperty();
    public readonly BoolProperty BonusActiveted = new BoolProperty();
    public readonly BoolProperty LostArtsBonusAvailable = new BoolProperty();

    public readonly StringProperty BlackCrystalsCount = new StringProperty();
    public readonly BoolProperty ShowBlackCrystals = new BoolProperty();
    public readonly StringProperty TechlologiesBonus = new StringProperty();
    public readonly StringProperty TechlologiesBonusInfo = new StringProperty();

    public TechTreeContext()
    {
    }

    public enum InfoStates
    {
      ShowNothing,
      ShowBonusInfo,
      ShowBlackCrystalsInfo,
    }

    protected override void OnEnabled()
    {
      InfoState.Set((int) InfoStates.ShowNothing);
    }

    protected override void Initialize(UserReadContext user)
    {
      InitializeTree(user);

      if (AppModel.Triggers.Enabled)
      {
        AppModel.Triggers.TechTreeOpened();
      }
    }

    protected override void Subscribe(UserReadContext user)
    {
      // Listens for changes to the user's technologies.
      Subscriber.Enable(user.Technologies.OnChanged);
    }

    protected override void Refresh(UserReadContext user)
    {
      // Formats as "<localized name>: <count>". The count is cast to int before formatting.
      BlackCrystalsCount.Set(string.Format("{0}: {1}",
        Localizer.Instance.Localize(Texts.Forms.BlackMarket.ProtoCrystalsTabName),
        (int)user.Resources.Raw.BlackCrystals));

      RefreshAllTechnologies(user);
    }

    protected virtual void InitializeTree(UserReadContext user)
    {
      // Without static data no rows are built, and the tree and bonus flags keep their previous
      // values.
      if (StaticData.Current == null)
      {
        return;
      }

      var treeRows = new List<TreeRowContext<TechTreeElementContext>>();
      bool hasBlackCrystalTechnologies = false;
      foreach (TreeElement treeElement in StaticData.Current.TechnologyTreeData)
      {
        InitTreeItem(treeElement, treeRows);
        // Stops checking once one black-crystal technology is found. Cells with TypeId -1 are
        // skipped.
        if (!hasBlackCrystalTechnologies && treeElement.TypeId != -1)
        {
          SceneObject se = user.Technologies[treeElement.TypeId];
          hasBlackCrystalTechnologies = CheckIfIsAvailableBlackCrystalsTechnology(se);
        }

        // Tree Y is 1-based and the scroll index is set to Y + 1, so a quest technology at Y = 3
        // gives 4. If several elements match, the last one wins.
        if (QuestsUtils.QuestTechTypeId != null && treeElement.TypeId == QuestsUtils.QuestTechTypeId)
        {
          ScrollIndex.Set(treeElement.Y + 1);
        }
      }

      ShowBlackCrystals.Set(hasBlackCrystalTechnologies);

      TechTreeRows.Set(treeRows);

      LostArtsBonusAvailable.Set(StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent != null);

      if (StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent != null)
      {
        BonusActiveted.Set(user.ConstructionData.FreeTechnologiesResearched);

        // The bonus value is multiplied by 100 before formatting, for example 0.05 becomes 5.
        var tmp = StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent.GetAny() * 100;

        TechlologiesBonus.Set(BonusActiveted ? "+" + Localizer.Instance.Localize(Texts.Forms.Global.VariableWithPercentage, tmp) : string.Empty);
        TechlologiesBonusInfo.Set(!BonusActiveted ?
          Localizer.Instance.Localize(Texts.Controls.TechnologiesTree.AllresearchedTechnologiesBonusInfo, tmp)
          : Localizer.Instance.Localize(Texts.Controls.TechnologiesTree.AllresearchedTechnologiesBonusActivated, tmp));
      }

      // Cleared only after every element's Set has read it for IsWizardTarget, so the quest
      // highlight and scroll target apply to this one build.
      QuestsUtils.QuestTechTypeId = null;
    }

    /// <summary>
    /// True only when the technology exists, passes CheckIfIsAvailable, and its drawing type has a
    /// per-part price with black crystals above zero.
    /// </summary>
    protected virtual bool CheckIfIsAvailableBlackCrystalsTechnology(SceneObject technology)
    {
      if (technology == null || !CheckIfIsAvailable(technology))
      {
        return false;
      }

      SceneObjectType drawingType = StaticData.GetDrawingForTechnology(technology.TypeId);
      return drawingType != null && drawingType.DrawingInfo.PricePerPart.BlackCrystals > 0;
    }

    /// <summary>
    /// Available when nothing is missing, or when every missing requirement passes
    /// CheckIfIsUpgradeOrDrawingRequirment. An empty list also counts as available, because All
    /// returns true.
    /// </summary>
    public static bool CheckIfIsAvailable(SceneObject technology)
    {
      if (technology.Buyable == null || technology.Buyable.MissingObjects == null)
      {
        return true;
      }

      bool available= technology.Buyable.MissingObjects.All(CheckIfIsUpgradeOrDrawingRequirment);
      return available;
    }

    public static bool CheckIfIsUpgradeOrDrawingRequirment(RequiredObject ro)
    {
      // A BlackMarketPackItem requirement counts only for type ids 100 and 101. Any other
      // requirement counts when its type id is a drawing of some technology.
      if (ro.RequiredType == RequiredType.BlackMarketPackItem)
      {
        return ro.TypeId == 100 ||
               ro.TypeId == 101;
      }

      return StaticData.GetTechnologyForDrawing(ro.TypeId) != null;
    }

    /// <summary>
    /// X and Y are 1-based, and the row list grows with rows of three fresh element contexts until
    /// the needed row exists. For example, X = 2 and Y = 4 fills rows[3][1] after growing the list
    /// to four rows.
    /// </summary>
    protected void InitTreeItem(TreeElement treeElement, List<TreeRowContext<TechTreeElementContext>> rows)
    {
      int column = treeElement.X - 1;
      int row = treeElement.Y - 1;
      while (rows.Count <= row)
      {
        rows.Add(new TreeRowContext<TechTreeElementContext>(GetElementContext(), GetElementContext(),
          GetElementContext()));
      }

      TechTreeElementContext context = rows[row][column];
      if (context != null)
      {
        context.Set(treeElement);
      }
    }

    /// <summary>
    /// A virtual factory, so subclasses can place their own element type in every cell.
    /// </summary>
    protected virtual TechTreeElementContext GetElementContext()
    {
      return new TechTreeElementContext();
    }

    private void RefreshAllTechnologies(UserReadContext user)
    {
      foreach (TreeRowContext<TechTreeElementContext> treeRow in TechTreeRows)
      {
        foreach (TechTreeElementContext context in treeRow)
        {
          RefreshTechnology(user, context);
        }
      }
    }

    /// <summary>
    /// Skips cells with no type and technologies the user does not have. It then refreshes the
    /// first cell whose type id matches.
    /// </summary>
    private void RefreshTechnology(UserReadContext user, TechTreeElementContext context)
    {
      if (context.Type == null)
      {
        return;
      }

      SceneObject skill = user.Technologies[context.Type.Id];
      if (skill == null)
      {
        return;
      }

      TechTreeElementContext elementToRefresh = FindTechTreeElementContext(skill.TypeId);
      if (elementToRefresh != null)
      {
        elementToRefresh.SetValues(user);
      }
    }

    private TechTreeElementContext FindTechTreeElementContext(int typeId)
    {
      foreach (TreeRowContext<TechTreeElementContext> treeRow in TechTreeRows)
      {
        foreach (
          TechTreeElementContext context in treeRow)
        {
          if (context.Type != null && context.Type.Id == typeId)
          {
            return context;
          }
        }
      }

      return null;
    }

    public void OpenBonusInfo()
    {
      // Works as a toggle: any open panel closes, and only a closed panel opens the bonus info.
      // ShowBlackCrystalsInfo therefore goes to ShowNothing, not to ShowBonusInfo.
      var localInfoState = InfoState.Value != (int) InfoStates.ShowNothing
        ? (int) InfoStates.ShowNothing
        : (int) InfoStates.ShowBonusInfo;
      InfoState.Set(localInfoState);
    }

    public void OpenBlackCrystalsInfo()
    {
      var localInfoState = InfoState.Value != (int) InfoStates.ShowNothing
        ? (int) InfoStates.ShowNothing
        : (int) InfoStates.ShowBlackCrystalsInfo;

      InfoState.Set(localInfoState);
    }	
  }
}
