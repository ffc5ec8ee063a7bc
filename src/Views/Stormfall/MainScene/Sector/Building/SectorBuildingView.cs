/*
 * Places one sector slot on the sector map and shows either the empty-slot image or the building
 * image, driven by the bound context's Slot, Building, State and Offset values. Bind subscribes to
 * those values and applies slot and building at once. UpdateBuilding picks which image is active,
 * and each such change reruns the click-target selection. That selection decides whether clicks go
 * to the slot image, the building image or the details collider. Clicks are sent on to the
 * context, and presses play an HSV highlight on both images.
 */
#region

using System.Collections.Generic;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Sound;
using UnityEngine;
using Assets.Views.Controls.MainScene.Sector.Building;
using Assets.Views.Controls;
using Assets.Views.Controls.Helpers;

#endregion

namespace Assets.Views.Stormfall.MainScene.Sector.Building
{
    public class SectorBuildingView : SectorBuildingDetailsView
    {
        /// <summary>
        /// Names which of the click targets currently receives input; the numeric values double as
        /// keys in _handlers.
        /// </summary>
        public enum ColliderTypeStates
        {
            None,
            Details,
            Slot,
            Building
        }

        /// <summary>
        /// Which of the two images is shown; None holds only until UpdateBuilding first runs after
        /// Bind, which always sets one of the other two.
        /// </summary>
        private enum ActiveStates
        {
            None,
            SlotActive,
            BuildingActive,
        }

        /// <summary>
        /// Start and end HSV values for the press tween, passed to SetHsv in OnPress together with
        /// Duration and AnimationCurve; the slot pair goes to the slot image and the building pair
        /// to the building image.
        /// </summary>
        public Vector3 SlotFrom = new Vector3(1, 1, 1);
        public Vector3 SlotTo = new Vector3(1, 1.5f, 1.5f);
        public Vector3 BuildingFrom = new Vector3(1, 1, 1);
        public Vector3 BuildingTo = new Vector3(1, 1.5f, 1.5f);
        public AnimationCurve AnimationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public float Duration = 0.1f;

        public SectorSlotImage Building;
        public SectorSlotImage Slot;
        public AudioClip DefaultSound;
        public SoundAsset DefaultSoundAsset;

        private ActiveStates _currentState = ActiveStates.None;
        /// <summary>
        /// Not serialized, so it starts as None on each load and is only changed by
        /// UpdateClickHandlerState.
        /// </summary>
        [System.NonSerialized]
        public ColliderTypeStates ColliderState;
        /// <summary>
        /// Click handlers keyed by (int)ColliderTypeStates; Slot and Building are fixed in Awake,
        /// while the Details entry starts null and is swapped by OnDetailsAdded and
        /// OnDetailsRemoving.
        /// </summary>
        private Dictionary<int, IDragHandler> _handlers;

        /// <summary>
        /// Resolved through GetHandler rather than _handlers, so for Details it reads
        /// Details.ColliderClick directly.
        /// </summary>
        private IDragHandler CurrentHandler
        {
            get { return GetHandler(ColliderState); }
        }

        #region mono

        protected override void Awake()
        {
            base.Awake();
            // Slot and Building are captured as they are right after base.Awake; later
            // reassignment of those fields does not reach this table.
            _handlers = new Dictionary<int, IDragHandler>
            {
                {(int)ColliderTypeStates.Slot, Slot},
                {(int)ColliderTypeStates.Building, Building},
                {(int)ColliderTypeStates.Details, null},
            };
        }

        protected override void OnDestroy()
        {
            // Detaches from the context before the base teardown so no change event calls into a
            // destroyed view.
            Unbind();
            base.OnDestroy();
        }

        #endregion

        protected override void UpdateView()
        {
            // Unbind and Bind around base.UpdateView keep a single set of change handlers attached
            // across repeated refreshes.
            Unbind();
            base.UpdateView();
            Bind();
        }

        protected void Bind()
        {
            if (Context == null) return;
            // Slot and Building are applied right after subscribing; State and Offset are only
            // applied when they next change.
            _currentState = ActiveStates.None;
            Context.Slot.OnChange += UpdateSlot;
            UpdateSlot();
            Context.Building.OnChange += UpdateBuilding;
            UpdateBuilding();
            Context.State.OnChange += UpdateBuildingState;
            Context.Offset.OnChange += UpdateBuildingOfset;
        }

        protected void Unbind()
        {
            if (Context == null) return;
            Context.Slot.OnChange -= UpdateSlot;
            Context.Building.OnChange -= UpdateBuilding;
            Context.State.OnChange -= UpdateBuildingState;
            Context.Offset.OnChange -= UpdateBuildingOfset;
        }

        protected override void OnDetailsRemoving()
        {
            // Disabled before being dropped from the table, so the details collider stops raising
            // Clicked and Pressed into this view.
            DisableClickHandler(_handlers[(int)ColliderTypeStates.Details]);
            _handlers[(int)ColliderTypeStates.Details] = null;
        }

