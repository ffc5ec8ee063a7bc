/*
 * Places one sector slot on the map and shows either its empty-slot image or its building, with
 * depth and click handling. UpdateView detaches from the old slot and building variables, lets the
 * base class swap the details component, and attaches to the new ones. Each slot change
 * repositions and resizes the view, and each building change switches images and depth.
 * UpdateClickHandlerState then picks which of the slot image, building image or details collider
 * receives clicks. It disables all others and forwards clicks to Context.Click with a
 * building-specific sound.
 */
using System.Collections.Generic;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Sector;
using Assets.Views.Controls.Helpers;
using UnityEngine;
using Assets.Views.Stormfall.MainScene.Sector.Building;
using SectorSlotPos = Assets.ViewModel.Base.Controls.MainScene.Sector.SectorSlotPos;

namespace Assets.Views.Controls.MainScene.Sector.Building
{
    public class SectorBuildingView : SectorBuildingDetailsView
    {
        public SectorSlotImage Building;
        public SectorSlotImage Slot;
        public AudioClip DefaultSound;

        private ActiveStates _currentState;
        /// <summary>
        /// The attribute applies to ColliderState, which names the handler currently enabled;
        /// CurrentHandler resolves it through GetHandler.
        /// </summary>
        [System.NonSerialized]

        public ColliderTypeStates ColliderState;
        /// <summary>
        /// Handlers per collider state. The Details entry stays null until details with a click
        /// collider are added, and null entries are skipped when enabling or disabling.
        /// </summary>
        private Dictionary<ColliderTypeStates, IDragHandler> _handlers;

        private IDragHandler CurrentHandler
        {
            get
            {
                return GetHandler(ColliderState);
            }
        }

        #region Unity

        protected override void Awake()
        {
            base.Awake();
            _handlers = new Dictionary<ColliderTypeStates, IDragHandler>
            {
                {ColliderTypeStates.Slot, Slot},
                {ColliderTypeStates.Building, Building},
                {ColliderTypeStates.Details, null}
            };
        }

        protected override void OnDestroy()
        {
            Unbind();
            base.OnDestroy();
        }

        #endregion

        /// <summary>
        /// Unbind must run while Context still points at the old value, since the base update can
        /// change it; Bind then subscribes to the new one.
        /// </summary>
        protected override void UpdateView()
        {
            Unbind();
            base.UpdateView();
            Bind();
        }

        protected void Bind()
        {
            if (Context == null)
            {
                return;
            }
            // Reset so that UpdateSlot and UpdateBuilding below set the state from the new values.
            _currentState = ActiveStates.None;

            Context.Slot.OnChange += UpdateSlot;
            UpdateSlot();

            Context.Building.OnChange += UpdateBuilding;
            UpdateBuilding();
        }

        protected void Unbind()
        {
            if (Context == null)
            {
                return;
            }

            Context.Slot.OnChange -= UpdateSlot;
            Context.Building.OnChange -= UpdateBuilding;
        }

        /// <summary>
        /// Runs before the base class destroys the details object, so the details handler is turned
        /// off and dropped from the map first.
        /// </summary>
        protected override void OnDetailsRemoving()
        {
            DisableClickHandler(_handlers[ColliderTypeStates.Details]);
            _handlers[ColliderTypeStates.Details] = null;
        }

        protected override void OnDetailsAdded()
        {
            if (Details == null || Details.ColliderClick == null)
            {
                return;
            }

            _handlers[ColliderTypeStates.Details] = Details.ColliderClick;
            UpdateClickHandlerState(true);
        }

        private void UpdateSlot()
        {
            var newSlot = Context.Slot.Value;
            if (newSlot == null)
            {
                return;
            }

            gameObject.name = newSlot.Name;

            // Converts the slot position to coordinates centred on the sector. With X 300, sector
            // width 1000 and offset 20, x becomes 300 - 500 + 20 = -180.
            var mapSize = ParentView.SectorSize;

            var size = newSlot.SlotSize;
            var pos = newSlot.PositionOnSector;

            transform.localPosition = new Vector3(pos.X - mapSize.x / 2 + ParentView.SlotsOffset.x,
                pos.Y - mapSize.y / 2 + ParentView.SlotsOffset.y, 0);

            if (Slot != null)
            {
                var spriteList = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.SectorSlots);
                if (spriteList != null)
                {
                    // SlotKind indexes the SectorSlots icon list; a kind outside the list leaves
                    // the current sprite.
                    var kindId = (int)newSlot.SlotKind;
                    if (kindId >= 0 && kindId < spriteList.Count)
                    {
                        Slot.Set(spriteList[kindId]);
                    }
                }
                var slotId = newSlot.SlotId;
                var slotNeedsDepth = SectorBuildingsHelper.SlotNeedsDepth(slotId);
                if (slotNeedsDepth)
                {
                    // One below the building's default depth for the same position, so the slot
                    // draws under a building placed there.
                    Slot.Depth = GetBuildingDefaultDepth(newSlot) - 1;
                }
            }

            if (Details != null)
            {                
                if (Details.Collider != null)
                {
                    // The details collider and click area take the slot's size.
                    Details.Collider.size = new Vector3((float)size.Width, (float)size.Height);
                }
                if (Details.ColliderClick != null)
                {
                    Details.ColliderClick.SetDimensions(size.Width, size.Height);
                }
            }
        }

