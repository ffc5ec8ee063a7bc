
/*
 * Base for global-map items placed at the centre of whole grid cells, with a second click handler
 * for tower mode. The position is recomputed when the map mode or the item's position changes,
 * using the tower cell size in tower mode and the regular cell size otherwise. Both click handlers
 * route their drags into the regular controller's scroll view.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;


using UnityEngine;
using Assets.Views.Controls;
using Assets.Views.Common.Utils;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.Map
{
  public abstract class OverallMapView<TContext> : GlobalMapItemView<TContext> where TContext : GlobalMapItemContext, IContext
  {

    public DragHandler TowersImageClickHandler;

    public override Vector2 ImageSize
    {
      get { return ImageRenderer ? ImageRenderer.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2; }
    }

    private static bool IsTowersMode
    {
      // Reads the app-wide map context, not the item's own context.
      get { return AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode == GlobalMapContext.GlobalMapStates.Towers; }
    }

    protected override void Start()
    {
      base.Start();
      InitClickHandler(TowersImageClickHandler);
    }

    protected override void Bind()
    {
      AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
      Context.Position.OnChange += GlobalMapStateOnChange;
      GlobalMapStateOnChange();
    }

    protected override void Unbind()
    {
      // The main scene context may already be gone during teardown.
      if (AppViewModel.MainScene.IsInitialized)
      {
      AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
      }
      Context.Position.OnChange -= GlobalMapStateOnChange;
    }

    protected virtual void GlobalMapStateOnChange()
    {
      if (Context != null)
      {
        // With the defaults, the cell size is 10 in tower mode and 300 otherwise.
        UpdatePosition(Context.Position, IsTowersMode ? GlobalMapUtils.MapTowerCellSize : GlobalMapUtils.CellSize);
      }

      if (Controller == null)
      {
        return;
      }

      // The map is dragged through its scroll view rather than a camera.
      ImageClickHandler.DragScrollView = ImageClickHandler.gameObject.GetOrAddComponent<UIDragScrollView>();
      ImageClickHandler.DragScrollView.scrollView = Controller.CurrentScrollView.View;
      TowersImageClickHandler.DragScrollView = TowersImageClickHandler.gameObject.GetOrAddComponent<UIDragScrollView>();
      TowersImageClickHandler.DragScrollView.scrollView = Controller.CurrentScrollView.View;
    }

    protected override void UpdatePosition(MapPosStruct pos, int cellSize)
    {
      // A half-cell offset centres the item. For example, pos (2, 0), cell 300 and virtual origin
      // 0 give (750, 150), and y becomes -150 when the axis is inverted.
      Main.localPosition = GlobalMapUtils.Instance.ConvertToRealPositionVirtual(pos, cellSize, new Vector2(cellSize * 0.5f, cellSize * 0.5f));
    }

    protected override void ImageClickHandlerOnClickEvent()
    {
      base.ImageClickHandlerOnClickEvent();
      if (Context == null)
      {
        return;
      }

      var context = Context;
      context.OpenMenu();
      // Scrolls with a zero offset, unlike the mine view, which passes its holder's position.
      Controller.MoveScrollViewToPos(context.Position, Vector3.zero, null);
    }
  }
}
