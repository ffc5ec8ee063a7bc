/*
 * Binds the sector context to the scene. It keeps one SectorBuildingView per item in the context's
 * building collection and handles camera moves to a slot or building. Bind subscribes to the
 * collection's insert, remove and clear events and then creates views for items already present,
 * so _views stays index-aligned with the collection. Unbind detaches everything and destroys the
 * views. When the context asks to move to a position, the drag camera is tweened there. On
 * arrival, an active wizard either gets a popup or a click pointer; otherwise the context is told
 * the move finished. Camera drags report the start of a move back to the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Sector;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.Utils;
using Assets.Views.Controls.MainScene.Sector.Building;
using Assets.Views.Controls.Wizard;
using Assets.Views.Popups;
using UnityEngine;
using Assets.Views.Stormfall.MainScene.Sector.Building;
using Assets.Views.Stormfall.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Views.Base.Controls.Wizard;

namespace Assets.Views.Controls.MainScene.Sector
{
    public class SectorBinding : NguiBinding
    {
        [Serializable]
        public class StaticBuildingView
        {
            public SectorBuildingView View;
            public BindingPath Path;
        }

        public GameObject SectorBuildingPrefab;
        public UIWidget SectorWidget;
        public DragCamera SectorDragCamera;
        public SectorView View;
        public GameObject BuildingsContainer;
        public Vector2 SlotsOffset;
        public List<StaticBuildingView> StaticViews;
        public List<GameObject> BuildingDetailsTemplates;

        /// <summary>
        /// Null while unbound; Unbind clears it before destroying the views.
        /// </summary>
        private SectorContext _context;
        /// <summary>
        /// Target of the last move request, read by the wizard handlers once the camera arrives.
        /// </summary>
        private SectorMovingTarget _targetContext;
        /// <summary>
        /// Pointer created for the collect-resources wizard; destroyed on first click or when this
        /// component is enabled again.
        /// </summary>
        private GameObject _wizardPointer;

        /// <summary>
        /// Position i holds the view for collection item i, so remove and insert events can address
        /// views by index.
        /// </summary>
        private readonly List<SectorBuildingView> _views = new List<SectorBuildingView>(80);

        /// <summary>
        /// Sector size in widget units, also used by SectorView to derive the camera's maximum
        /// zoom.
        /// </summary>
        public Vector2 SectorSize
        {
            get { return new Vector2(SectorWidget.width, SectorWidget.height); }
        }

        public bool AnimationEnabled
        {
            get { return _context != null && _context.AnimationEnabled.Value; }
        }

        /// <summary>
        /// Drops a wizard pointer left over from an earlier activation.
        /// </summary>
        protected override void OnEnabled()
        {
            if (_wizardPointer != null)
            {
                Destroy(_wizardPointer);
            }
        }

        protected override void OnDestroyed()
        {
            _views.Clear();
            base.OnDestroyed();
        }

        protected override void Bind()
        {
            // Binding needs the sector view's context; without it, binding fails at once.
            if (View == null || View.Context == null)
            {
                throw new InvalidOperationException("SET SectorView");
            }

            _context = View.Context;
            _context.OnMoveToPosition += SectorOnMoveToPosition;
            // Static views are bound before the dynamic ones are created.
            ProcessStaticBuildings(_context);
            var collection = _context.Buildings;

            if (SectorDragCamera != null)
            {
                SectorDragCamera.OnCameraDrag += HideSelectionByCameraDrag;
            }

            collection.OnItemsRangeInsert += BuildingsOnItemsRangeInsert;
            collection.OnItemRemove += BuildingsOnItemRemove;
            collection.OnItemInsert += BuildingsOnItemInsert;
            collection.OnItemsClear += BuildingsOnItemsClear;
            // Existing buildings are added only after the handlers are attached, as if they had
            // just been inserted at position 0.
            BuildingsOnItemsRangeInsert(0, EnumerateBuildings());
        }

        protected override void Unbind()
        {
            if (_context == null)
            {
                return;
            }

            if (SectorDragCamera != null)
            {
                SectorDragCamera.OnCameraDrag -= HideSelectionByCameraDrag;
            }

            var collection = _context.Buildings;
            collection.OnItemsRangeInsert -= BuildingsOnItemsRangeInsert;
            collection.OnItemRemove -= BuildingsOnItemRemove;
            collection.OnItemInsert -= BuildingsOnItemInsert;
            collection.OnItemsClear -= BuildingsOnItemsClear;
            _context.OnMoveToPosition -= SectorOnMoveToPosition;
            _context = null;
            // Runs after _context is nulled; it only destroys the views already held.
            BuildingsOnItemsClear();
        }

        private void ProcessStaticBuildings(SectorContext context)
        {
            if (StaticViews == null || StaticViews.Count <= 0)
            {
                return;
            }

            foreach (var staticView in StaticViews)
            {
                if (staticView.View == null)
                {
                    continue;
                }

                IContext buildingContext = context;
                // A non-empty path selects the inner context of the sector context for this view.
                if (!staticView.Path.Empty)
                {
                    buildingContext = context.FindInnerContext(staticView.Path, this);
                }

                staticView.View.SetContext(buildingContext, this);
            }
        }

        private void SectorOnMoveToPosition(SectorSlotPos sectorSlotPos, SectorMovingTarget target)
        {
            // Converts slot coordinates, measured from the sector's corner, to camera coordinates
            // centred on the sector. For a 2000×1000 sector, slot (1500, 200) becomes (500, -300).
            var defaultPosition = new Vector3(
                (sectorSlotPos.X - (SectorSize.x / 2)),
                (sectorSlotPos.Y - (SectorSize.y / 2)),
                0F);

            // SetSelection runs as the tween's completion callback.
            SectorDragCamera.MoveCameraWithTweener(defaultPosition, SetSelection);

            _targetContext = target;
        }

        private void SetSelection()
        {
            // Wizard checks come first, so while a wizard is active the context is not told that
            // the move finished.
            if (Assets.ViewModel.AppViewModel.MainScene.Context.Wizard.Utils.IntroWizardActive)
            {
                SetIntroPoup();
                return;
            }

            if (Assets.ViewModel.AppViewModel.MainScene.Context.Wizard.Utils.CollectResourcesWizardActive)
            {
                SetClickerPointer();
                return;
            }

            _context.OnSectorMoveFinished();
        }

        /// <summary>
        /// Finds the target building or slot view by id and opens the wizard popup on its control
        /// area. The position is given relative to the camera and the scale is the camera's
        /// orthographic size. If no view matches, nothing opens.
        /// </summary>
        private void SetIntroPoup()
        {
            var wizardPointerPosition = new Vector3();
            UIWidget control = null;

            var cameraPosition = SectorDragCamera.SectorCamera.transform.position;

            if (_targetContext.MoveToBuilding.HasValue)
            {
                var buildingView = _views.FirstOrDefault(v => v.BaseContext.Context.Value.Building.Value.BuildingId == _targetContext.MoveToBuilding.Value);

                if (buildingView != null)
                {
                    control = buildingView.Building.ControlArea;
                    wizardPointerPosition = buildingView.Building.transform.position - cameraPosition;
                }
            }
            else if (_targetContext.MoveToSlot.HasValue)
            {
                var slotView = _views.FirstOrDefault(v => v.BaseContext.Context.Value.Slot.Value.SlotId == _targetContext.MoveToSlot.Value);

                if (slotView != null)
                {
                    control = slotView.Slot.ControlArea;
                    wizardPointerPosition = slotView.Slot.transform.position - cameraPosition;
                }
            }

            if (control != null)
            {
                WizardPopup.TryOpen(new WizardActiveElementHelper
                {
                    SectorBuilding = true,
                    SelectionAreaParent = control,
                    SelectionPosition = wizardPointerPosition,
                    Scale = SectorDragCamera.SectorCamera.orthographicSize,
                });
            }
        }

        /// <summary>
        /// Attaches a pointer prefab to the target building's clicker. It is reset to the clicker's
        /// origin and removed on the first click.
        /// </summary>
        private void SetClickerPointer()
        {
            if (_targetContext.MoveToBuilding.HasValue)
            {
                var buildingView = _views.FirstOrDefault(v => v.BaseContext.Context.Value.Building.Value.BuildingId == _targetContext.MoveToBuilding.Value);

                if (buildingView != null)
                {
                    var control = buildingView.Details.Clicker;
                    var source = Resources.Load<GameObject>("Prefabs/Controls/Wizard/WizardPointer");
                    _wizardPointer = NGUITools.AddChild(control.gameObject, source);
                    _wizardPointer.transform.localPosition = Vector3.zero;
                    // Declared before assignment so the lambda can unsubscribe itself after its
                    // single run.
                    Action subscr = null;
                    subscr = () =>
                    {
                        Destroy(_wizardPointer);
                        control.Clicked -= subscr;
                    };

                    control.Clicked += subscr;
                }
            }
        }

        /// <summary>
        /// Any camera drag tells the context a move has started.
        /// </summary>
        private void HideSelectionByCameraDrag()
        {
            _context.OnSectorMoveStarted();
        }

        private void BuildingsOnItemsClear()
        {
            foreach (var view in _views)
            {
                DestroyElement(view);
            }

            _views.Clear();
        }

        private void BuildingsOnItemInsert(int position, Context insertedItem)
        {
            // The view is created and inserted at the same index the collection used.
            _views.Insert(position, CreateElement(insertedItem));
        }

        private void BuildingsOnItemRemove(int position)
        {
            var item = _views[position];
            DestroyElement(item);
            _views.RemoveAt(position);
        }

        private void BuildingsOnItemsRangeInsert(int position, IEnumerable<IContext> insertedItems)
        {
            // Select is lazy, so each view is created while InsertRange copies the items.
            _views.InsertRange(position, insertedItems.Select(CreateElement));
        }

        private IEnumerable<IContext> EnumerateBuildings()
        {
            // ReSharper disable once InvertIf
            if (_context != null)
            {
                // Reads by index from the live collection, so items are enumerated only while it
                // is being inserted.
                for (var i = 0; i < (this._context.Buildings).ItemsCount; ++i)
                {
                    yield return _context.Buildings[i];
                }
            }
        }

        /// <summary>
        /// Creates a building prefab under BuildingsContainer, or under this object when no
        /// container is set, and binds it to the context. A view that fails to resolve is still
        /// returned as null and stored, which keeps indices aligned with the collection.
        /// </summary>
        private SectorBuildingView CreateElement(IContext i_cx)
        {
            var parent = BuildingsContainer ?? gameObject;
            var child = NGUITools.AddChild(parent, SectorBuildingPrefab);
            var listItemView = child != null ? child.GetComponent<SectorBuildingView>() : null;

            if (listItemView != null)
            {
                listItemView.SetContext(i_cx, this);
            }
            else
            {
                Debug.LogWarning(string.Format("Cannot create Sector Element for context = {0}", i_cx))
                    ;
            }

            return listItemView;
        }

        private void DestroyElement(SectorBuildingView cx)
        {
            // Unity's object truthiness skips null or already destroyed views.
            if (cx && cx.gameObject)
            {
                Destroy(cx.gameObject);
            }
        }
    }
}