        protected override void OnDetailsAdded()
        {
            // With no details collider nothing changes; otherwise the table gets the collider and
            // the click target is recomputed with force, which enables the right handler.
            if (Details == null || Details.ColliderClick == null) return;
            _handlers[(int)ColliderTypeStates.Details] = Details.ColliderClick;
            UpdateClickHandlerState(true);
        }

        private void UpdateSlot()
        {
            var slotInfo = Context.Slot.Value;
            if (slotInfo == null) return;
            gameObject.name = slotInfo.Name;
            var sectorSize = ParentView.SectorSize;
            var offset = ParentView.SlotsOffset;
            var slotSize = slotInfo.SlotSize;
            var pos = slotInfo.PositionOnSector;
            // Converts the slot position to a local position about the sector centre plus
            // SlotsOffset, with z 0; e.g. X 100 on a sector 800 wide with offset.x 10 gives 100 -
            // 400 + 10 = -290.
            transform.localPosition = new Vector3(pos.X - sectorSize.x / 2 + offset.x, pos.Y - sectorSize.y / 2 + offset.y, 0);
            if (Slot != null)
            {
                var iconsNames = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.SectorSlots);
                if (iconsNames != null)
                {
                    // The slot kind's integer value indexes the slot icon list; a kind outside the
                    // list leaves the current sprite unchanged.
                    var index = (int)slotInfo.SlotKind;
                    if (index >= 0 && index < iconsNames.Count)
                    {
                        Slot.Set(iconsNames[index]);
                    }
                }
                var slotId = slotInfo.SlotId;
                var needDepth = SectorBuildingsHelper.SlotNeedsDepth(slotId);
                if (needDepth)
                {
                    // One below the default building depth for the same position, so the slot
                    // image sorts just beneath a building placed there.
                    Slot.Depth = GetBuildingDefaultDepth(slotInfo) - 1;
                }
            }
            if (Details != null)
            {
                // The details collider takes the slot's size, not the sprite's.
                Details.SetColliderDimensions(new Vector3(slotSize.Width, slotSize.Height));
            }
        }

        private void UpdateBuilding()
        {
            var buildingInfo = Context.Building.Value;
            // A null building means an empty slot: the slot image is shown, the building image
            // hidden, and depth and offsets are left as they were.
            if (buildingInfo == null)
            {
                _currentState = ActiveStates.SlotActive;
                UpdateCurrentState();
                return;
            }
            Building.Set(buildingInfo.SpriteName, GetAnimationPrefabPath(), buildingInfo.InitState, buildingInfo.FirstLvlSpriteName);
            Building.Offset = buildingInfo.InitialOffset;
            _currentState = ActiveStates.BuildingActive;
            UpdateCurrentState();
            // When the per-type-and-level offset lookup returns null, the static image and details
            // offsets keep their previous values.
            UpdateDepth();
            var offsetInfo = SectorBuildingsHelper.GetOffset(buildingInfo.TypeId, buildingInfo.Level);
            if (offsetInfo == null) return;
            Building.SetStaticImageOffset(offsetInfo.StaticImageOffset);
            if (Details != null)
            {
                Details.UpdateOffset(offsetInfo.DetailsOffset);
            }
        }

        private void UpdateBuildingState()
        {
            Building.SetState(Context.State.Value);
        }

        private void UpdateBuildingOfset()
        {
            Building.Offset = Context.Offset.Value;
        }

        private string GetAnimationPrefabPath()
        {
            // Returns null when animation is disabled, an empty string when there is no building,
            // and otherwise a folder per building type, e.g. TypeId 12 gives
            // "Animation/Sector/b_12/".
            if (!ParentView.AnimationEnabled)
            {
                return null;
            }
            var sectorBuildingInfo = Context.Building.Value;
            if (sectorBuildingInfo == null)
            {
                return string.Empty;
            }
            return string.Format("Animation/Sector/b_{0}/", sectorBuildingInfo.TypeId);
        }

        private void UpdateCurrentState()
        {
            // At most one image is active; with None both are hidden. The click target is
            // recomputed because it depends on which image is shown.
            if (Slot != null) Slot.gameObject.SetActive(_currentState == ActiveStates.SlotActive);
            if (Building != null) Building.gameObject.SetActive(_currentState == ActiveStates.BuildingActive);
            UpdateClickHandlerState(true);
        }

        private void UpdateDepth()
        {
            // A custom depth for the slot id wins; otherwise the position-based default is used,
            // and with no slot the depth stays unchanged.
            var slotInfo = Context.Slot.Value;
            if (slotInfo != null)
            {
                var customDepth = SectorBuildingsHelper.GetCustomDepth(slotInfo.SlotId);
                if (customDepth != null)
                {
                    Building.Depth = customDepth.BuildingDepth;
                    return;
                }
            }
            if (slotInfo != null && ParentView != null)
            {
                Building.Depth = GetBuildingDefaultDepth(slotInfo);
            }
        }

