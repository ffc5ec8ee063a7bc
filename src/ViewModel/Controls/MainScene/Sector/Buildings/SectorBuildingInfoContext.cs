/*
 * Base view-model for the building on one slot. It exposes Slot (id, name, position, size, kind),
 * Building (sprite, offset, type, level) and ShowSelection. Set stores the slot and resubscribes,
 * and Subscribe records the current building's id and UserRef or, for an empty slot, listens for
 * additions. Refresh compares the model with what was recorded; on any mismatch it clears Building
 * and resubscribes instead of updating in place. When the two agree, it updates the slot info and
 * then runs the virtual hooks GetBuildingChaged, GetBuildingInfo, GetOffset, UpdateDetails and
 * ResetDetails, which subclasses override. Click opens the building's form, or the shop for an
 * empty slot.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using UnityEngine;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Controls.MainScene.Sector;
using Assets.ViewModel.Base;


namespace Assets.ViewModel.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingInfoContext : RefreshableContext, ISettableContext<SlotInfo>
    {
        /// <summary>
        /// Snapshot handed to the views. Refresh writes AnimationEnabled after the snapshot is
        /// built.
        /// </summary>
        public class SectorBuildingInfo
        {
            public long BuildingId;
            public int TypeId;
            public int Level;
            public string SpriteName;
            public SectorSlotPos Offset;
            public bool AnimationEnabled;
        }

        protected SlotInfo _slot;
        /// <summary>
        /// Set together with _building in Subscribe. A null id means the slot was recorded as
        /// empty.
        /// </summary>
        protected long? _buildingId;
        protected UserRef<SceneObject> _building;

        /// <summary>
        /// Building state the views animate; None is never passed to an animation.
        /// </summary>
        public enum BuildingState
        {
            None,
            Normal,
            Broken
        }

        public readonly Property<SectorBuildingInfo> Building = new Property<SectorBuildingInfo>();
        public readonly Property<SectorSlotInfo> Slot = new Property<SectorSlotInfo>();
        public readonly BoolProperty ShowSelection = new BoolProperty();

        public SectorBuildingInfoContext()
        {
        }

        /// <summary>
        /// Unlike SectorBuildingContext.Set, there is no reference check here, so every call
        /// resubscribes.
        /// </summary>
        public void Set(SlotInfo slot)
        {
            _slot = slot;
            MarkAsDirtyAndResubscribe();
        }

        protected sealed override void Subscribe(UserReadContext user)
        {
            if (_slot == null)
                return;

            var containedBuildnig = user.Sector.GetBuildingOnSlot(_slot.Id);
            if (containedBuildnig == null)
            {
                _buildingId = null;
                // For an empty slot, both the id and the reference are cleared, so Click and
                // GetBuildingSceneObject treat the slot as empty.
                _building.Reset();
                SubscribeSlot(user, _slot.Id);
            }
            else
            {
                _buildingId = containedBuildnig.Id;
                _building = new UserRef<SceneObject>(user, containedBuildnig);
                SubscribeBuilding(user, containedBuildnig);
            }
        }

        protected virtual void SubscribeSlot(UserReadContext user, int slotId)
        {
            Subscriber.Enable(user.Sector.OnBuildingsAdded, o => _slot.Id == o.GraphicsInfo.SlotId);
        }

        protected virtual void SubscribeBuilding(UserReadContext user, SceneObject so)
        {
            // _buildingId is read when the event fires, not when subscribing.
            Subscriber.Enable(user.Sector.OnBuildingsRemoved, o => _buildingId == o.Id);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnTypeChanged);
        }

        protected sealed override void Refresh(UserReadContext user)
        {
            if (_slot == null)
                return;

            var containedBuildnig = user.Sector.GetBuildingOnSlot(_slot.Id);
            // Resets in four cases: a building appeared, one vanished, it was replaced by another
            // id, or the same id now has a type different from the one shown (for example, 102
            // shown and 104 in the model). Resubscribing records the new id, so the next Refresh
            // gets past this check.
            if (containedBuildnig == null && _buildingId != null
                || (containedBuildnig != null && _buildingId == null)
                || (containedBuildnig != null && containedBuildnig.Id != _buildingId)
                || (containedBuildnig != null && Building.Value != null && Building.Value.TypeId != containedBuildnig.TypeId))
            {
                Building.Set(null);
                MarkAsDirtyAndResubscribe();
                return;
            }

            // Slot info is kept current even for an empty slot.
            UpdateSlot();

            if (_buildingId == null || containedBuildnig == null)
            {
                // Lets subclasses clear their details for an empty slot.
                ResetDetails();
                return;
            }
            
            // Building info is updated before the details. In the clicker subclass, this order
            // lets IsBroken change before the offset is read.
            UpdateBuilding(containedBuildnig);
            UpdateDetails(user, containedBuildnig);
            if (Building.Value != null)
                Building.Value.AnimationEnabled = AppModel.Settings.AnimationEnabled == SettingState.Enabled;
            }

        protected void UpdateSlot()
        {
            // Built only when no slot info exists or the slot id differs. For the same id, the
            // existing object is kept.
            if (Slot.Value == null || Slot.Value.SlotId != _slot.Id)
            {
                 Slot.Set(new SectorSlotInfo
                 {
                    SlotId = _slot.Id,
                    Name = "Slot#" + _slot.Id,
                    PositionOnSector = new SectorSlotPos(_slot),
                    SlotSize = StaticData.Current.SlotData.SlotSizes[_slot.KindId],
                    SlotKind = GetSlotKind(_slot)
                });
            }
           
        }

        protected void UpdateBuilding(SceneObject so)
        {
            // Building is replaced only when GetBuildingChaged reports a change. Subclasses add
            // their own checks, such as level or broken state.
            if (GetBuildingChaged(so))
                Building.Set(GetBuildingInfo(so));
        }

        protected virtual void ResetDetails()
        {
            
        }

        protected virtual void UpdateDetails(UserReadContext user, SceneObject so)
        {
        }

        /// <summary>
        /// Returns null when no building is recorded. Otherwise it opens a read context to resolve
        /// the reference.
        /// </summary>
        public Constructable GetBuildingSceneObject()
        {
            if (_building.IsNull)
                return null;

            using (var user = AppModel.ReadUser())
                return _building.Get(user).ConstructionInfo.Constructable;
        }

        protected virtual SectorBuildingInfo GetBuildingInfo(SceneObject so)
        {
            if (_buildingId == null)
                return null;

            var spriteName = GetBuildingSpriteName(so);
            return new SectorBuildingInfo
            {
                BuildingId = so.Id,
                SpriteName = so.BuildingInfo.Broken ? spriteName + "_b" : spriteName,
                Offset = GetOffset(so.Type.GraphicsInfo, so.Level),
                TypeId = so.TypeId,
                Level = so.Level
            };
        }

        protected virtual bool GetBuildingChaged(SceneObject so)
        {
            // Without a recorded id, this always reports a change. With one, it reports a change
            // when nothing is shown yet or the shown id differs. On a change, the slot is renamed,
            // for example to "Building#15[t_102,s_3]". Slot.Value exists here because Refresh runs
            // UpdateSlot first.
            if (!_buildingId.HasValue)
                return true;

            var result = (Building.Value == null || _buildingId.Value != Building.Value.BuildingId);
            if (result)
               Slot.Value.Name = string.Format("Building#{0}[t_{1},s_{2}]", so.Id, so.TypeId, _slot.Id);

            return result;
        }

        protected virtual string GetBuildingSpriteName(SceneObject so)
        {
            return so.Type.GraphicsInfo.GetLevelInfo(so.Level).FrameName;
        }

        /// <summary>
        /// Slot kinds not listed, and a null slot, map to Default.
        /// </summary>
        private SectorSlotInfo.SlotKinds GetSlotKind(SlotInfo slot)
        {
            if (slot == null)
                return SectorSlotInfo.SlotKinds.Default;

            switch (slot.KindId)
            {
                case SlotKindId.Decor:
                    return SectorSlotInfo.SlotKinds.Decor;
                case SlotKindId.ResourceCredits:
                    return SectorSlotInfo.SlotKinds.Credits;
                case SlotKindId.ResourceTitanium:
                    return SectorSlotInfo.SlotKinds.Titanite;
                case SlotKindId.ResourceUranium:
                    return SectorSlotInfo.SlotKinds.Uranium;
                case SlotKindId.Robots:
                    return SectorSlotInfo.SlotKinds.Robots;
                case SlotKindId.Turrets:
                    return SectorSlotInfo.SlotKinds.Turrets;
            }

            return SectorSlotInfo.SlotKinds.Default;
        }

        protected virtual SectorSlotPos GetOffset(GraphicsTypeInfo info, int level)
        {
            var levelInfo = info.GetLevelInfo(level);
            return new SectorSlotPos(levelInfo.OffsetX ?? 0, levelInfo.OffsetY ?? 0);
        }

        /// <summary>
        /// Hides the selection first. With a building, it opens that building's form; without one,
        /// it opens the building shop for this slot id.
        /// </summary>
        public void Click()
        {
            if (ShowSelection.Value)
                ToggleSelection(false);

            if (_buildingId != null)
            {
                AppViewModel.Forms.OpenBuilding(_building);
                return;
            }

            AppViewModel.Forms.Open(FormType.BuildingShopForm, new Forms.BuildingShop.BuildingShopContext.State
            {
                SlotId = _slot.Id,
            });
        }

        public void ToggleSelection(bool show)
        {
            ShowSelection.Set(show);
        }
    }
}
