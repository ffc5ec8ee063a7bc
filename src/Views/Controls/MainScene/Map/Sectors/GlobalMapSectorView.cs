/*
 * Shows one map sector. Its sprite comes from the context's Skin and its placement from Position,
 * and both are kept up to date through change events. A click opens the sector menu and scrolls
 * the map to the sector.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Map.Sectors
{
    public class GlobalMapSectorView : GlobalMapItemView<GlobalMapSectorContext>
    {

        /// <summary>
        /// Sectors opt out of the base view's zoom-driven title alpha.
        /// </summary>
        protected override bool ChangeTitleAlfaByZoom
        {
            get { return false; }
        }

        protected override void Bind()
        {
            Context.Position.OnChange += PositionOnChange;
            Context.Skin.OnChange += SkinOnChange;
            // One initial call sets the sprite, size and position together.
            SkinOnChange();
        }

        protected override void Unbind()
        {
            Context.Position.OnChange -= PositionOnChange;
            Context.Skin.OnChange -= SkinOnChange;
        }

        private void SkinOnChange()
        {
            GlobalMapUtils.SetSectorSprite(Image, Context.Skin.Value);
            Image.MakePixelPerfect();
            // The sector is repositioned after the skin change, because a new sprite can change
            // the image size.
            PositionOnChange();
        }

        private void PositionOnChange()
        {
            UpdatePosition(Context.Position.Value);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            if (Context == null) return;
            var pos = GlobalMapScrollViewController.MapPosToScrollViewPosition(Context.Position, 300);
            MoveCallback();
            // The menu still opens when Controller or Image is missing; only the scroll is
            // skipped.
            if (Controller != null && Image != null)
            {
                Controller.MoveScrollViewToPos((Vector3) pos, Image.transform.localPosition);
            }
        }

        private void MoveCallback()
        {
            if (Context != null) Context.OpenMenu();
        }
    }
}