        private int GetBuildingDefaultDepth(SectorSlotInfo slotInfo)
        {
            // Default depth comes from the slot position and the parent's sector size through
            // SectorBuildingDepthManager.
            return GetBuildingDefaultDepth(slotInfo.PositionOnSector);
        }

        private int GetBuildingDefaultDepth(SectorSlotPos pos)
        {
            return SectorBuildingDepthManager.GetDepth(pos, ParentView.SectorSize);
        }

        private void UpdateClickHandlerState(bool force)
        {
            // Building types with a full click area take clicks on the visible image (building
            // image if a building is shown, slot image otherwise); all others, and the no-context
            // case, use the details collider.
            var sectorBuildingInfo = Context != null ? Context.Building.Value : null;
            var fullCoverage = sectorBuildingInfo != null && SectorBuildingsHelper.IsBuildingWithFullCkickArea(sectorBuildingInfo.TypeId);
            var state = fullCoverage
                        ? _currentState == ActiveStates.BuildingActive ? ColliderTypeStates.Building : ColliderTypeStates.Slot
                        : ColliderTypeStates.Details;
            // Without force an unchanged target is skipped; every call shown passes true.
            if (!force && state == ColliderState)
            {
                return;
            }
            switch (state)
            {
                // The drag camera is given to the image before it becomes the active target.
                case ColliderTypeStates.Building:
                    Building.SetDragCamera(ParentView.DragCamera);
                    break;
                case ColliderTypeStates.Slot:
                    Slot.SetDragCamera(ParentView.DragCamera);
                    break;
            }
            // The old target is disabled through ColliderState before it is overwritten; this also
            // removes its ChildOnClick and OnPress subscriptions, so re-enabling the same handler
            // does not subscribe twice.
            DisableClickHandler(CurrentHandler);
            ColliderState = state;
            EnableCurrentClickHandler();
        }

        private void EnableCurrentClickHandler()
        {
            IDragHandler handlerToEnable = null;
            // Each non-null handler other than the target is disabled, so at most one listens; a
            // null target entry, such as Details before OnDetailsAdded, leaves none enabled.
            foreach (var kvp in _handlers)
            {
                if (kvp.Value == null) continue;
                var key = kvp.Key;
                if (key == (int)ColliderState)
                {
                    handlerToEnable = kvp.Value;
                }
                else
                {
                    DisableClickHandler(kvp.Value);
                }
            }
            if (handlerToEnable == null) return;
            handlerToEnable.ClickEnabled = true;
            handlerToEnable.Clicked += ChildOnClick;
            handlerToEnable.Pressed += OnPress;
            // The sound is read again on every enable, so it follows the building type at that
            // moment.
            handlerToEnable.ClickSound = GetCurrentSound();

        }

        private SoundAsset GetCurrentSound()
        {
            // -1 is what the audio lookup receives when there is no building; a missing context or
            // a null lookup result falls back to DefaultSoundAsset.
            var buildingId = -1;

            if (Context == null)
            {
                return DefaultSoundAsset;
            }

            if (Context.Building.Value != null)
            {
                buildingId = Context.Building.Value.TypeId;
            }
            var info = SectorBuildingsHelper.GetBuildingAudio(buildingId);
            if (info != null)
                return info;

            return DefaultSoundAsset;
        }

        private void DisableClickHandler(IDragHandler handler)
        {
            // A null handler is ignored; otherwise click, drag and long press are all turned off
            // and both callbacks detached.
            if (handler == null) return;
            handler.ClickEnabled = false;
            handler.DragEnabled = false;
            handler.LongPressEnabled = false;
            handler.Clicked -= ChildOnClick;
            handler.Pressed -= OnPress;
        }

        private void ChildOnClick()
        {
            if (Context != null)
            {
                Context.Click();
            }
        }

        private void OnPress(bool pressed)
        {
            // Unity's object test skips a destroyed image. Pressing plays the HSV tween forward on
            // both images whether or not they are active; releasing plays it back.
            if (Building)
            {
                if (pressed)
                {
                    Building.SetHsv(BuildingFrom, BuildingTo, Duration, AnimationCurve);
                }
                else
                {
                    Building.ResetHsv();
                }
            }
            if (Slot)
            {
                if (pressed)
                {
                    Slot.SetHsv(SlotFrom, SlotTo, Duration, AnimationCurve);
                }
                else
                {
                    Slot.ResetHsv();
                }
            }
        }

        private IDragHandler GetHandler(ColliderTypeStates state)
        {
            // None and Details both resolve to the details collider, or to null when there is no
            // details view.
            switch (state)
            {
                case ColliderTypeStates.Slot:
                    return Slot;
                case ColliderTypeStates.Building:
                    return Building;
                default:
                    return Details == null ? null : Details.ColliderClick;
            }
        }
    }
}
