/*
 * Turns UI events such as tab switches, member menu toggles and global map drags into wizard step
 * changes or wizard shutdowns, and answers questions about which wizard is running. All wizard
 * state lives in the WizardManager given to the constructor. Handlers read HasAnActiveWizard,
 * ActiveWizardType and ActiveWizard.Step/PrevStep, then call SetWizardStep or
 * DisableCurrentWizard. Several handlers work in pairs of moves: opening a tab saves Step into
 * PrevStep and jumps to a tab-specific step, and leaving the tab restores PrevStep. Most checks
 * first go through the *WizardActive properties, which require an active wizard before they
 * compare its type.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.Bank;
using Assets.ViewModel.Forms.Bunker;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.GlobalMission;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Forms.Obelisk;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.ViewModel.Forms.PVPQuest;
using Assets.ViewModel.Forms.ScientificCenter;
using Assets.ViewModel.Forms.Settings;
using Assets.ViewModel.Forms.UnitShop;
using Assets.ViewModel.Forms.Virality;

namespace Assets.ViewModel.Controls.Wizard
{
	public class WizardUtils
	{
		/// <summary>
		/// No copy of wizard state is kept here. Each member reads the manager at call time, except
		/// CheckSelectedMemberItemmenu, which goes through AppViewModel.MainScene.Context.Wizard
		/// instead.
		/// </summary>
		private readonly WizardManager _wizard;
		public bool IgnoreFirstGlobalMapMenuHiding;

		public WizardUtils(WizardManager wizard)
		{
			_wizard = wizard;
		}

		/// <summary>
		/// True only for the SimpleBuilding wizard while it is on the BuildingShop step. The
		/// &amp;&amp; chain reads ActiveWizard only after HasAnActiveWizard has passed.
		/// </summary>
		public bool IsBuildingShopWizardStep()
		{
			return _wizard.HasAnActiveWizard
				&& _wizard.ActiveWizardType == WizardType.SimpleBuilding
				&& _wizard.ActiveWizard.Step == WizardStep.BuildingShop;
		}

		/// <summary>
		/// Selecting Workers disables the current wizard without checking its type or step. Every
		/// other tab leaves the wizard untouched.
		/// </summary>
		public void BuildingShopCheckTab(BuildingShopContext.Tabs tab)
		{
			if (tab == BuildingShopContext.Tabs.Workers) _wizard.DisableCurrentWizard();
		}

		/// <summary>
		/// Opening BuildingInfo saves the current step into PrevStep and shows BunkerInfoTab. Any
		/// other tab restores PrevStep, but only while the wizard still sits on BunkerInfoTab, so a
		/// step reached some other way is not overwritten.
		/// </summary>
		public void CheckBunkerTab(BunkerContext.Tab tab)
		{
			if (!BunkerWizardActive) return;
			if (tab == BunkerContext.Tab.BuildingInfo)
			{
				_wizard.ActiveWizard.PrevStep = _wizard.ActiveWizard.Step;
				_wizard.ActiveWizard.SetWizardStep(WizardStep.BunkerInfoTab);
			}
			else
			{
				if (_wizard.ActiveWizard.Step == WizardStep.BunkerInfoTab) _wizard.ActiveWizard.SetWizardStep(_wizard.ActiveWizard.PrevStep);
			}
		}

		/// <summary>
		/// Keeps the ScientificReport wizard in step with the mail tab. On ScientificReports,
		/// ScientificTab advances to FirstReport. On any other tab, FirstReport falls back to
		/// ScientificTab. Other steps are left alone in both cases.
		/// </summary>
		public void CheckMailTab(MailContext.Tabs tab)
		{
			if (!ScientificReportWizardActive) return;
			if (tab == MailContext.Tabs.ScientificReports)
			{
				if (_wizard.ActiveWizard.Step == WizardStep.ScientificTab) _wizard.ActiveWizard.SetWizardStep(WizardStep.FirstReport);
			}
			else
			{
				if (_wizard.ActiveWizard.Step == WizardStep.FirstReport) _wizard.ActiveWizard.SetWizardStep(WizardStep.ScientificTab);
			}
		}

		/// <summary>
		/// True when either the Mail or the ScientificReport wizard is active.
		/// </summary>
		public bool CheckForMailActiveWizardType()
		{
			return _wizard.HasAnActiveWizard && (_wizard.ActiveWizardType == WizardType.Mail || _wizard.ActiveWizardType == WizardType.ScientificReport);
		}

		public bool CheckForBlackMarketActiveWizardType()
		{
			return BlackMarketWizardActive;
		}

		/// <summary>
		/// For the SendResourcesUnit wizard only. If index matches ActiveWizard.ItemIndex, opening
		/// the item shows AlliancingistInviteMember and closing it goes back to SelectAllyMember.
		/// Opening any other item disables the wizard, while closing another item does nothing. For
		/// example, with ItemIndex 2, opening item 3 ends the wizard.
		/// </summary>
		public void CheckSelectedMemberItemmenu(int index, bool opened)
		{
			if (SendResourcesUnitWizardActive)
			{
				if (index == AppViewModel.MainScene.Context.Wizard.ActiveWizard.ItemIndex)
				{
					AppViewModel.MainScene.Context.Wizard.ActiveWizard.SetWizardStep(opened ? WizardStep.AlliancingistInviteMember : WizardStep.SelectAllyMember);
				}
				else
				{
					if (opened) AppViewModel.MainScene.Context.Wizard.DisableCurrentWizard();
				}
			}
		}

		public void SettingsCheckTab(SettingsContext.Tab tab)
		{
			if (!HelpWizardActive) return;
			// Any tab other than Profile puts the wizard on HelpTab. Returning to Profile does
			// not change the step.
			if (tab != SettingsContext.Tab.Profile)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.HelpTab);
		}

		/// <summary>
		/// On the Infantry tab, the Troops wizard jumps to UnitShopSpearmanQuest only when PrevStep
		/// is InfantryTab and the current step is none of the three excluded steps. On any other
		/// tab, either quest step drops back to InfantryTab, so switching tabs and returning
		/// re-enters the quest.
		/// </summary>
		public void UnitShopCheckTab(UnitShopContext.Tab tab)
		{
			if (tab == UnitShopContext.Tab.Infantry)
			{
				if (TroopsWizardActive && _wizard.ActiveWizard.PrevStep == WizardStep.InfantryTab 
					&& _wizard.ActiveWizard.Step != WizardStep.UnitShopQueueBoost 
					&& _wizard.ActiveWizard.Step != WizardStep.UnitShopAssistantOnly
					&& _wizard.ActiveWizard.Step != WizardStep.SectorNavigationQuests) 
					_wizard.ActiveWizard.SetWizardStep(WizardStep.UnitShopSpearmanQuest);
			}
			else
			{
				if (TroopsWizardActive && (_wizard.ActiveWizard.Step == WizardStep.UnitShopSpearmanQuest || _wizard.ActiveWizard.Step == WizardStep.UnitShopHuntressQuest))
					_wizard.ActiveWizard.SetWizardStep(WizardStep.InfantryTab);
			}
		}

		/// <summary>
		/// Applies to the Scientific and BuyDrawing wizards. On TechTree, the TechTree step saves
		/// itself to PrevStep and moves to ScientificCenterInfoTab, while any other step disables
		/// the wizard. Leaving TechTree restores PrevStep, but only from ScientificCenterInfoTab.
		/// </summary>
		public void ScientificCenterCheckTab(ScientificCenterContext.Tab tab)
		{
			if (!(ScientificWizardActive || BuyDrawingWizardActive)) return;
			if (tab == ScientificCenterContext.Tab.TechTree)
			{
				if (_wizard.ActiveWizard.Step == WizardStep.TechTree)
				{
					_wizard.ActiveWizard.PrevStep = _wizard.ActiveWizard.Step;
					_wizard.ActiveWizard.SetWizardStep(WizardStep.ScientificCenterInfoTab);
				}
				else
				{
					_wizard.DisableCurrentWizard();
				}
			}
			else
			{
				if (_wizard.ActiveWizard.Step == WizardStep.ScientificCenterInfoTab) _wizard.ActiveWizard.SetWizardStep(_wizard.ActiveWizard.PrevStep);
			}
		}

		/// <summary>
		/// True only when a Scientific or BuyDrawing wizard is active and its TypeId equals typeId.
		/// For any other wizard the result is false, whatever the id.
		/// </summary>
		public bool CheckWizardTechId(int typeId)
		{
			bool result = (ScientificWizardActive || BuyDrawingWizardActive) && _wizard.ActiveWizard.TypeId == typeId;
			return result;
		}

		/// <summary>
		/// The Alliances tab moves AlliancesWrongTab to JoinAllianceSelector. Any other tab sends
		/// both JoinAllianceSelector and WrongAlliancesSubtab back to AlliancesWrongTab, so the
		/// top-level tab takes precedence over the sub-tab state that CheckEmbassyAlliancesSubTab
		/// sets.
		/// </summary>
		public void EmbassyCheckTab(EmbassyContext.Tab tab)
		{
			if (tab == EmbassyContext.Tab.Alliances)
			{
				if (JoinAllianceWizardActive && _wizard.ActiveWizard.Step == WizardStep.AlliancesWrongTab) _wizard.ActiveWizard.SetWizardStep(WizardStep.JoinAllianceSelector);
			}
			else
			{
				if (JoinAllianceWizardActive && (_wizard.ActiveWizard.Step == WizardStep.JoinAllianceSelector || _wizard.ActiveWizard.Step == WizardStep.WrongAlliancesSubtab)) _wizard.ActiveWizard.SetWizardStep(WizardStep.AlliancesWrongTab);
			}
		}

		/// <summary>
		/// The sub-tab counterpart of EmbassyCheckTab. EnterToAlliance turns WrongAlliancesSubtab
		/// into JoinAllianceSelector, and any other sub-tab turns the selector into
		/// WrongAlliancesSubtab.
		/// </summary>
		public void CheckEmbassyAlliancesSubTab(AlliancesSubTabsContext.Tab tab)
		{
			if (tab == AlliancesSubTabsContext.Tab.EnterToAlliance)
			{
				if (JoinAllianceWizardActive && _wizard.ActiveWizard.Step == WizardStep.WrongAlliancesSubtab) _wizard.ActiveWizard.SetWizardStep(WizardStep.JoinAllianceSelector);
			}
			else
			{
				if (JoinAllianceWizardActive && _wizard.ActiveWizard.Step == WizardStep.JoinAllianceSelector) _wizard.ActiveWizard.SetWizardStep(WizardStep.WrongAlliancesSubtab);
			}
		}

		/// <summary>
		/// The DailyQuests wizard survives only on the Daily kind. Selecting any other kind ends
		/// it.
		/// </summary>
		public void CheckDailyQuestsTabs(DailyQuestKind tab)
		{
			if (DailyQuestsWizardActive && tab != DailyQuestKind.Daily) _wizard.DisableCurrentWizard();
		}

		/// <summary>
		/// Only the RaidLocation wizard is ended by dragging the global map; other wizards keep
		/// running.
		/// </summary>
		public void DisableByGlobalMapDrag()
		{
			if (RaidLocationWizardActive) _wizard.DisableCurrentWizard();
		}

		public bool CheckActiveWizard(MapPosStruct locationPosition)
		{
			// Both coordinates must equal the map's current position. Because && short-circuits,
			// CurrentPosition.Value is read only while the RaidLocation wizard is active.
			bool result = RaidLocationWizardActive && locationPosition.X == AppViewModel.MainScene.Context.GlobalMap.CurrentPosition.Value.X && locationPosition.Y == AppViewModel.MainScene.Context.GlobalMap.CurrentPosition.Value.Y;
			return result;
		}

		/// <summary>
		/// During the Progress, Trophies and Radar steps, any tab other than PersonalInfo ends the
		/// GlobalMission wizard. On other steps, tab changes have no effect here.
		/// </summary>
		public void HandleGlobalMissionTab(GlobalMissionContext.Tab tab)
		{
			if (GlobalMissionWizardActive)
			{
				if (_wizard.ActiveWizard.Step == WizardStep.GlobalMissionProgress || _wizard.ActiveWizard.Step == WizardStep.GlobalMissionTrophies || _wizard.ActiveWizard.Step == WizardStep.GlobalMissionRadar)
				{
					if (tab != GlobalMissionContext.Tab.PersonalInfo) _wizard.DisableCurrentWizard();
				}
			}
		}

		/// <summary>
		/// Same rule as HandleGlobalMissionTab, for the PVP wizard during its Progress, Trophies
		/// and GlobalMap steps.
		/// </summary>
		public void HandlePVPTab(PvpQuestContext.Tab tab)
		{
			if (PVPWizardActive)
			{
				if (_wizard.ActiveWizard.Step == WizardStep.PVPProgress || _wizard.ActiveWizard.Step == WizardStep.PVPTrophies || _wizard.ActiveWizard.Step == WizardStep.PVPGlobalMap)
				{
					if (tab != PvpQuestContext.Tab.PersonalInfo) _wizard.DisableCurrentWizard();
				}
			}
		}

		#region Active Wizards

		/// <summary>
		/// Each flag is false whenever no wizard is active, so callers can test a flag before
		/// touching ActiveWizard.
		/// </summary>
		public bool DefaultWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.DefaultWizard; }
		}

		public bool IntroWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.Intro; }
		}

		public bool BuildingWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.SimpleBuilding; }
		}

		public bool ScientificWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.Scientific; }
		}

		public bool ScientificReportWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.ScientificReport; }
		}

		public bool TroopsWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.Troops; }
		}

		public bool MailWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.Mail; }
		}

		public bool BlackMarketWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.BlackMarket; }
		}

		public bool HospitalWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.Hospital; }
		}

		public bool BunkerWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.Bunker; }
		}

		public bool HelpWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.Help; }
		}

		public bool RaidLocationWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.RaidLocation; }
		}

		public bool PersonalSettingWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.PersonalSettings; }
		}

		public bool RatingsWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.Ratings; }
		}

		public bool JoinAllianceWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.JoinAlliance; }
		}

		public bool CollectResourcesWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.ResourceClicker; }
		}

		public bool SendResourcesUnitWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.SendResourcesUnit; }
		}

		public bool DailyQuestsWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.DailyQuests; }
		}

		public bool BuyDrawingWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.BuyDrawing; }
		}

		public bool GlobalMissionWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.GlobalMission; }
		}

		public bool PVPWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.PVP; }
		}

		public bool VipWizardActive
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizardType == WizardType.VIP; }
		}
		#endregion

		/// <summary>
		/// Ends the current wizard when the object type for typeId still lacks resources to buy. A
		/// null MissingResources, or one equal to Resources.Zero, counts as nothing missing and
		/// keeps the wizard. The decision is made inside the read scope, and the wizard is disabled
		/// after the user read context has been disposed.
		/// </summary>
		public void CheckForResourcesCapacity(int typeId)
		{
			bool res;
			using (var user = AppModel.ReadUser())
			{
				var type = StaticData.GetObjectType(typeId);
				var missing = user.Buying.GetBuyingObject(type).Buyable.MissingResources;
				res = missing != null && !missing.Equals(global::Assets.Model.Gameplay.Common.Resources.Zero);
			}
			if (res) _wizard.DisableCurrentWizard();
		}

		/// <summary>
		/// Returns the Id of a building that holds resources in local storage, checking uranium
		/// before titanite; null means neither check found one. For example, if uranium equals its
		/// limit but titanite is below its limit, the uranium search is skipped and the first
		/// building storing titanite is returned.
		/// </summary>
		public long? GetTargetResourceBuilding(global::Assets.Model.Gameplay.UserReadContext user)
		{
			var currentStock = user.Resources.Raw;
			// A resource counts as missing whenever stock and limit differ by more than
			// double.Epsilon, in either direction.
			var hasMissingUranium = System.Math.Abs(currentStock.Uranium - user.Resources.ResourcesLimit.Uranium) > double.Epsilon;
			var hasMissingTitanite = System.Math.Abs(currentStock.Titanite - user.Resources.ResourcesLimit.Titanite) > double.Epsilon;
			if (hasMissingUranium)
			{
				var source = user.Sector.Buildings.FirstOrDefault(b => b.BuildingInfo.LocalStorage != null && b.BuildingInfo.LocalStorage.Uranium > 0);
				if (source != null) return source.Id;
			}
			if (hasMissingTitanite)
			{
				var source = user.Sector.Buildings.FirstOrDefault(b => b.BuildingInfo.LocalStorage != null && b.BuildingInfo.LocalStorage.Titanite > 0);
				if (source != null) return source.Id;
			}
			return null;
		}


		/// <summary>
		/// Advances the active wizard one step from an intro or info step when the UI moves it
		/// forward. None of the steps the first chain moves to is tested by the second chain, so a
		/// single call applies at most one transition.
		/// </summary>
		public void SetNextStepExternally()
		{
			if (!_wizard.HasAnActiveWizard) return;
			if (_wizard.ActiveWizard.Step == WizardStep.PreRecommendedQuest)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.RecommendedQuest);
			else if (_wizard.ActiveWizard.Step == WizardStep.PreJoinAllianceSelector)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.JoinAllianceSelector);
			else if (_wizard.ActiveWizard.Step == WizardStep.GlobalMissionOutro)
			{
				_wizard.ActiveWizard.SetWizardStep(WizardStep.GlobalMissionRadar);
			}
			else if (_wizard.ActiveWizard.Step == WizardStep.GlobalMissionInfo)
			{
				_wizard.ActiveWizard.SetWizardStep(WizardStep.GlobalMissionTime);
			}

			// This chain is separate from the one above, so PVP, VIP and Hospital steps are
			// checked even when the first chain matched nothing.
			if (_wizard.ActiveWizard.Step == WizardStep.PVPIntro)
			{
				_wizard.ActiveWizard.SetWizardStep(WizardStep.PVPTime);
			}
			else if (_wizard.ActiveWizard.Step == WizardStep.VipIntro)
			{
				_wizard.ActiveWizard.SetWizardStep(WizardStep.VipLevel);	
			}
			else if (_wizard.ActiveWizard.Step == WizardStep.Hospital)
			{
				_wizard.ActiveWizard.SetWizardStep(WizardStep.HospitalUpgradeInfo);	
			}
			else if (_wizard.ActiveWizard.Step == WizardStep.PVPOutro)
			{
				_wizard.ActiveWizard.SetWizardStep(WizardStep.PVPGlobalMap);
			}
		}

		/// <summary>
		/// A single else-if chain, so each call advances at most one step. For example, PVPProgress
		/// becomes PVPTrophies, the next call makes it PVPOutro, and SetNextStepExternally then
		/// moves PVPOutro to PVPGlobalMap.
		/// </summary>
		public void SetNextStepExternally2()
		{
			if (!_wizard.HasAnActiveWizard) return;

			if (_wizard.ActiveWizard.Step == WizardStep.GlobalMissionTime)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.GlobalMissionInfoContimue);
			else if (_wizard.ActiveWizard.Step == WizardStep.PVPTime)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.PVPContinue);
			else if (_wizard.ActiveWizard.Step == WizardStep.GlobalMissionProgress)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.GlobalMissionTrophies);
			else if (_wizard.ActiveWizard.Step == WizardStep.PVPProgress)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.PVPTrophies);
			else if (_wizard.ActiveWizard.Step == WizardStep.PVPTrophies)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.PVPOutro);
			else if (_wizard.ActiveWizard.Step == WizardStep.VipLevel)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.VipPoints);
			else if (_wizard.ActiveWizard.Step == WizardStep.VipPoints)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.VipActivationOrPurchase);
			else if (_wizard.ActiveWizard.Step == WizardStep.VipActivationOrPurchase)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.VipBonuses);
			else if (_wizard.ActiveWizard.Step == WizardStep.GlobalMissionTrophies)
				_wizard.ActiveWizard.SetWizardStep(WizardStep.GlobalMissionOutro);
		}

		/// <summary>
		/// True while the DefaultWizard runs on any step before Outro. Unlike the flags above, it
		/// does not test HasAnActiveWizard first.
		/// </summary>
		public bool GetUILockStatus()
		{
			return _wizard.ActiveWizardType == WizardType.DefaultWizard && _wizard.ActiveWizard.Step != WizardStep.Outro;
		}

		/// <summary>
		/// Each of these three flags is false with no active wizard; otherwise it reads the
		/// matching flag from the active wizard's Parameters.
		/// </summary>
		public bool EnableClickableBlockerAfterContinue
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizard.Parameters.EnableClickableBlockerAfterContinue; }
		}

		public bool ShowAssistanAfterContinue
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizard.Parameters.ShowAssistanAfterContinue; }
		}

		public bool ShowFullShadeAfterContinue
		{
			get { return _wizard.HasAnActiveWizard && _wizard.ActiveWizard.Parameters.ShowFullShadeAfterContinue; }
		}

	}
}
