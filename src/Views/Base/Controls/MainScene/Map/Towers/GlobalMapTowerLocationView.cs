/*
 * Places a tower marker at the centre of its map cell. It uses the tower-mode cell size when the
 * map is in Towers mode and the normal cell size otherwise. Bind subscribes to both the global map
 * mode and the tower position and positions the marker once immediately. Any later change
 * repositions and renames the object. Clicking opens the tower's menu and scrolls the map to it.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;
using Assets.Views.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
    public class GlobalMapTowerLocationView : Controls.GlobalMapItemView<GlobalMapTowerLocationContext>
    {
        public UISprite Image;
        public DragHandler TowersImageClickHandler;
        public DragHandler TowersClanImageClickHandler;

        public override UIWidget MainWidget
        {
            get { return Image; }
        }

        protected override void Start()
        {
            base.Start();
            // Both drag handlers are registered through the base InitClickHandler.
            InitClickHandler(TowersImageClickHandler);
            InitClickHandler(TowersClanImageClickHandler);
        }
        
        private bool IsTowersMode
        {
            get
            {
                return AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers;
            }
        }

        protected override void Bind()
        {
            AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
            Context.Position.OnChange += GlobalMapStateOnChange;
            GlobalMapStateOnChange();
        }

        protected override void Unbind()
        {
            // The mode subscription is removed only while the main scene is still initialized; the
            // position subscription is always removed.
            if (AppViewModel.MainScene.IsInitialized)
                AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
            Context.Position.OnChange -= GlobalMapStateOnChange;
        }

        public void UpdateName()
        {
            if (Context != null) name = "Tower#" + Context.NoteId;
        }

        private void GlobalMapStateOnChange()
        {
            if (Context != null)
            {
                UpdatePosition(Context.Position.Value, IsTowersMode ? GlobalMapUtils.MapTowerCellSize : GlobalMapUtils.CellSize);
                UpdateName();
            }
        }

        protected override void UpdatePosition(MapPosStruct pos, int cellSize)
        {
            // Cell centre: X = 3 with cellSize 10 gives 35. cellSize / 2 is integer division, so
            // an odd size rounds down.
            Main.localPosition = new Vector3(pos.X * cellSize + cellSize / 2, pos.Y * cellSize + cellSize / 2);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();
            if (Context == null)
            {
                return;
            }

            Context.OpenMenu();
            // Unlike the sector view, no extra offset is passed to the scroll.
            Controller.MoveScrollViewToPos(Context.Position.Value, Vector3.zero, null);
        }
    }
}
