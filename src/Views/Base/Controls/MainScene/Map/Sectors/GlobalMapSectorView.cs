/*
 * Shows one sector on the global map, placed from its context's position with a DefaultSectorSize
 * offset. Position and skin changes only mark the view dirty, and LateUpdate repositions it once,
 * so several changes in one frame cost a single update. Bind marks it dirty at once so the first
 * LateUpdate places it. Size-driven updates reposition immediately instead. A click opens the
 * sector menu and scrolls the map to the sector.
 */
using Assets.Views.Base.Common.Misc.Managing;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Sectors
{
public class GlobalMapSectorView : Assets.Views.Base.Controls.MainScene.Map.Controls.GlobalMapItemView<GlobalMapSectorContext>
{
    public UIWidget Holder;
    public SectorSkinLoadingBinding SkinLoadingBinding;

    public override UIWidget MainWidget
    {
        get { return Holder; }
    }
    protected override bool UpdateBindingsOnContextUpdate { get { return true; } }
    protected override bool ChangeTitleAlfaByZoom { get { return false; } }

    protected override void Bind()
    {
        Context.Position.OnChange += PositionOnChange;
        Context.SectorSkinId.OnChange += SkinOnChange;
        SkinOnChange();
    }

    protected override void Unbind()
    {
        Context.Position.OnChange -= PositionOnChange;
        Context.SectorSkinId.OnChange -= SkinOnChange;
    }

    /// <summary>
    /// A skin change is handled as a move, so the view is re-placed.
    /// </summary>
    private void SkinOnChange()
    {
        PositionOnChange();
    }

    private void PositionOnChange()
    {
        _positionDirty = true;
    }

    private bool _positionDirty;
    private void LateUpdate()
    {
        if(_positionDirty)
        {
            UpdatePosition(Context.Position.Value);
            _positionDirty = false;
        }
    }

    protected override void UpdatePositionBySizeOnChange()
    {
        if (Context == null)
        {
            return;
        }
        UpdatePosition(Context.Position.Value);
    }

    protected override void ApplyOffset(MapPosStruct pos)
    {
        // The same size is used on both axes.
        this.SetOffset(pos, GlobalMapUtils.DefaultSectorSize, GlobalMapUtils.DefaultSectorSize);
    }

    protected override void ImageClickHandlerOnClickEvent()
    {
        base.ImageClickHandlerOnClickEvent();
        if (Context == null)
        {
            return;
        }

        MoveCallback();
        if (Controller != null && Holder != null)
        {
            // The holder's local position is passed as the scroll offset.
            Controller.MoveScrollViewToPos(Context.Position.Value, Holder.transform.localPosition, null);
        }
    }

    private void MoveCallback()
    {
        if (Context != null)
        {
            Context.OpenMenu();
        }
    }
}
}