        private void UpdateBuilding()
        {
            var building = Context.Building.Value;
            if (building == null)
            {
                // An empty slot shows the slot image; depth and details offset are left as they
                // were.
                _currentState = ActiveStates.SlotActive;
                UpdateCurrentState();
                return;
            }

            Building.Set(building.SpriteName, GetAnimationPrefabPath());
            Building.Offset = building.Offset;

            _currentState = ActiveStates.BuildingActive;
            UpdateCurrentState();
            UpdateDepth();

            if (Details != null)
            {
                Details.UpdateOffset(building.TypeId, building.Level);
            }
        }

        private string GetAnimationPrefabPath()
        {
            // Null means no animation path; otherwise type 12, for example, gives
            // Animation/Sector/b_12/.
            if (!ParentView.AnimationEnabled)
            {
                return null;
            }

            var building = Context.Building.Value;
            return building == null ? string.Empty : "Animation/Sector/b_" + building.TypeId + "/";
        }

        private void UpdateCurrentState()
        {
            if (Slot != null)
            {
                Slot.gameObject.SetActive(_currentState == ActiveStates.SlotActive);
            }

            if (Building != null)
            {
                Building.gameObject.SetActive(_currentState == ActiveStates.BuildingActive);
            }

            UpdateClickHandlerState(true);
        }

        private void UpdateDepth()
        {
            var currentSlot = Context.Slot.Value;

            if (currentSlot != null)
            {
                // A per-slot custom depth from SectorBuildingsHelper takes precedence over the
                // depth computed from the slot's position.
                var depth = SectorBuildingsHelper.GetCustomDepth(currentSlot.SlotId);
                if (depth != null)
                {
                    Building.Depth = depth.BuildingDepth;
                    return;
                }
            }

            if (currentSlot != null)
            {
                if (ParentView != null)
                {
                    Building.Depth = GetBuildingDefaultDepth(currentSlot);
                }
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

        private void UpdateClickHandlerState(bool force)
        {
            var building = Context == null ? null : Context.Building.Value;
            // Only buildings marked as having a full click area use the building or slot image as
            // click target. Every other case, including an empty slot, clicks through the details
            // collider. For a full-area building, the building image is used when it is active and
            // the slot image otherwise.
            var wholeArea = building != null && SectorBuildingsHelper.IsBuildingWithFullCkickArea(building.TypeId);
            var newState = !wholeArea
                ? ColliderTypeStates.Details
                : _currentState == ActiveStates.BuildingActive ? ColliderTypeStates.Building : ColliderTypeStates.Slot;

            // Both calls in this class pass true, so the handler is reapplied even when the state
            // is the same, which also refreshes its click sound.
            if (!force && newState == ColliderState)
            {
                return;
            }

            switch (newState)
            {
                case ColliderTypeStates.Building:
                    Building.SetDragCamera(ParentView.SectorDragCamera);
                    break;
                case ColliderTypeStates.Slot:
                    Slot.SetDragCamera(ParentView.SectorDragCamera);
                    break;
            }

            // The old handler is disabled before the state changes, which also removes
            // ChildOnClick, so re-enabling the same handler does not subscribe it twice.
            DisableClickHandler(CurrentHandler);
            ColliderState = newState;
            EnableCurrentClickHandler();
        }

        private void EnableCurrentClickHandler()
        {
            IDragHandler handlerToActivate = null;
            // Every other non-null handler is disabled, so at most one handler is clickable at a
            // time.
            foreach (var handler in _handlers)
            {
                if (handler.Value == null)
                {

                }
                else if (handler.Key == ColliderState)
                {
                    handlerToActivate = handler.Value;
                }
                else
                {
                    DisableClickHandler(handler.Value);
                }
            }

            if (handlerToActivate == null)
            {
                return;
            }

            handlerToActivate.ClickEnabled = true;
            handlerToActivate.Clicked += ChildOnClick;
            handlerToActivate.ClickSound = GetCurrentSound();
        }

        private AudioClip GetCurrentSound()
        {
            // With a context but no building, type id -1 goes to the audio lookup. DefaultSound is
            // used whenever the lookup returns nothing or there is no context.
            var building = -1;      
   
            if (Context == null)
            {
                return DefaultSound;
            }

            if (Context.Building.Value != null)
            {
                building = Context.Building.Value.TypeId;
            }
            
            var buildingAudio = SectorBuildingsHelper.GetBuildingAudio(building);
            return buildingAudio != null ? buildingAudio : DefaultSound;
        }

        private void DisableClickHandler(IDragHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            // Click, drag and long press are turned off together, so a disabled handler reacts to
            // none of them.
            handler.ClickEnabled = false;
            handler.DragEnabled = false;
            handler.LongPressEnabled = false;
            handler.Clicked -= ChildOnClick;
        }

        private void ChildOnClick()
        {
            if (Context != null)
            {
                Context.Click();
            }
        }

        private IDragHandler GetHandler(ColliderTypeStates state)
        {
            switch (state)
            {
                case ColliderTypeStates.Slot:
                    return Slot;
                case ColliderTypeStates.Building:
                    return Building;
                default:
                    // Covers Details and None: both resolve to the details collider when details
                    // exist.
                    return Details == null ? null : Details.ColliderClick;
            }
        }

        private enum ActiveStates
        {
            None,
            SlotActive,
            BuildingActive,
        }

        public enum ColliderTypeStates
        {
            None,
            Details,
            Slot,
            Building,
        }
    }
}
