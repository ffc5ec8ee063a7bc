/*
 * Shows one raid location marker, including destroyed ones. The sprite is chosen from the raid
 * type, the story and attacking flags and the destroyed state. A live location without view data
 * is logged as an error and its image is hidden. Clicking opens the location's menu and, unless
 * the raid wizard is active, scrolls the map to the marker.
 */
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Raids {
    public class GlobalMapRaidLocationView : GlobalMapItemView<GlobalMapRaidLocationContext> {
        public UISprite Image;

        public override UIWidget MainWidget {
            get { return Image; }
        }

        protected override void Bind() {
            Context.View.OnChange += ViewOnChange;
            // The first refresh runs only for an initialized context whose note has not changed;
            // otherwise the marker waits for the next View change.
            if (Context.Initialized && !Context.NoteChanged) {
                ViewOnChange();
            }
            // Menu alpha follows the current camera zoom relative to its maximum as soon as the
            // view binds.
            ChangeMenuAlpha(Controller.CurrentCameraZoom.Zoom, Controller.CurrentCameraZoom.MaxZoom);
        }

        protected override void Unbind() {
            Context.View.OnChange -= ViewOnChange;
        }

        private void ViewOnChange() {
            if (Context == null) {
                Debug.LogError("RaidLocationBinding: Context is null", gameObject);
                return;
            }
            // The GameObject name carries the note id, so errors logged with this object can be
            // traced to one location.
            gameObject.name = "RaidLocation#" + Context.NoteId;
            var isDestroyed = Context.IsDestroyed.Value;
            var value = Context.View.Value;
            // A destroyed location may have a null view and is still drawn; only a live one with a
            // null view is hidden.
            if (!isDestroyed && value == null) {
                Debug.LogError("RaidLocation isn't destroyed, but View is NULL id = " + Context.NoteId);
                Image.gameObject.SetActive(false);
                return;
            }
            Image.gameObject.SetActive(true);
            UpdatePosition(Context.Position);
            UpdateSprite(value);
        }

        protected virtual void UpdateSprite(GlobalMapRaidLocationContext.RaidLocationView value) {
            // With no view data the type is -1 and both flags are false, so only the destroyed
            // state drives the sprite choice.
            var type = value == null ? -1 : (int) value.Type;
            var isStory = value != null && value.IsStoryMission;
            var isAtta = value != null && value.IsAttacking;
            GlobalMapUtils.SetRaidLocationSprite(Image, Context.IsDestroyed, type, isStory, isAtta);
            Image.MakePixelPerfect();
        }

        protected override void ApplyOffset(MapPosStruct pos) {
            var atlasSprite = Image.GetAtlasSprite();
            SetOffset(pos, atlasSprite.width, atlasSprite.height);
        }

        protected override void ImageClickHandlerOnClickEvent() {
            base.ImageClickHandlerOnClickEvent();
            if (Context == null) return;
            Context.OpenMenu();
            // While the raid wizard is active, the map is not scrolled, so the wizard's own
            // positioning is left in place.
            if (!WizardManager.Wizards.RaidLocationActive) {
                Controller.MoveScrollViewToPos(Context.Position, Image.transform.localPosition);
            }
        }
    }
}
