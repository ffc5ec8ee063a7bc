/*
 * Keeps one sector building view for each item in the sector context's building collection, and
 * moves the sector camera when asked. Bind takes the context from View and wires the static views.
 * It then subscribes to the collection and camera-drag events and replays the existing buildings
 * as a range insert at index 0. Unbind removes the same handlers and destroys every created view.
 * _views mirrors the collection index for index, so insert and remove events address views by
 * position. After a requested camera move, the active wizard decides what follows: an intro popup,
 * a temporary clicker pointer, or the context's move-finished notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Controls.MainScene.Sector.Building;
using Assets.Views.Base.Popups;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls.Wizard;
using UnityEngine;
using Assets.Views.Controls;
using Assets.Views.Popups;

namespace Assets.Views.Base.Controls.MainScene.Sector
{
    public class SectorBinding : NguiBinding
    {
        public GameObject SectorBuildingPrefab;
        public UIWidget SectorWidget;
        public DragCamera SectorDragCamera;
        public SectorView View;
        public GameObject BuildingsContainer;
        public Vector2 SlotsOffset;

        /// <summary>
        /// Inspector pair that links a pre-placed building view to the path of its context inside
        /// the sector context; an empty path binds the sector context itself.
        /// </summary>
        [Serializable]
        public class StaticBuildingView
        {
            public SectorBuildingView View;
            public BindingPath Path;
        }

        public List<StaticBuildingView> StaticViews;
        public List<GameObject> BuildingDetailsTemplates;

        /// <summary>
        /// Created views, kept in the same order as the building collection: index i holds the view
        /// for item i, or null when the prefab had no SectorBuildingView.
        /// </summary>
        private readonly List<SectorBuildingView> _views = new List<SectorBuildingView>(80);
        private SectorContext _context;
        /// <summary>
        /// Target of the latest move request, read when the camera tween completes.
        /// </summary>
        private SectorMovingTarget _targetContext;
        /// <summary>
        /// Pointer instance currently shown over a clicker, if any.
        /// </summary>
        private GameObject _wizardPointer;

        /// <summary>
        /// Sector extent in widget units, read fresh from SectorWidget on each access.
        /// </summary>
        public Vector2 SectorSize { get { return new Vector2(SectorWidget.width, SectorWidget.height); } }
        /// <summary>
        /// Reports false while unbound, both before Bind and after Unbind.
        /// </summary>
        public bool AnimationEnabled { get { return _context != null && _context.AnimationEnabled.Value; } }

        protected override void OnEnabled()
        {
            // Clears any pointer left over from before the object was disabled.
            DestroyWizardPointer();
        }

        protected override void OnDestroyed()
        {
            // Only drops the references; no view objects are destroyed here.
            _views.Clear();

            base.OnDestroyed();
        }

        protected override void Bind()
        {
            // Bind needs the sector view's context and throws rather than run with a null one.
            if (View == null || View.Context == null)
                throw new InvalidOperationException("SET SectorView");
            _context = View.Context;

            _context.OnMoveToPosition += SectorOnMoveToPosition;

            ProcessStaticBuildings(_context);

            var buildings = _context.Buildings;

            if (SectorDragCamera != null)
                SectorDragCamera.OnCameraDrag += HideSelectionByCameraDrag;

            buildings.OnItemsRangeInsert += BuildingsOnItemsRangeInsert;
            buildings.OnItemRemove += BuildingsOnItemRemove;
            buildings.OnItemInsert += BuildingsOnItemInsert;
            buildings.OnItemsClear += BuildingsOnItemsClear;
            // Builds views for buildings that already exist; EnumerateBuildings reads _context
            // lazily, so _context must be assigned before this call.
            BuildingsOnItemsRangeInsert(0, EnumerateBuildings());
        }

        protected override void Unbind()
        {
            // Calling Unbind without a prior Bind does nothing.
            if (_context == null)
                return;

            if (SectorDragCamera != null)
                SectorDragCamera.OnCameraDrag -= HideSelectionByCameraDrag;

            var buildings = _context.Buildings;

            buildings.OnItemsRangeInsert -= BuildingsOnItemsRangeInsert;
            buildings.OnItemRemove -= BuildingsOnItemRemove;
            buildings.OnItemInsert -= BuildingsOnItemInsert;
            buildings.OnItemsClear -= BuildingsOnItemsClear;

            _context.OnMoveToPosition -= SectorOnMoveToPosition;

            // Cleared before the views are destroyed, so AnimationEnabled reports false from here
            // on.
            _context = null;
            BuildingsOnItemsClear();
        }

        private void ProcessStaticBuildings(SectorContext context)
        {
            if (StaticViews == null || StaticViews.Count <= 0)
                return;

            foreach (var p in StaticViews)
            {
                if (p.View == null)
                    continue;

                IContext cx = context;
                // A non-empty path selects a nested context, which ContextHelper resolves relative
                // to the sector context.
                if (!p.Path.Empty)
                    cx = ContextHelper.FindInnerContext(context, p.Path, this);
                p.View.SetContext(cx, this);
            }
        }

        private void SectorOnMoveToPosition(SectorSlotPos sectorSlotPos, SectorMovingTarget target)
        {
            // Turns the slot coordinate into a camera offset from the sector centre: with a
            // 2048x1536 sector, slot (1024, 768) gives (0, 0) and slot (0, 0) gives (-1024, -768).
            var pos = new Vector3(sectorSlotPos.X - SectorSize.x / 2, sectorSlotPos.Y - SectorSize.y / 2); 
            // SetSelection runs as the completion callback once the tween finishes.
            SectorDragCamera.MoveCameraWithTweener(pos, SetSelection);
            _targetContext = target;
        }

        private void SetSelection()
        {
            // Wizard states take priority, the intro wizard first and then the collect-resources
            // wizard; the context hears that the move finished only when neither is active.
            if (WizardManager.Wizards.IntroActive)
            {
                SetIntroPoup();
                return;
            }

            if (WizardManager.Wizards.CollectResourcesActive)
            {
                SetClickerPointer();
                return;
            }

            _context.OnSectorMoveFinished();
        }

        private void SetIntroPoup()
        {
            var position = new Vector3();
            UIWidget selectedWidget = null;
            // Positions are taken relative to the camera position at the end of the move.
            var cameraPosition = SectorDragCamera.SectorCamera.transform.position;

            // A building target wins over a slot target; if no view matches, selectedWidget stays
            // null and no popup opens.
            if (_targetContext.MoveToBuilding.HasValue)
            {
                var view = _views.FirstOrDefault(v => v.BaseContext.Context.Value.Building.Value.BuildingId == _targetContext.MoveToBuilding.Value);

                if (view != null)
                {
                    selectedWidget = view.Building.ControlArea;
                    position = view.Building.transform.position - cameraPosition;
                }
            }
            else if (_targetContext.MoveToSlot.HasValue)
            {
                var view = _views.FirstOrDefault(v => v.BaseContext.Context.Value.Slot.Value.SlotId == _targetContext.MoveToSlot.Value);
                if (view != null)
                {
                    selectedWidget = view.Slot.ControlArea;
                    position = view.Slot.transform.position - cameraPosition;
                }
            }

            if (selectedWidget != null)
            {
                // The camera's orthographic size is passed as Scale, along with the widget and its
                // camera-relative position.
                WizardPopup.TryOpen(new WizardActiveElementHelper
                {
                    SectorBuilding = true,
                    SelectionAreaParent = selectedWidget,
                    SelectionPosition = position,
                    Scale = SectorDragCamera.SectorCamera.orthographicSize,
                });
            }
        }

        private void SetClickerPointer()
        {
            // Keeps at most one pointer by removing any previous one first.
            DestroyWizardPointer();

            // Targets that name only a slot get no pointer.
            if (!_targetContext.MoveToBuilding.HasValue)
                return;
            var view = _views.FirstOrDefault(v => v.BaseContext.Context.Value.Building.Value.BuildingId == _targetContext.MoveToBuilding.Value);

            if (view == null)
                return;
            var clicker = view.Details.Clicker;
            var pointerPrefab = Resources.Load<GameObject>("Prefabs/Controls/Wizard/WizardPointer");
            _wizardPointer = NGUITools.AddChild(clicker.gameObject, pointerPrefab);
            _wizardPointer.transform.localPosition = Vector3.zero;

            // The handler is declared before it is assigned so the lambda can refer to itself and
            // unsubscribe after the first click.
            Action subscr = null;
            subscr = () =>
            {
                DestroyWizardPointer(); 
                clicker.Clicked -= subscr;
            };

            clicker.Clicked += subscr;
            // The pointer is also removed after five seconds, even without a click.
            StartCoroutine(DestroyWizardPointerWithDelay());
        }

        private System.Collections.IEnumerator DestroyWizardPointerWithDelay()
        {
            yield return new WaitForSeconds(5);
            DestroyWizardPointer();
        }

        private void DestroyWizardPointer()
        {
            if (_wizardPointer != null)
                Destroy(_wizardPointer);
        }

        private void HideSelectionByCameraDrag()
        {
            // Any drag of the sector camera tells the context that a move started.
            _context.OnSectorMoveStarted();
        }

        private void BuildingsOnItemsClear()
        {
            // DestroyElement tolerates the null entries left by failed creations.
            foreach (var i_cx in _views)
                DestroyElement(i_cx);
            _views.Clear();
        }

        private void BuildingsOnItemInsert(int position, Context insertedItem)
        {
            // The position comes from the collection event, so the view takes the same index as
            // its building.
            _views.Insert(position, CreateElement(insertedItem));
        }

        private void BuildingsOnItemRemove(int position)
        {
            // Indexes _views directly, which relies on it mirroring the collection.
            var item = _views[position];

            DestroyElement(item);
            _views.RemoveAt(position);
        }

        private void BuildingsOnItemsRangeInsert(int position, IEnumerable<IContext> insertedItems)
        {
            // Select is lazy; InsertRange enumerates it and creates one view per item, in order.
            _views.InsertRange(position, insertedItems.Select(CreateElement));
        }


        private IEnumerable<IContext> EnumerateBuildings()
        {
            if (_context == null)
                yield break;

            for (var i = 0; i < _context.Buildings.Count; i++)
                yield return _context.Buildings[i];
        }

        private SectorBuildingView CreateElement(IContext i_cx)
        {
            // Views are placed under BuildingsContainer when it is set, otherwise under this
            // object.
            GameObject o = NGUITools.AddChild(BuildingsContainer ?? gameObject, SectorBuildingPrefab);

            // A missing component yields null, which is still returned and stored so the indexes
            // stay aligned.
            SectorBuildingView sectorBuilding = (o ? o.GetComponent<SectorBuildingView>() : null);
            if (sectorBuilding)
            {
                sectorBuilding.SetContext(i_cx, this);
            }
            else
            {
                Debug.LogWarning(String.Format("Cannot create Sector Element for context = {0}", i_cx));
            }
            return sectorBuilding;
        }

        private void DestroyElement(SectorBuildingView cx)
        {
            if (cx && cx.gameObject)
                Destroy(cx.gameObject);
        }
    }
}
