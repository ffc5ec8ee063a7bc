/*
 * Supplies the Stormfall variant of the quest info screen's transfer actions.
 * StormfallQuestInfoContext installs a StormfallQuestTransferContext into QuestTransfer, and that
 * context overrides the hooks of QuestTransferBaseContext that decide where a quest's transfer
 * action leads. Each hook reads completion data inside a short AppModel.ReadUser scope and closes
 * that scope before it closes or opens forms or moves the main scene camera. The technology and
 * ability hooks also write QuestsUtils.QuestTechTypeId, a static value shared beyond this class.
 * GetTargetSlot maps build and purchase quest prototypes to fixed slot numbers through
 * QuestsUtils.SetSlotForWizard.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.Bunker;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public class StormfallQuestInfoContext : QuestInfoContext
	{
		public StormfallQuestInfoContext()
		{	
		}

		/// <summary>
		/// Each call builds a new transfer context from the user and quest reference it is given.
		/// </summary>
		protected override void SetQuestTransferContext(UserReadContext user, UserRef<QuestState> questStateRef)
		{
			QuestTransfer.SetValue(new StormfallQuestTransferContext(user, questStateRef));
		}	
	}

	public class StormfallQuestTransferContext : QuestTransferBaseContext
	{
		/// <summary>
		/// Quest prototype ids that GetTargetSlot recognises; each promo id shares its slot with
		/// the matching regular purchase id.
		/// </summary>
		private enum BuildQuestPrototypes
		{
			BuildWareHouse = 200105,
			BuildBank = 200106,
			BuildBarraks = 200108,
			BuildWareHouses = 200126,
			BuildBanks = 200125,
			BuyTurret = 200162,
			BuyTurretPromo = 70760,
			BuyImmortals = 200163,
			BuyImmortalsPromo = 70631,
		}
		
		private enum BuildingTargetSlots
		{
			FirstBank = 121,
			FirstWarehouse = 120,
			Barraks = 109,
			SecondBank = 108,
			SecondWarehouse = 118,
			Turret = 1003,
			Immortals = 2004,
		}

		/// <summary>
		/// Technologies whose level-1 quests send the camera to the building of type 127 instead of
		/// opening the required technology.
		/// </summary>
		readonly TechnologyTypeId[] _techTypeIdsNoTransfer =
		{
			TechnologyTypeId.Barracks,
			TechnologyTypeId.CyberDog,
			TechnologyTypeId.TradeGate,
			TechnologyTypeId.EmbrasureSystems
		};

		/// <summary>
		/// Troop types whose single-unit quests only close the forms instead of opening unit info.
		/// </summary>
		readonly TroopsTypeId[] _troopsTypeIdsNoTransfer =
		{
			TroopsTypeId.InfantryUnit1,
			TroopsTypeId.InfantryUnit2
		};

		public StormfallQuestTransferContext(UserReadContext user, UserRef<QuestState> state) : base(user, state)
		{
		}

		protected override void DoTechQuestAction(QuestState questState, SceneObjectType soType)
		{
			// Stays -1 when neither completion exists, which keeps the level-1 test below false.
			int techLevel = -1;

			QuestCompletionByTechnology completionByTechnology;
			QuestCompletionByDrawingOrTechnology completionByDrawing;

			using (var user = AppModel.ReadUser())
			{
				completionByTechnology = user.Quests.GetCompletionByTechnology(questState);
				completionByDrawing = user.Quests.GetCompletionByDrawingOrTechnology(questState);
			}

			// A technology completion takes precedence over a drawing completion when both are
			// present.
			if (completionByTechnology != null)
			{
				techLevel = completionByTechnology.Level;
				QuestsUtils.QuestTechTypeId = completionByTechnology.SotId;
			}
			else if (completionByDrawing != null)
			{
				techLevel = 1;
				// A drawing completion is treated as level 1, and its technology id is taken as
				// DrawingId minus 100.
				QuestsUtils.QuestTechTypeId = completionByDrawing.DrawingId - 100;
			}

			if (QuestsUtils.QuestTechTypeId != null)
			{
				// Example: a level-1 Barracks quest, or any drawing quest, takes this branch,
				// while a level-2 Barracks quest falls through to OpenRequiredTechnology. With no
				// completion at all, techLevel is -1 and completionByDrawing is null, so the
				// branch is skipped even if QuestTechTypeId still holds an earlier value.
				if ((techLevel == 1 && _techTypeIdsNoTransfer.Contains((TechnologyTypeId) QuestsUtils.QuestTechTypeId)) ||
				    completionByDrawing != null)
				{
					AppViewModel.Forms.Close();

					SceneObject radar;

					// If no building of type 127 exists, the forms stay closed and the camera does
					// not move.
					using (var user = AppModel.ReadUser())
						radar = user.Sector.GetBuildingByType(127);

					if (radar != null)
						AppViewModel.MainScene.Context.Sector.MoveToBuilding(radar.Id);
					
					return;
				}
			}

			OpenRequiredTechnology(questState, soType);
		}

		protected override void DoTroopsQuestAction(QuestState questState, SceneObjectType soType)
		{
			QuestCompletionByTroops questCompletionByTroops;

			using (var user = AppModel.ReadUser())
				questCompletionByTroops = user.Quests.GetCompletionByTroops(questState);

			if (questCompletionByTroops == null)
				return;

			// A quest needing exactly one unit counts as mustKill. For example, CountRequired 1
			// selects the black market source and 5 selects the bunker.
			bool mustKill = questCompletionByTroops.CountRequired == 1;

			if (mustKill && _troopsTypeIdsNoTransfer.Contains(questCompletionByTroops.TroopsTypeId))
			{
				AppViewModel.Forms.Close();
				return;
			}

			// This check comes after the no-transfer case, so that case still closes the forms
			// when soType is null.
			if (soType == null)
				return;

			var price = mustKill ? UnitInfoContext.UnitSource.BlackMarket : UnitInfoContext.UnitSource.Bunker;

			// Units with SupportParameters always open with the black market source, whatever
			// mustKill selected.
			var state = soType.TroopsInfo.SupportParameters != null
				? new UnitInfoContext.State(soType, UnitInfoContext.UnitSource.BlackMarket, null, ViewModel.Controls.TroopsOwnerType.Own)
				: new UnitInfoContext.State(soType, price, null, ViewModel.Controls.TroopsOwnerType.Own);

			AppViewModel.Forms.OpenSync(FormType.UnitInfoForm, state);
		}

		protected override void DoBunkerUpgradeAction()
		{
			UserRef<SceneObject> bunker;
			// The bunker reference is built while the read scope is open. The form opens after the
			// scope closes, on its BuildingInfo tab.
			using (var user = AppModel.ReadUser())
				bunker = new UserRef<SceneObject>(user, user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdBunker));
			AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State(bunker) {TabToOpen = BunkerContext.Tab.BuildingInfo});
		}

		protected override void DoAllianceCityAction()
		{
			AppViewModel.Forms.Close();
			AppViewModel.MainScene.OpenMap(GlobalMapContext.AllianceCityStates.Build);
		}

		protected override void DoDragonAbilityAction(QuestState state)
		{
			QuestCompletionByAbility completionByAbility;

			if(state == null)
				return;

			using (var user = AppModel.ReadUser())
				completionByAbility = user.Quests.GetCompletionByAbility(state);

			if (completionByAbility == null)
				return;

			// Set before the prototype check, so both paths below leave it updated.
			QuestsUtils.QuestTechTypeId = completionByAbility.AbilityId;

			// These two prototypes move to target building 1000 instead of opening the ability
			// info form.
			if (state.PrototypeId == 216102 ||
			    state.PrototypeId == 200124)
			{
				MoveToTargetBuilding(1000);
				return;
			}

			AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm, new DragonAbilityInfoContext.State{TypeId = completionByAbility.AbilityId});
		}

		protected override void DoDragonBattleAction()
		{
			AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State {TabToOpen = DragonInfoContext.Tab.Battle});
		}

		protected override void DoDragonInfoAction()
		{
			AppViewModel.Forms.Open(FormType.DragonInfoForm);
		}

		protected override int? GetTargetSlot(UserReadContext user, int prototypeId, int sotId)
		{
			// Each known prototype passes its fixed slot and the quest's sotId to
			// SetSlotForWizard. For example, BuyTurret and BuyTurretPromo both use Turret slot
			// 1003. Any other prototype returns null.
			switch (prototypeId)
			{
				case (int) BuildQuestPrototypes.BuildBank:
					return QuestsUtils.SetSlotForWizard(user, (int) BuildingTargetSlots.FirstBank, sotId);

				case (int) BuildQuestPrototypes.BuildWareHouse:
					return QuestsUtils.SetSlotForWizard(user, (int) BuildingTargetSlots.FirstWarehouse, sotId);

				case (int) BuildQuestPrototypes.BuildBarraks:
					return QuestsUtils.SetSlotForWizard(user, (int) BuildingTargetSlots.Barraks, sotId);

				case (int) BuildQuestPrototypes.BuildWareHouses:
					return QuestsUtils.SetSlotForWizard(user, (int) BuildingTargetSlots.SecondWarehouse, sotId);

				case (int) BuildQuestPrototypes.BuildBanks:
					return QuestsUtils.SetSlotForWizard(user, (int) BuildingTargetSlots.SecondBank, sotId);

				case (int) BuildQuestPrototypes.BuyTurret:
				case (int) BuildQuestPrototypes.BuyTurretPromo:
					return QuestsUtils.SetSlotForWizard(user, (int) BuildingTargetSlots.Turret, sotId);

				case (int) BuildQuestPrototypes.BuyImmortals:
				case (int) BuildQuestPrototypes.BuyImmortalsPromo:
					return QuestsUtils.SetSlotForWizard(user, (int) BuildingTargetSlots.Immortals, sotId);

				default:
					return null;
			}
		}

		protected override void DoDynamicMineAction(QuestState state)
		{
			AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.DynamicMines));
		}
	}
}
