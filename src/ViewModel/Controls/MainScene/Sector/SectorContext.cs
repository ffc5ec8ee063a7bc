/*
 * Builds the sector view's building list and moves the camera to a building or a slot. On
 * Initialize, four fixed building contexts are bound to the slots holding the user's buildings of
 * matching type ids, and every other static slot becomes an entry in Buildings. MoveToBuilding and
 * MoveToSlot store a pending target and mark the context dirty. Refresh then raises
 * OnMoveToPosition once and clears the position. The view calls OnSectorMoveStarted to clear
 * selections and OnSectorMoveFinished to select the target, and hiding the Sector layer drops the
 * pending target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;

namespace Assets.ViewModel.Controls.MainScene.Sector
{
    /// <summary>
    /// Immutable slot coordinate; for X 3 and Y 5, ToString gives "[X = 3, Y = 5]".
    /// </summary>
    public struct SectorSlotPos
    {
        public readonly int X;
        public readonly int Y;

        public SectorSlotPos(int x, int y)
        {
            X = x;
            Y = y;
        }

        public SectorSlotPos(Model.Gameplay.Static.Data.SlotInfo info)
        {
            X = info.X;
            Y = info.Y;
        }

        public override string ToString()
        {
            return string.Format("[X = {0}, Y = {1}]", X, Y);
        }
    }

    public class SectorContext : RefreshableContext
    {
        /// <summary>
        /// Keys are building type ids looked up in the user's sector; the values are the four fixed
        /// contexts, which also join Buildings in every target search.
        /// </summary>
        private readonly Dictionary<int, SectorBuildingContext> _presetBuildingsTypeIds;

        /// <summary>
        /// Pending move target: Refresh clears only the position after raising the event, and the
        /// building or slot id stays until OnSectorMoveFinished or HideAllPointers uses or drops
        /// it; MoveToBuilding and MoveToSlot each null the other id, so at most one is set.
        /// </summary>
        private SectorSlotPos? _moveToPosition;
        private long? _moveToBuilding;
        private int? _moveToSlot;

        public readonly SectorBuildingContext CommandCenter = new SectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
        public readonly SectorBuildingContext Gate = new SectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Leveled);
        public readonly SectorBuildingContext Hospital = new SectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
        public readonly SectorBuildingContext Bunker = new SectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
        public readonly SectorSoundContext SectorSound = new SectorSoundContext();
        public readonly SectorClickersContext Clickers = new SectorClickersContext();

        public readonly BoolProperty AnimationEnabled = new BoolProperty();

        public readonly Collection<SectorBuildingContext> Buildings = new Collection<SectorBuildingContext>();

        public SectorContext()
        {
            _presetBuildingsTypeIds = new Dictionary<int, SectorBuildingContext>
                {
                    { 110, CommandCenter },
                    { 202, Gate },
                    { 152, Hospital },
                    { 150, Bunker}
                };
        }

        public event Action<SectorSlotPos, SectorMovingTarget> OnMoveToPosition;

        protected override void Initialize(UserReadContext user)
        {
            AnimationEnabled.Set(GetAnimationState(user));

            AppViewModel.Layers.LayerEnableChanged += HideAllPointers;
        
            var usedSlots = RefreshPresetBuildings(user);
            // Keeps each static slot whose id no fixed building claimed; with fixed buildings on
            // slots 3 and 7, every slot except 3 and 7 goes to Buildings.
            var otherSlots = StaticData.Current.SlotData.Slots.Where(slot => usedSlots.All(uS => uS != slot.Id));

            Buildings.Set(otherSlots);
        }

        protected override void RefreshFake()
        {
            Buildings.Set(null);
        }

        protected override void Refresh(UserReadContext user)
        {
            // With no handler attached nothing is raised, and the pending position stays for a
            // later refresh.
            if (_moveToPosition != null && OnMoveToPosition != null)
            {
                OnMoveToPosition(_moveToPosition.Value, new SectorMovingTarget {MoveToBuilding = _moveToBuilding, MoveToSlot = _moveToSlot});
                _moveToPosition = null;
            }
            
        }

        protected bool GetAnimationState(UserReadContext user)
        {
            // Reads the app-wide setting rather than the passed user; any state other than
            // Disabled counts as enabled.
            return AppModel.Settings.AnimationEnabled != Model.Gameplay.Users.SettingState.Disabled;
        }

        /// <summary>
        /// A missing building or a slot id absent from static data skips that entry and leaves its
        /// context unset; only the slot ids actually bound are returned.
        /// </summary>
        private List<int> RefreshPresetBuildings(UserReadContext user)
        {
            var usedSlots = new List<int>();
            foreach (var presetBuilding in _presetBuildingsTypeIds)
            {
                var building = user.Sector.GetBuildingByType(presetBuilding.Key);
                if (building == null) continue;

                var slot = StaticData.Current.SlotData.Slots.FirstOrDefault(s => s.Id == building.GraphicsInfo.SlotId);
                if (slot == null) continue;

                presetBuilding.Value.Set(slot);
                usedSlots.Add(slot.Id);
            }
            
            return usedSlots;
        }

        /// <summary>
        /// Does nothing when no context shows a building with this id; otherwise the slot's sector
        /// position becomes the pending target for the next Refresh.
        /// </summary>
        public void MoveToBuilding(long soId)
        {
            var target = GetTargetBuilding(soId);

            if (target == null) return;
            
            _moveToBuilding = soId;
            _moveToSlot = null;
            _moveToPosition = target.Context.Value.Slot.Value.PositionOnSector;
            MarkAsDirty();
        }

        public void MoveToSlot(int slotId)
        {
            // Searches only Buildings, not the fixed contexts; SingleOrDefault throws if more than
            // one entry has this slot id.
            var target = Buildings.SingleOrDefault(b => b.Context.Value.Slot.Value.SlotId == slotId);
            if (target != null)
            {
                _moveToSlot = slotId;
                _moveToBuilding = null;
                _moveToPosition = target.Context.Value.Slot.Value.PositionOnSector;
                MarkAsDirty();
            }
        }

        private SectorBuildingContext GetTargetBuilding(long soId)
        {
            // Fixed contexts are included so a building on a preset slot can be targeted; Union
            // drops duplicates by default equality.
            return Buildings.Union(_presetBuildingsTypeIds.Values).SingleOrDefault(b => b.Context.Value.Building.Value != null && b.Context.Value.Building.Value.BuildingId == soId);
        }

        private void HideAllPointers(LayerId layerId, bool isActive)
        {
            // Only the Sector layer turning inactive counts: the pending ids are dropped so
            // nothing is selected after the sector is hidden, and every selection is cleared.
            if (layerId == LayerId.Sector && !isActive)
            {
                _moveToBuilding = null;
                _moveToSlot = null;
                OnSectorMoveStarted();
            }
        }

        public void OnHospitalClick()
        {
            AppViewModel.Forms.Open(FormType.HospitalForm);
        }

        public void OnSectorMoveFinished()
        {
            // A building target takes priority over a slot target, and the one used is cleared, so
            // a second call selects nothing.
            if (_moveToBuilding != null)
            {
                var building = Buildings.Union(_presetBuildingsTypeIds.Values).FirstOrDefault(b => b.Context.Value.Building.Value != null && b.Context.Value.Building.Value.BuildingId == _moveToBuilding);
                if (building != null)
                {
                    building.Context.Value.ToggleSelection(true);
                }
                _moveToBuilding = null;
            }
            else if (_moveToSlot != null)
            {
                var building = Buildings.Union(_presetBuildingsTypeIds.Values).FirstOrDefault(b => b.Context.Value.Slot.Value != null && b.Context.Value.Slot.Value.SlotId == _moveToSlot);
                if (building != null)
                {
                    building.Context.Value.ToggleSelection(true);
                }
                _moveToSlot = null;
            }
        }

        public void OnSectorMoveStarted()
        {
            foreach (var building in Buildings.Union(_presetBuildingsTypeIds.Values))
            {
                if (building.Context.Value != null)
                {
                    building.Context.Value.ToggleSelection(false);
                }
            }
        }
    }
}
