/*
 * Shows one mine location marker on the map. A null view hides the image. Otherwise the sprite is
 * picked from the view's Kind, made pixel perfect and positioned. A click opens the location menu
 * and scrolls the map to the marker.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Map.Mines
{
    public class GlobalMapLocationView : GlobalMapItemView<GlobalMapLocationContext>
    {
        protected override void Bind()
        {
            // Renders once right away, so the marker is correct without waiting for the first
            // change.
            Context.View.OnChange += ViewOnChange;
            ViewOnChange();
        }
        
        private void ViewOnChange()
        {
            if (Context.View.Value == null)
            {
                Image.enabled = false;
                return;
            }
            Image.enabled = true;

            GlobalMapUtils.SetMineLocationSprite(Image, Context.View.Value.Kind);

            // The marker is resized before positioning, because the sprite may have changed size.
            Image.MakePixelPerfect();
            UpdatePosition(Context.Position);
        }
        
        protected override void Unbind()
        {
            Context.View.OnChange -= ViewOnChange;
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            if (Context == null) return;

            // The factor 300 converts the map position into scroll view coordinates for the
            // regular map.
            var pos = GlobalMapScrollViewController.MapPosToScrollViewPosition(Context.Position, 300);
            CallbackToggle();
            Controller.MoveScrollViewToPos((Vector3) pos, Image.transform.localPosition);
        }

        protected void CallbackToggle()
        {
            if (Context != null) Context.OpenMenu();
        }
    }
}
