/*
 * Decides where a quest's "go to" action leads for Nords quests. Technology and troop quests close
 * the form for a few listed types at their first level or single unit, and otherwise open the
 * technology screen or the unit shop. Build quests are matched by prototype id to a fixed building
 * slot. Several of these slots are passed through QuestsUtils.SetSlotForWizard. The technology
 * path also writes the target technology id into the static QuestsUtils.QuestTechTypeId before
 * checking it.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    public class NordsQuestTransferContext : QuestTransferBaseContext
    {
        /// <summary>
        /// Quest prototype ids recognised by GetTargetSlot; any id outside this set makes it return
        /// null.
        /// </summary>
        private enum NordsBuildQuestPrototypes
        {
            Brewery1 = 200102,
            Brewery2 = 200114,
            Warehouse1 = 200106,
            Warehouse2 = 200122,
            Bank1 = 200107,
            Bank2 = 200123,
            Barracks = 200109,
            BuyTurret = 200146,
            BuyTurretPromo = 70760,
            BuyImmortals = 200163,
            BuyImmortalsPromo = 70631,
            BuildDragonLair = 200156
        }
        
        /// <summary>
        /// Target slots for the prototypes above. Each prototype is paired with its slot by a
        /// switch case, not by sharing a numeric value.
        /// </summary>
        private enum NordsBuildingTargetSlots
        {
            Brewery1 = 21,
            Brewery2 = 20,
            Warehouse1 = 124,
            Warehouse2 = 118,
            Bank1 = 125,
            Bank2 = 134,
            Barracks = 119,
            Turret = 1008,
            Robots = 3000,
            BuildDragonLair = 100
        }
        
        /// <summary>
        /// Technologies whose level-1 quest closes the form instead of opening the technology
        /// screen.
        /// </summary>
        private readonly TechnologyTypeId[] _techTypeIdsNoTransfer =
                                                                {
                                                                    TechnologyTypeId.Barracks,
                                                                    TechnologyTypeId.CyberDog,
                                                                    TechnologyTypeId.TradeGate,
                                                                    TechnologyTypeId.EmbrasureSystems,
                                                                    TechnologyTypeId.Airbase,
                                                                }; 
        
        /// <summary>
        /// Troop types whose single-unit quest closes the form instead of opening the unit shop.
        /// </summary>
        private readonly TroopsTypeId[] _troopsTypeIdsNoTransfer =
                                                                {
                                                                    TroopsTypeId.InfantryUnit1,
                                                                    TroopsTypeId.InfantryUnit2,
                                                                    TroopsTypeId.AirUnit1,
                                                                } ;

        public NordsQuestTransferContext(UserReadContext user, UserRef<QuestState> state) : base(user, state)
        {
        }
        
        protected override void DoTechQuestAction(QuestState questState, SceneObjectType soType)
        {
            QuestCompletionByTechnology byTechnology;
            QuestCompletionByDrawingOrTechnology byDrawingOrTechnology;
            // Both completions are read inside one short read scope, and the user context is
            // disposed before any form is closed or opened.
            using (var user = AppModel.ReadUser())
            {
                byTechnology = user.Quests.GetCompletionByTechnology(questState);
                byDrawingOrTechnology = user.Quests.GetCompletionByDrawingOrTechnology(questState);
            }

            // Stays -1 when neither completion exists, which skips the no-transfer check below.
            var level = -1;
            if (byTechnology != null)
            {
                level = byTechnology.Level;
                QuestsUtils.QuestTechTypeId = byTechnology.SotId;
            }
            else if (byDrawingOrTechnology != null)
            {
                level = 1;
                // A drawing-or-technology completion counts as level 1. Its DrawingId minus 100 is
                // stored as the technology id in the static QuestsUtils.QuestTechTypeId.
                QuestsUtils.QuestTechTypeId = byDrawingOrTechnology.DrawingId - 100;
            }

            // Only a level-1 target can close the form, and any other level always reaches
            // OpenRequiredTechnology.
            if (QuestsUtils.QuestTechTypeId != null && level == 1)
            {
                if (_techTypeIdsNoTransfer.Contains((TechnologyTypeId)QuestsUtils.QuestTechTypeId.Value))
                {
                    AppViewModel.Forms.Close();
                    return;
                }
            }
            OpenRequiredTechnology(questState, soType);
        }

        protected override void DoTroopsQuestAction(QuestState questState, SceneObjectType soType)
        {
            QuestCompletionByTroops byTroops;
            using (var user = AppModel.ReadUser())
            {
                byTroops = user.Quests.GetCompletionByTroops(questState);
            }

            if (byTroops == null)
                return;

            // A quest for two InfantryUnit1 still opens the shop; only a count of exactly 1 for a
            // listed type closes the form.
            var isDemandedCount = byTroops.CountRequired == 1;
            
            if (isDemandedCount && _troopsTypeIdsNoTransfer.Contains(byTroops.TroopsTypeId))
            {
                AppViewModel.Forms.Close();
                return;
            }
            OpenUnitShop(soType);
        }

        protected override void DoBunkerUpgradeAction()
        {
            // Targets the fixed value 150 directly instead of resolving a slot through
            // GetTargetSlot.
            MoveToTargetBuilding(150);
        }

        /// <summary>
        /// C# allows casting any int to the enum, so an unknown prototype id matches no case and
        /// falls through to null.
        /// </summary>
        protected override int? GetTargetSlot(UserReadContext user, int prototypeId, int sotId)
        {
            switch ((NordsBuildQuestPrototypes)prototypeId)
            {
                case NordsBuildQuestPrototypes.Brewery1:
                    // A level-1 brewery already on the fixed slot is targeted directly. At any
                    // other level the choice goes to QuestsUtils.SetSlotForWizard with the same
                    // slot and the required sotId.
                    var breweryInBigSlot = user.Sector.GetBuildingOnSlot((int) NordsBuildingTargetSlots.Brewery1);
                    return breweryInBigSlot.Level == 1 ? (int) NordsBuildingTargetSlots.Brewery1 : QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Brewery1, sotId);
                case NordsBuildQuestPrototypes.Brewery2:
                    var breweryInSmallSlot = user.Sector.GetBuildingOnSlot((int) NordsBuildingTargetSlots.Brewery2);
                    return breweryInSmallSlot.Level == 1 ? (int) NordsBuildingTargetSlots.Brewery2 : QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Brewery2, sotId);
                case NordsBuildQuestPrototypes.Warehouse1:
                    return QuestsUtils.SetSlotForWizard(user, (int)  NordsBuildingTargetSlots.Warehouse1, sotId);
                case NordsBuildQuestPrototypes.Warehouse2:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Warehouse2, sotId);
                case NordsBuildQuestPrototypes.Bank1:
                    return QuestsUtils.SetSlotForWizard(user, (int)  NordsBuildingTargetSlots.Bank1, sotId);
                case NordsBuildQuestPrototypes.Bank2:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Bank2, sotId);
                case NordsBuildQuestPrototypes.Barracks:
                    return QuestsUtils.SetSlotForWizard(user, (int)  NordsBuildingTargetSlots.Barracks, sotId);
                // The dragon lair slot is returned as it is, without consulting the user's sector.
                case NordsBuildQuestPrototypes.BuildDragonLair:
                    return (int) NordsBuildingTargetSlots.BuildDragonLair;
                // The regular and promo variants of the turret quest share one target slot. The
                // immortals quests likewise share the Robots slot.
                case NordsBuildQuestPrototypes.BuyTurret:
                case NordsBuildQuestPrototypes.BuyTurretPromo:
                    return QuestsUtils.SetSlotForWizard(user, (int)  NordsBuildingTargetSlots.Turret, sotId);
                case NordsBuildQuestPrototypes.BuyImmortals:
                case NordsBuildQuestPrototypes.BuyImmortalsPromo:
                    return  QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Robots, sotId);
            }

            return null;
        }
    }
}
