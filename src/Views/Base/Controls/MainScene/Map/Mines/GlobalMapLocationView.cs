/*
 * Shows one mine location marker. The sprite is hidden while the context's view value is null.
 * Otherwise it is chosen from the view's kind and level, resized to pixel-perfect size and placed
 * at the context position. Clicking opens the location's menu and scrolls the map to the marker.
 */
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Mines {
    public class GlobalMapLocationView : GlobalMapItemView<GlobalMapLocationContext> {
        public UISprite Image;

        public override UIWidget MainWidget {
            get { return Image; }
        }

        protected override void Bind() {
            Context.View.OnChange += ViewOnChange;
            ViewOnChange();
        }

        private void ViewOnChange() {
            // A null view disables the sprite and leaves its position as it was.
            if (Context.View.Value == null) {
                Image.enabled = false;
                return;
            }
            Image.enabled = true;
            UpdateSprite();
            UpdatePosition(Context.Position);
        }

        /// <summary>
        /// Virtual so subclasses can choose a different sprite; the size from MakePixelPerfect
        /// matches the atlas sprite that ApplyOffset measures.
        /// </summary>
        protected virtual void UpdateSprite() {
            GlobalMapUtils.SetMineLocationSprite(Image, Context.View.Value.Kind, Context.View.Value.Level);
            Image.MakePixelPerfect();
        }

        protected override void Unbind() {
            Context.View.OnChange -= ViewOnChange;
        }

        /// <summary>
        /// Offsets the marker by its atlas sprite's width and height, so the offset follows
        /// whichever sprite was last set.
        /// </summary>
        protected override void ApplyOffset(MapPosStruct pos) {
            var atlasSprite = Image.GetAtlasSprite();
            SetOffset(pos, atlasSprite.width, atlasSprite.height);
        }

        protected override void ImageClickHandlerOnClickEvent() {
            base.ImageClickHandlerOnClickEvent();
            if (Context == null) return;
            CallbackToggle();
            Controller.MoveScrollViewToPos(Context.Position, Image.transform.localPosition);
        }

        protected void CallbackToggle() {
            if (Context != null) Context.OpenMenu();
        }
    }
}
