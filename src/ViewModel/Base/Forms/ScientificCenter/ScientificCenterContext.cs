/*
 * Drives the scientific center form, which has a building info tab and a tech tree tab. Tabs.Index
 * is cast to and from the Tab enum, so the tab order in TabsContext must match the enum.
 * Initialize finds the user's scientific center building and throws if there is none. Refresh
 * picks the tab to show. OnEnabled and OnDisabled carry the scroll-to-top flag and the last open
 * tab through State.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.ScientificCenter
{
  public class ScientificCenterContext : FormContext<ScientificCenterContext.State>
  {
    public enum Tab
    {
      Info,
      TechTree,
    }

    public class State
    {
      public Tab TabToOpen;
      public bool ScrollTop;
    }

    public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);

    public readonly TabsContext Tabs;
    public readonly TechTreeContext TechTree;

    /// <summary>
    /// Builds its own TechTreeContext. The other constructor lets a caller pass one in instead.
    /// </summary>
    public ScientificCenterContext() : this(new TechTreeContext())
    {
    }

    public ScientificCenterContext(TechTreeContext techTreeContext)
    {
      TechTree = techTreeContext;
      // The argument order makes index 0 BuildingInfo and index 1 TechTree, matching Tab.Info and
      // Tab.TechTree.
      Tabs = new TabsContext(BuildingInfo, TechTree);
    }

    protected override void Initialize(UserReadContext user)
    {
      var sceneObject = user.Sector.GetBuildingByType(BuildingCategories.ScientificCenter);
      if (sceneObject == null)
      {
        throw new NullReferenceException("ScientificCenter SceneObject not found");
      }

      HelpText.Set(Texts.Controls.WizardPopup.TechTreeAssistantOnly);
      TitleText.SetLocalizedValue(Texts.Forms.ScientificCenter.Header);
      BuildingInfo.Set(new UserRef<Model.Base.Gameplay.Common.SceneObjects.SceneObject>(user, sceneObject), TitleText);
    }

    protected override void Refresh(UserReadContext user)
    {
      // Throws only while the app model is active. Otherwise a missing StaticData is allowed
      // through.
      if (AppModel.IsActive && StaticData.Current == null)
      {
        throw new InvalidOperationException("Cannot init ScientificCenter without StaticData");
      }

      CheckEmptyState();

      // When CheckTargetBuilding(user, 127) is true, the Info tab is forced. Otherwise the tab
      // saved in State is used.
      Tab targetTab = !QuestsUtils.CheckTargetBuilding(user, 127)
        ? CurrentState.TabToOpen
        : Tab.Info;

      Tabs.Index = (int) targetTab;
    }

    protected override void OnEnabled()
    {
      // With no saved state the tree scrolls to the top.
      TechTree.IsScrollTop.Set(CurrentState == null || CurrentState.ScrollTop);
    }

    protected override void OnDisabled()
    {
      // ScrollTop is cleared so that later openings keep the tree position unless the flag is set
      // again. The open tab is saved for the next Refresh.
      CurrentState.ScrollTop = false;
      CurrentState.TabToOpen = (Tab)Tabs.Index;
    }
  }
}
