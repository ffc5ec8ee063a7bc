/*
 * Extends the upgradeable building context with a clickable bubble over the building. The bubble
 * is either a resource-collect clicker for the titanium and uranium producers or a repair clicker
 * for buildings that can break. On each update, UpdateDetails clears the animation trigger, and
 * SetClickerVisibility chooses a ClickerType from the building's type id and decides whether the
 * bubble shows. That choice is kept in _clickerType, and OnClickClicker later dispatches on it to
 * collection or repair. A successful collection stamps _lastCollectDateTime, which keeps the
 * resource clicker hidden for the next five minutes. IsBroken takes part in change detection and
 * selects the broken sprite offsets.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Controls.MainScene.Sector;

namespace Assets.ViewModel.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingClickerContext : SectorBuildingUpgradeableContext
    {
        /// <summary>
        /// The values other than None are written to ClickerIconIndex, so their order picks the
        /// icon: ResourceTitanimum 0, ResourceUranium 1, RepairTurrel 2, RepairRobot 3. Reordering
        /// them changes which icon is shown.
        /// </summary>
        private enum ClickerType
        {
            None = -1,
            ResourceTitanimum,
            ResourceUranium,
            RepairTurrel,
            RepairRobot
        }

        /// <summary>
        /// Stored amount needed for the collect clicker while quest prototype 200178 is in an open
        /// state. Otherwise MinResourcesClickerAmount applies.
        /// </summary>
        public const int MinResourcesClickerAmountWithQuest = 1;
        public const int MinResourcesClickerAmount = 5;
        /// <summary>
        /// Minutes after a successful collection before the resource clicker may show again.
        /// </summary>
        public const int CollectMinutesDelay = 5;

        private ClickerType _clickerType;
        /// <summary>
        /// Holds default(DateTime), which is DateTime.MinValue, until the first collection, so the
        /// delay check passes before any collection has happened.
        /// </summary>
        private DateTime _lastCollectDateTime;

        public readonly BoolProperty IsBroken = new BoolProperty();
        public readonly IntProperty ResourceSlotKindId = new IntProperty();
        public readonly StringProperty ClickerTextValue = new StringProperty();
        public readonly BoolProperty ClickerAnimationTrigger = new BoolProperty();
        public readonly BoolProperty ClickerVisibility = new BoolProperty();
        public readonly IntProperty ClickerIconIndex = new IntProperty();

        public SectorBuildingClickerContext()
        {
        }

        protected override void UpdateDetails(UserReadContext user, SceneObject so)
        {
            base.UpdateDetails(user, so);

            // The trigger is reset on every update so that a later Set(true) after a click is a
            // real change again.
            ClickerAnimationTrigger.Set(false);
            SetClickerVisibility(user, so);
        }

        protected override bool GetBuildingChaged(SceneObject so)
        {
            var changed = base.GetBuildingChaged(so);
            // Both checks run before they are combined, so IsBroken is updated even when the base
            // already reports a change. Writing base || TryChangeBroken would short-circuit and
            // skip the update.
            var brokenChanged = TryChangeBroken(so);

            return changed || brokenChanged;
        }

        private bool TryChangeBroken(SceneObject so)
        {
            return IsBroken.Set(so.BuildingInfo.Broken);
        }

        private void SetClickerVisibility(UserReadContext user, SceneObject so)
        {
            // Kept so that OnClickClicker acts on the type chosen at the last update.
            _clickerType = GetClickerIconIndex(so);

            if (_clickerType == ClickerType.None)
            {
                ClickerVisibility.Set(false);
                return;
            }

            var canClicker = false;

            switch (_clickerType)
            {
                case ClickerType.ResourceTitanimum:
                case ClickerType.ResourceUranium:
                    // quest turn on shortcut
                    var resourcesForClickerCollect = user.Quests.HasOpenStateByPrototype(200178)
                        ? MinResourcesClickerAmountWithQuest
                        : MinResourcesClickerAmount;

                    // All three conditions must hold. With the quest open, a storage of 3 passes
                    // the threshold of 1; without it, at least 5 is needed. The normalized time
                    // must also be past the last collection plus 5 minutes: after a collection at
                    // minute 0, the clicker can reappear only after minute 5.
                    canClicker = so.BuildingInfo.LocalStorage != null
                                 && (int) so.BuildingInfo.LocalStorage.GetAny() >= resourcesForClickerCollect
                                 && _lastCollectDateTime.AddMinutes(CollectMinutesDelay) < user.Normalization.Time;
                    break;

                case ClickerType.RepairTurrel:
                case ClickerType.RepairRobot:
                    // A repair clicker needs a type that can break, a building that is currently
                    // broken, and no construction in progress.
                    canClicker = so.Type.BuildingInfo.CanBeBroken && so.BuildingInfo.Broken && !so.ConstructionInfo.IsInProgress;
                    break;
            }

            ClickerVisibility.Set(canClicker);

            // The icon and the resource kind are written only while the clicker is visible. A
            // hidden clicker keeps its previous values.
            if (!ClickerVisibility)
                return;

            // The resource kind comes from the slot's kind, not from the building type.
            ResourceSlotKindId.Set(GetResourceSlotIntKindId(_slot.KindId));
            ClickerIconIndex.Set((int) _clickerType);
        }

        private ClickerType GetClickerIconIndex(SceneObject so)
        {
            if (!so.IsBuilding)
                return ClickerType.None;

            // Listed type ids are mapped directly. Any other building gets the robot repair
            // clicker only if its type can be broken.
            switch (so.TypeId)
            {
                case 102:
                    return ClickerType.ResourceUranium;

                case 104:
                    return ClickerType.ResourceTitanimum;

                case 122:
                case 123:
                case 800:
                    return ClickerType.RepairTurrel;

                default:
                    return so.Type.BuildingInfo.CanBeBroken
                        ? ClickerType.RepairRobot
                        : ClickerType.None;
            }
        }

        protected override SectorSlotPos GetOffset(GraphicsTypeInfo info, int level)
        {
            var levelInfo = info.GetLevelInfo(level);
            // Broken buildings use the separate broken offsets, and a missing offset counts as 0.
            // This works because GetBuildingChaged has already updated IsBroken before
            // UpdateBuilding asks GetBuildingInfo for the offset.
            return (bool) IsBroken
                ? new SectorSlotPos(levelInfo.BrokenOffsetX ?? 0, levelInfo.BrokenOffsetY ?? 0)
                : new SectorSlotPos(levelInfo.OffsetX ?? 0, levelInfo.OffsetY ?? 0);
        }

        /// <summary>
        /// Maps titanium, uranium and credits slots to 0, 1 and 2. Any other kind falls back to 0,
        /// the same as titanium.
        /// </summary>
        private int GetResourceSlotIntKindId(SlotKindId slotKindId)
        {
            switch (slotKindId)
            {
                case SlotKindId.ResourceTitanium:
                    return 0;

                case SlotKindId.ResourceUranium:
                    return 1;

                case SlotKindId.ResourceCredits:
                    return 2;
            }

            return 0;
        }

        public void OnClickClicker()
        {
            // Dispatches on the type stored by the last SetClickerVisibility. None does nothing.
            switch (_clickerType)
            {
                case ClickerType.None:
                    return;

                case ClickerType.ResourceTitanimum:
                case ClickerType.ResourceUranium:
                    AppViewModel.WaitingView.DoClickerAction(CollectClickerResources);
                    break;

                case ClickerType.RepairTurrel:
                case ClickerType.RepairRobot:
                    RepairBuilding();
                    break;
            }
        }

        private void CollectClickerResources()
        {
            // Requires a recorded building id and reference. The edit context then confirms that
            // the referenced object still carries that id and returns otherwise.
            if (!_buildingId.HasValue || _building.IsNull)
                return;

            using (var user = AppModel.EditUser())
            {
                var so = _building.Get(user);
                if (so.Id != _buildingId.Value)
                    return;

                ClickerAnimationTrigger.Set(false);

                // A non-null, nonzero result such as 7 shows "+7", records the collection time and
                // hides the clicker. A null or zero result shows the storage-full text, and the
                // clicker stays visible.
                var cmdResult = user.Sector.ClickResourceBuilding(so);
                if (cmdResult != null && (int)cmdResult.GetAny() != 0)
                {
                    ClickerTextValue.Set(string.Format("+{0}", (int)cmdResult.GetAny()));
                    _lastCollectDateTime = user.Normalization.Time;
                    ClickerVisibility.Set(false);
                }
                else
                {
                    ClickerTextValue.SetLocalizedValue("forms-sectorResBuildingClicker-storageIsFull");
                } 

                // Raised after the text is set in either branch. Because the trigger was cleared
                // first, setting it here is always a change.
                ClickerAnimationTrigger.Set(true);
            }
        }

        private void RepairBuilding()
        {
            // The clicker is hidden before the command runs. On cancel or error, MarkAsDirty
            // forces a refresh, which recomputes visibility from the model.
            ClickerAnimationTrigger.Set(false);
            ClickerVisibility.Set(false);
            ClickerAnimationTrigger.Set(true);

            new RepairBuildingCmd(_building)
                .IfCancelledOrError(cmd => MarkAsDirty())
                .Execute();
        }
    }
}
