/*
 * Displays one sector slot either as an empty slot image or as a building image, driven by a
 * context whose Slot, Building, State and Offset values raise change events. UpdateView unbinds,
 * lets the base refresh and rebinds, and Bind applies the slot and building once immediately. The
 * building image gets its sprite, prefab path, state, offset and depth. One of three click targets
 * (slot image, building image or details collider) is chosen and the others are switched off.
 * Press and release tint both images through HSV tweens, and a click goes to the context.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views.Controls.Helpers;
using Assets.Views.Controls.MainScene.Sector;
using Assets.Views.Controls.MainScene.Sector.Building;
using UnityEngine;
using Assets.Views.Controls;
using Assets.Views.Stormfall.MainScene.Sector.Building;
using Assets.Views.Stormfall.MainScene.Sector;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
    /// <summary>
    /// Вью "свободного слота для строения", расположенного в секторе, а так же вью уже построенного строения.
    /// </summary>
    public class SectorBuildingView : SectorBuildingDetailsView
    {
        /// <summary>
        /// Which click target is active; the numeric values are the keys of _handlers, and None has
        /// no entry there.
        /// </summary>
        public enum ColliderTypeStates
        {
            None = 0,
            Details = 1,
            Slot = 2,
            Building = 3
        }

        /// <summary>
        /// Which of the two images is shown; reset to None on every Bind.
        /// </summary>
        private enum ActiveStates
        {
            None = 0,
            SlotActive = 1,
            BuildingActive = 2
        }

        public SectorSlotImage Building; //Лэйаут здания
        public SectorSlotImage Slot;     //лэйаут слота
        public UnityEngine.AudioClip DefaultSound;

        [NonSerialized]
        public ColliderTypeStates ColliderState;

        private ActiveStates _currentState = ActiveStates.None;
        /// <summary>
        /// The Details entry starts null and is filled and cleared as details are added and
        /// removed.
        /// </summary>
        private Dictionary<int, IDragHandler> _handlers;

        /// <summary>
        /// HSV tween endpoints for press, kept separately for slot and building: From is the
        /// resting value, To the pressed value.
        /// </summary>
        public Vector3 SlotFrom = new Vector3(1f, 1f, 1f);
        public Vector3 SlotTo = new Vector3(1f, 1.5f, 1.5f);
        public Vector3 BuildingFrom = new Vector3(1f, 1f, 1f);
        public Vector3 BuildingTo = new Vector3(1f, 1.5f, 1.5f);
        public AnimationCurve AnimationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public float Duration = 0.1f;

        /// <summary>
        /// Resolved through GetHandler rather than _handlers, so None also yields the details
        /// collider.
        /// </summary>
        private IDragHandler CurrentHandler { get { return GetHandler(ColliderState); } }
        
        #region lifecycle

        protected override void Awake()
        {
            base.Awake();

            // Built in Awake from the serialized Slot and Building references; a null entry is
            // skipped when enabling handlers.
            _handlers = new Dictionary<int, IDragHandler>
                {
                    {(int)ColliderTypeStates.Slot, Slot},
                    {(int)ColliderTypeStates.Building, Building},
                    {(int)ColliderTypeStates.Details, null}
                };
        }

        protected override void OnDestroy()
        {
            // Unbinding before base teardown stops the context from calling into this view.
            Unbind();
            base.OnDestroy();
        }
        #endregion

        #region bindings

        protected override void UpdateView()
        {
            // Unbind runs before the base refresh, so the handlers are removed from the context
            // that was bound until now.
            Unbind();
            base.UpdateView();
            Bind();
        }

        protected void Bind()
        {
            if (Context == null) return;

            // Cleared so UpdateBuilding sets the state from scratch.
            _currentState = ActiveStates.None;

            Context.Slot.OnChange += UpdateSlot;
            UpdateSlot();

            Context.Building.OnChange += UpdateBuilding;
            UpdateBuilding();

            // State and Offset are only subscribed here; their current values reach the building
            // through InitState and InitialOffset in UpdateBuilding.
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
            // The details handler is switched off and dropped, so later EnableCurrentClickHandler
            // passes skip it.
            DisableClickHandler(_handlers[(int)ColliderTypeStates.Details]);
            _handlers[(int)ColliderTypeStates.Details] = null;
        }

        protected override void OnDetailsAdded()
        {
            // Ignored when the details have no click collider; otherwise the handler is registered
            // and the target recomputed with force, since details may now be the current one.
            if (Details == null || Details.ColliderClick == null) return;

            _handlers[(int)ColliderTypeStates.Details] = Details.ColliderClick;
            UpdateClickHandlerState(true);
        }

        #region ViewModel => View
        /// <summary>
        /// Обновление макета слота
        /// </summary>
        private void UpdateSlot()
        {
            var slotInfo = Context.Slot.Value;
            if (slotInfo == null) return;

            gameObject.name = slotInfo.Name;
            var sectorSize = ParentView.SectorSize;
            var slotSize = slotInfo.SlotSize;
            var offsets = slotInfo.PositionOnSector;
            // Slot positions are counted from the sector corner, so half the sector size is
            // subtracted and the parent's slot offset added. Example: sector 1000x800, slot at
            // (600,300), offset (0,0) gives local (100,-100).
            transform.localPosition = new Vector3(offsets.X - sectorSize.x / 2 + ParentView.SlotsOffset.x, offsets.Y - sectorSize.y / 2 + ParentView.SlotsOffset.y, 0);

            // задаем размер области свайпа и слоту
            if (Slot != null)
            {
                var sectorSlotIcons = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.SectorSlots);
                if (sectorSlotIcons != null)
                {
                    // SlotKind indexes the slot icon list; an out-of-range kind keeps the previous
                    // sprite.
                    int icon = (int)slotInfo.SlotKind;
                    if (icon >= 0 && icon < sectorSlotIcons.Count)
                    {
                        Slot.Set(sectorSlotIcons[icon]);
                    }
                }

                int slotId = slotInfo.SlotId;
                // Only slots the helper marks get an explicit depth, one below the building
                // default for that position, so the slot draws beneath a building there.
                bool needsDepth = SectorBuildingsHelper.SlotNeedsDepth(slotId);
                if (needsDepth)
                {
                    Slot.Depth = GetBuildingDefaultDepth(slotInfo) - 1;
                }
            }

            // The details collider and click area follow the slot size, not the sprite.
            if (Details != null)
            {
                if (Details.Collider != null)
                {
                    Details.Collider.size = new Vector3(slotSize.Width, slotSize.Height);
                }
                if (Details.ColliderClick != null)
                {
                    Details.ColliderClick.SetDimensions(slotSize.Width, slotSize.Height);
                }
            }
        }

        /// <summary>
        /// Обновление макета строения
        /// </summary>
        private void UpdateBuilding()
        {
            var buildingInfo = Context.Building.Value;
            // Without a building the slot image is shown and the building image hidden.
            if (buildingInfo == null)
            {
                _currentState = ActiveStates.SlotActive;
                UpdateCurrentState();
                return;
            }
            Building.Set(buildingInfo.SpriteName, GetAnimationPrefabPath(), buildingInfo.InitState);
            Building.Offset = buildingInfo.InitialOffset;

            _currentState = ActiveStates.BuildingActive;
            UpdateCurrentState();
            // Depth is set after the building image has received its target, so for a
            // SectorBuildingImage with content showing it reaches the animated content.
            UpdateDepth();

            if (Details != null)
            {
                Details.UpdateOffset(buildingInfo.TypeId, buildingInfo.Level);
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
            // Null makes the building image show only its static sprite; otherwise the path comes
            // from the type, e.g. type 12 gives Animation/Sector/b_12/.
            if (!ParentView.AnimationEnabled)
            {
                return null;
            }
            var buildingInfo = Context.Building.Value;
            if (buildingInfo == null)
            {
                return string.Empty;
            }

            var typeId = buildingInfo.TypeId;
            var path = "Animation/Sector/b_" + typeId + "/";
            return path;
        }
        #endregion

        #region new lifecycle
        /// <summary>
        /// Only the image matching the current state is active, and with None both are hidden; the
        /// click target is then recomputed with force.
        /// </summary>
        private void UpdateCurrentState()
        {
            if(Slot != null)
            {
                Slot.gameObject.SetActive(_currentState == ActiveStates.SlotActive);
            }

            if(Building != null)
            {
                Building.gameObject.SetActive((_currentState == ActiveStates.BuildingActive));
            }
            UpdateClickHandlerState(true);
        }
        #endregion

        #region depth
        /// <summary>
        /// Обновить глубину
        /// </summary>
        private void UpdateDepth()
        {
            var slotInfo = Context.Slot.Value;

            if (slotInfo != null)
            {
                // A per-slot custom depth from the helper takes priority over the position-based
                // default.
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
            return GetBuildingDefaultDepth(slotInfo.PositionOnSector);
        }

        private int GetBuildingDefaultDepth(SectorSlotPos pos)
        {
            return SectorBuildingDepthManager.GetDepth(pos, ParentView.SectorSize);
        }
        #endregion

        #region drag handler
        //виды тачей
        //строение
        //слот
        //детальный вид

        private void UpdateClickHandlerState(bool force)
        {
            var buildingInfo = Context == null ? null : Context.Building.Value;
            // A building not listed as full-click-area, and an empty slot too since buildingInfo
            // is then null, uses the details collider. A listed building uses the building image
            // while it is shown and the slot image otherwise.
            var isBuildingWithFullCkickArea = buildingInfo != null && SectorBuildingsHelper.IsBuildingWithFullCkickArea(buildingInfo.TypeId);
            var newState = !isBuildingWithFullCkickArea
                ? ColliderTypeStates.Details
                : _currentState == ActiveStates.BuildingActive ? ColliderTypeStates.Building : ColliderTypeStates.Slot;

            // Without force an unchanged state is left alone; every call in this view passes true.
            if (!force && newState == ColliderState)
                return;

            switch (newState)
            {
                case ColliderTypeStates.Building:
                    // The drag camera is handed to the image before it becomes the click target.
                    Building.SetDragCamera(ParentView.SectorDragCamera);
                    break;
                case ColliderTypeStates.Slot:
                    Slot.SetDragCamera(ParentView.SectorDragCamera);
                    break;
            }

            // The old handler is switched off before ColliderState changes, because CurrentHandler
            // is resolved from it.
            DisableClickHandler(CurrentHandler);
            ColliderState = newState;

            EnableCurrentClickHandler();
        }

        private void EnableCurrentClickHandler()
        {
            IDragHandler current = null;

            // Every other registered handler is switched off, so only one target reacts; the
            // chosen one receives click, press and release handlers and the sound for the building
            // type.
            foreach (var dragInfo in _handlers)
            {
                var handler = dragInfo.Value;
                if (handler == null) continue;

                if (dragInfo.Key != (int)ColliderState)
                {
                    //не нужные выключаем
                    DisableClickHandler(handler);
                }
                else
                {
                    //нужные включаем
                    current = handler;
                }
            }

            if (current == null) return;

            current.ClickEnabled = true;
            current.Clicked += ChildOnClick;
            current.Pressed += OnPress;
            current.Released += OnRelease;
            current.ClickSound = GetCurrentSound();
        }

        private AudioClip GetCurrentSound()
        {
            // -1 is passed when there is no building, and DefaultSound is used whenever the helper
            // returns no clip.
            var typeId = -1;
            if (Context == null)
            {
                return DefaultSound;
            }
            if (Context.Building.Value != null)
            {
                typeId = Context.Building.Value.TypeId;
            }
            var sound = SectorBuildingsHelper.GetBuildingAudio(typeId);
            if (sound != null)
            {
                return sound;
            }
            return DefaultSound;
        }

        private void DisableClickHandler(IDragHandler handler)
        {
            if (handler == null) return;

            handler.ClickEnabled = false;
            handler.DragEnabled = false;
            handler.LongPressEnabled = false;

            handler.Clicked -= ChildOnClick;
            handler.Pressed -= OnPress;
            handler.Released -= OnRelease;
        }
        
        private void ChildOnClick()
        {
            if (Context != null)
            {
                Context.Click();
            }
        }

        /// <summary>
        /// Both images are tinted on press, whichever is active, passing only the saturation and
        /// brightness flags.
        /// </summary>
        private void OnPress()
        {
            if (Building)
            {
                Building.SetHsv(BuildingFrom, BuildingTo, AnimationCurve, Duration, HsvParams.Saturation | HsvParams.Brightness);
            }
            if (Slot)
            {
                Slot.SetHsv(SlotFrom, SlotTo, AnimationCurve, Duration, HsvParams.Saturation | HsvParams.Brightness);
            }
        }

        private void OnRelease()
        {
            if (Building)
            {
                Building.ResetHsv();
            }
            if (Slot)
            {
                Slot.ResetHsv();
            }
        }

        /// <summary>
        /// Details and None both resolve to the details click collider, or null when there are no
        /// details.
        /// </summary>
        private IDragHandler GetHandler(ColliderTypeStates state)
        {
            switch (state)
            {
                case ColliderTypeStates.Building:
                    return Building;
                case ColliderTypeStates.Slot:
                    return Slot;
                default:
                    return Details == null ? null : Details.ColliderClick;
            }
        }
        #endregion
    }
    #endregion
}
