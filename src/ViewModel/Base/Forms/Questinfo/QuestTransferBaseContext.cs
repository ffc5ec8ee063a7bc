/*
 * Drives the "go to" button on a quest panel, which takes the player to wherever the quest can be
 * worked on. The constructor resolves the quest's required scene object type and its target type
 * once, and sets the button text from that target. ClickTransfer reads the quest again and
 * switches on the stored target. Depending on the target, it opens a form on a chosen tab, closes
 * forms, moves the sector view to a building or slot, or calls a virtual hook that subclasses fill
 * in. User data is read inside `using` blocks, and form or scene calls are made only after those
 * blocks end.
 */
using System.Linq;

using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.ViewModel.Forms.UnitShop;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Forms.Settings;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.TechInfo;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model;
using Assets.Model.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Forms.Virality;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	/// <summary>
	/// Abstract base class; the target-specific hooks and the slot lookup below are the points a
	/// subclass overrides.
	/// </summary>
	public abstract class QuestTransferBaseContext : RefreshableContext
	{
		/// <summary>
		/// Assigned only when the constructor receives a non-null reference; ClickTransfer checks
		/// IsNull before using it.
		/// </summary>
		private UserRef<QuestState> _questStateRef;
		/// <summary>
		/// Fixed at construction and never recomputed, so a click acts on the target the quest had
		/// when this context was built. If the constructor returns early, this keeps the enum's
		/// default value.
		/// </summary>
		private readonly QuestsUtils.QuestTargetType _questTargetType;
		private readonly SceneObjectType _requiredSot;

		/// <summary>
		/// Created before any early return, so the property exists even when the quest cannot be
		/// resolved; in that case Set is never called on it.
		/// </summary>
		public readonly StringProperty GoToButtonText;

		protected QuestTransferBaseContext(UserReadContext user, UserRef<QuestState> questStateRef)
		{
			GoToButtonText = new StringProperty();

			// Leaving here keeps every other field at its default value.
			if (questStateRef.IsNull)
			{
				return;
			}

			_questStateRef = questStateRef;
			var questState = _questStateRef.Get(user);
			// A null quest means the state's QuestId is not in the user's quest list, so the
			// target and text are left unresolved.
			var quest = user.Quests[questState.QuestId];
			if (quest == null)
			{
				return;
			}

			_requiredSot = QuestsHelper.GetRequiredSot(user, questState);
			// GetQuestTarget receives only whether the quest type is Achievement, not the type
			// itself.
			var questType = QuestsUtils.GetQuestType(questState.Completions, quest);
			_questTargetType = QuestsUtils.GetQuestTarget(questType == QuestsUtils.QuestType.Achievement, questState,
				_requiredSot);

			GoToButtonText.Set(QuestsUtils.GetGoToText(_questTargetType));
		}

		/// <summary>
		/// Opens the unit shop on the tab that matches the troop group of the given type. A null
		/// type or a missing TroopsInfo opens nothing.
		/// </summary>
		protected static void OpenUnitShop(SceneObjectType sot)
		{
			if (sot == null || sot.TroopsInfo == null)
			{
				return;
			}

			// Fallback tab for any group id not listed in the switch below.
			UnitShopBaseContext.Tab tab = UnitShopBaseContext.Tab.Infantry;
			switch (sot.TroopsInfo.GroupId)
			{
				case TroopsGroupId.Infantry:
				case TroopsGroupId.Infantry2:
					tab = UnitShopBaseContext.Tab.Infantry;
					break;
				case TroopsGroupId.Aerospace:
				case TroopsGroupId.Aerospace2:
					tab = UnitShopBaseContext.Tab.Aerospace;
					break;
				case TroopsGroupId.Armoured:
				case TroopsGroupId.Armoured2:
					tab = UnitShopBaseContext.Tab.Armoured;
					break;
				case TroopsGroupId.Artillery:
				case TroopsGroupId.Artillery2:
					tab = UnitShopBaseContext.Tab.Artillery;
					break;
			}

			AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
		}

		/// <summary>
		/// Prefers the concrete technology scene object that the quest points to, and otherwise
		/// opens tech info for the type alone. The state is built while the user read is open
		/// because both constructors take the user.
		/// </summary>
		protected static void OpenRequiredTechnology(QuestState state, SceneObjectType sot)
		{
			if (state == null || sot == null)
			{
				return;
			}

			TechInfoContext.State needOpenTech;
			using (var user = AppModel.ReadUser())
			{
				var technologyQuestSceneObject = RequiredSceneObjectHelper.GetTechnologyQuestSceneObject(user, new UserRef<QuestState>(user, state));
				needOpenTech = technologyQuestSceneObject != null 
					? new TechInfoContext.State(new UserRef<SceneObject>(user, technologyQuestSceneObject))
					: new TechInfoContext.State(user, sot);
			}

			AppViewModel.Forms.Open(FormType.TechInfoForm, needOpenTech);
		}

		/// <summary>
		/// Looks up a building by its numeric type. If none exists, nothing happens and the current
		/// forms stay open.
		/// </summary>
		protected static void MoveToTargetBuilding(int buildingType)
		{
			// Nullable, so the id can be carried out of the read block and "not found" can be told
			// apart from a real id.
			long? sotId = null;

			using (var user = AppModel.ReadUser())
			{
				var building = user.Sector.GetBuildingByType(buildingType);
				if (building != null)
				{
					sotId = building.Id;
				}
			}

			if (sotId.HasValue)
			{
				// Forms are closed before the view moves to the building.
				AppViewModel.Forms.Close();
				AppViewModel.MainScene.Context.Sector.MoveToBuilding((long)sotId);
			}
		}

		/// <summary>
		/// A completed quest opens the military reports tab in mail; any other state opens the
		/// radar's raid locations tab.
		/// </summary>
		private static void RadarRaidLocationsAction(QuestState questState)
		{
			if (questState.StateId == QuestStateId.Completed)
			{
				AppViewModel.Forms.Open(FormType.MailForm, new ViewModel.Forms.MailForm.MailContext.State { Tab = ViewModel.Forms.MailForm.MailContext.Tabs.MilitaryReports });
			}
			else
			{
				AppViewModel.Forms.Open(FormType.RadarForm, new ViewModel.Forms.Radar.RadarContext.State(ViewModel.Forms.Radar.RadarContext.Tab.RaidLocations));
			}
		}

		/// <summary>
		/// Closes forms first, then switches the main scene to the map.
		/// </summary>
		private static void OpenMapAction()
		{
			AppViewModel.Forms.Close();
			AppViewModel.MainScene.OpenMap();			
		}

		/// <summary>
		/// Finds the first building, in the order the sector lists them, whose
		/// LocalStorage.GetAny() is at least 1. Forms are closed even when no such building exists.
		/// </summary>
		private static void ResourceClickerAction()
		{
			SceneObject building;
			using (var user = AppModel.ReadUser())
			{
				building = user.Sector.Buildings.FirstOrDefault(b => b.BuildingInfo.LocalStorage != null && b.BuildingInfo.LocalStorage.GetAny() >= 1);
			}

			AppViewModel.Forms.Close();

			if (building != null)
			{
				AppViewModel.MainScene.Context.Sector.MoveToBuilding(building.Id);
			}
		}

		private static void OpenUnitShop(UnitShopBaseContext.Tab tab)
		{
			AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
		}

		/// <summary>
		/// Resolves a slot in this order: the subclass override; the construction quest object's
		/// SlotId if it is non-zero; the sector's slot for that object's TypeId; and finally -1.
		/// For example, with an override of null, a SlotId of 0 and a sector lookup of 7, the view
		/// moves to slot 7.
		/// </summary>
		private void OpenRequiredBuilding(QuestState state, SceneObjectType sot)
		{
			if (state == null || sot == null)
			{
				return;
			}

			int? targetSlot;

			using (var user = AppModel.ReadUser())
			{
				targetSlot = GetTargetSlot(user, state.PrototypeId, sot.Id);
				// This object is fetched even when the override has already given a slot; it is
				// used only when that slot is null.
				var constructionQuestSceneObject = RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, new UserRef<QuestState>(user, state));
				targetSlot = targetSlot ??
				             (constructionQuestSceneObject.GraphicsInfo.SlotId != 0
					             ? constructionQuestSceneObject.GraphicsInfo.SlotId
					             : user.Sector.GetTargetSlot(constructionQuestSceneObject.TypeId));

				// Guarantees a value, so the .Value call below cannot throw.
				targetSlot = targetSlot ?? -1;
			}

			AppViewModel.Forms.Close();
			AppViewModel.MainScene.Context.Sector.MoveToSlot(targetSlot.Value);
		}

		/// <summary>
		/// The hooks below have empty bodies here, so their targets do nothing unless a subclass
		/// overrides them.
		/// </summary>
		protected virtual void DoTechQuestAction(QuestState questState, SceneObjectType soType)
		{
		}

		protected virtual void DoTroopsQuestAction(QuestState questState, SceneObjectType soType)
		{
		}

		protected virtual void DoBunkerUpgradeAction()
		{
		}

		protected virtual void DoAllianceCityAction()
		{
		}

		protected virtual void DoDragonAbilityAction(QuestState state)
		{
		}

		protected virtual void DoDragonBattleAction()
		{
		}

		protected virtual void DoDragonInfoAction()
		{
		}

		protected virtual void DoDynamicMineAction(QuestState state)
		{
		}

		/// <summary>
		/// Returning null makes OpenRequiredBuilding fall back to the construction quest object's
		/// slot.
		/// </summary>
		protected virtual int? GetTargetSlot(UserReadContext user, int prototypeId, int sotId)
		{
			return null;
		}

		/// <summary>
		/// Reads the quest state again on each click instead of caching it, and stops if the quest
		/// no longer exists.
		/// </summary>
		public void ClickTransfer()
		{
			if (_questStateRef.IsNull)
			{
				return;
			}

			QuestState questState;
			Quest quest;
			using (var user = AppModel.ReadUser())
			{
				questState = _questStateRef.Get(user);
				quest = user.Quests[questState.QuestId];
			}

			if (quest == null)
			{
				return;
			}

			// Stored on a static before any action runs, including the targets that only close
			// forms.
			QuestsUtils.LastInitedQuestPrototype = quest.PrototypeId;

			// Every case acts on its own: some open a form without closing the current ones, while
			// others close forms and move the view.
			switch (_questTargetType)
			{
				case QuestsUtils.QuestTargetType.OpenAllianceCity:
					AppViewModel.Forms.Open(FormType.AllianceCityInfoForm, null);
					break;

				case QuestsUtils.QuestTargetType.SendAllianceCityReinforcement:
					AppViewModel.Forms.Open(FormType.AllianceCityInfoForm,
						new AllianceCity.AllianceCityInfoContext.State(AllianceCity.AllianceCityInfoContext.Tab.Units));
					break;

				case QuestsUtils.QuestTargetType.Building:
					OpenRequiredBuilding(questState, _requiredSot);
					break;

				case QuestsUtils.QuestTargetType.Technology:
					DoTechQuestAction(questState, _requiredSot);
					break;

				case QuestsUtils.QuestTargetType.SimpleTroop:
					DoTroopsQuestAction(questState, _requiredSot);
					break;

				case QuestsUtils.QuestTargetType.BunkerSendTroops:
					// Building type numbers are passed through unchanged to GetBuildingByType.
					MoveToTargetBuilding(150);
					break;

				case QuestsUtils.QuestTargetType.UpgradeKeep:
					MoveToTargetBuilding(110);
					break;

				case QuestsUtils.QuestTargetType.BunkerUpgrade:
					DoBunkerUpgradeAction();
					break;

				case QuestsUtils.QuestTargetType.RadarMines:
					AppViewModel.Forms.Open(FormType.RadarForm, new ViewModel.Forms.Radar.RadarContext.State(ViewModel.Forms.Radar.RadarContext.Tab.Locations));
					break;

				case QuestsUtils.QuestTargetType.RadarRaidLocations:
					RadarRaidLocationsAction(questState);
					break;

				case QuestsUtils.QuestTargetType.Hospital:
					MoveToTargetBuilding(152);
					break;

				// None of these targets has a destination here, so the click only closes the open
				// forms.
				case QuestsUtils.QuestTargetType.BlackMarket:
				case QuestsUtils.QuestTargetType.Help:
				case QuestsUtils.QuestTargetType.Mail:
				case QuestsUtils.QuestTargetType.Ratings:
				case QuestsUtils.QuestTargetType.UserProfile:
				case QuestsUtils.QuestTargetType.Embassy:
				case QuestsUtils.QuestTargetType.SendResources:
				case QuestsUtils.QuestTargetType.HeroInventory:
				case QuestsUtils.QuestTargetType.ChangeHero:
				case QuestsUtils.QuestTargetType.None:
					AppViewModel.Forms.Close();
					break;

				case QuestsUtils.QuestTargetType.UnitShopInfantry:
					OpenUnitShop(UnitShopBaseContext.Tab.Infantry);
					break;

				case QuestsUtils.QuestTargetType.UnitShopAeroSpace:
					OpenUnitShop(UnitShopBaseContext.Tab.Aerospace);
					break;

				case QuestsUtils.QuestTargetType.UnitShopArmored:
					OpenUnitShop(UnitShopBaseContext.Tab.Armoured);
					break;

				case QuestsUtils.QuestTargetType.UnitShopArtillery:
					OpenUnitShop(UnitShopBaseContext.Tab.Artillery);
					break;

				case QuestsUtils.QuestTargetType.ScientificCenter:
					AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ViewModel.Forms.ScientificCenter.ScientificCenterContext.State()
					{
						TabToOpen = ViewModel.Forms.ScientificCenter.ScientificCenterContext.Tab.TechTree
					});
					break;

				case QuestsUtils.QuestTargetType.Map:
					OpenMapAction();
					break;

				case QuestsUtils.QuestTargetType.ResourceClicker:
					ResourceClickerAction();
					break;

				case QuestsUtils.QuestTargetType.TutorialQuests:
					AppViewModel.Forms.Open(FormType.QuestsForm, new Quests.QuestsContext.State()
					{
						RememberScrollPosition = false
					});
					break;

				case QuestsUtils.QuestTargetType.Profile:
					AppViewModel.Forms.Open(FormType.SettingsForm, new SettingsContext.State()
					{
						TabToOpen = SettingsContext.Tab.Profile
					});
					break;

				case QuestsUtils.QuestTargetType.CreateAlliance:
					AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State()
					{
						TabToOpen = EmbassyContext.Tab.CreateAlliance
					});
					break;

				case QuestsUtils.QuestTargetType.ViralityForm:
					AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State { TabToOpen = Assets.ViewModel.Forms.Virality.Tab.ViralityInfo });
					break;

				case QuestsUtils.QuestTargetType.ActivateGem:
					AppViewModel.Forms.Open(FormType.GemsForm, new Gems.GemsFormContext.State()
					{
						TabToOpen = Gems.GemsFormContext.Tab.Activation
					});
					break;

				case QuestsUtils.QuestTargetType.CraftGem:
					AppViewModel.Forms.Open(FormType.GemsForm, new Gems.GemsFormContext.State()
					{
						TabToOpen = Gems.GemsFormContext.Tab.Crafting
					});
					break;

				case QuestsUtils.QuestTargetType.DragonAbilityInfo:
					DoDragonAbilityAction(questState);
					break;

				case QuestsUtils.QuestTargetType.DragonBattle:
					DoDragonBattleAction();
					break;

				case QuestsUtils.QuestTargetType.DragonInfo:
					DoDragonInfoAction();
					break;

				// The hook runs first, then forms are closed, whatever the hook did.
				case QuestsUtils.QuestTargetType.AllianceCityMap:
					DoAllianceCityAction();
					AppViewModel.Forms.Close();
					break;

				case QuestsUtils.QuestTargetType.DynamicMine:
					DoDynamicMineAction(questState);
					break;

				// Any target without its own case also just closes forms.
				default:
					AppViewModel.Forms.Close();
					break;
			}
		}
	}
}
