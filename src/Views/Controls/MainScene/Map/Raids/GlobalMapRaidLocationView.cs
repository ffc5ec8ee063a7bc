/*
 * Shows one raid location marker, with a sprite chosen from its destroyed state, raid type, story
 * mission and attacking flags. When the raid-location wizard is active and the player stands
 * exactly on this raid, it also opens a wizard popup that highlights the marker. A click opens the
 * raid menu and scrolls the map to the marker.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;
using Assets.Views.Controls.Wizard;
using Assets.Views.Popups;
using UnityEngine;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Controls.MainScene.Map.Raids
{
    public class GlobalMapRaidLocationView : GlobalMapItemView<GlobalMapRaidLocationContext>
    {
        protected override void Bind()
        {
            Context.View.OnChange += ViewOnChange;
            // Renders immediately only if the context is initialized and its note is unchanged;
            // otherwise the first View change does the rendering.
            if(Context.Initialized && !Context.NoteChanged)
                ViewOnChange();
            // Sets the menu alpha from the current zoom right away, so it matches before any zoom
            // event arrives.
            ChangeMenuAlpha(Controller.CurrentCamera.Zoom);
        }

        protected override void Unbind()
        {
            Context.View.OnChange -= ViewOnChange;
        }

        private void ViewOnChange()
        {
            if (Context == null)
            {
                Debug.LogError("RaidLocationBinding: Context is null", gameObject);
                return;
            }

            gameObject.name = "RaidLocation#" + Context.NoteId;

            var destroyed = Context.IsDestroyed.Value;
            var view = Context.View.Value;
            // A destroyed raid may have no view and still shows the destroyed sprite with raid
            // type -1. A live raid with no view is logged and its image hidden.
            if (!destroyed && view == null)
            {
                Debug.LogError("RaidLocation isn't destroyed, but View is NULL id = " + Context.NoteId);
                Image.gameObject.SetActive(false);
                return;
            }

            var raidType = view == null ? -1 : (int) view.Type;
            var storyMission = view != null && view.IsStoryMission;
            var attacking = view != null && view.IsAttacking;

            Image.gameObject.SetActive(true);

            GlobalMapUtils.SetRaidLocationSprite(Image, Context.IsDestroyed, raidType, storyMission, attacking);

            Image.MakePixelPerfect();
            UpdatePosition(Context.Position);

            if (Assets.ViewModel.AppViewModel.MainScene.Context.Wizard.Utils.RaidLocationWizardActive)
            {
                var userPos = Assets.ViewModel.AppViewModel.MainScene.Context.GlobalMap.CurrentPosition.Value;
                var destination = Context.Position.Value;
                // The coordinates must match exactly, so the popup opens only while the player's
                // current map position is this raid's cell.
                if (userPos.X == destination.X && userPos.Y == destination.Y)
                {
                    WizardPopup.TryOpen(new WizardActiveElementHelper()
                    {
                        SelectionPosition = transform.position,
                        SelectionAreaParent = Image,
                        Scale = 1f,
                    });
                }
            }
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            if (Context == null) return;

            var pos = GlobalMapScrollViewController.MapPosToScrollViewPosition(Context.Position, 300);
            // The menu opens before the scroll view starts moving to the marker.
            Context.OpenMenu();
            Controller.MoveScrollViewToPos((Vector3) pos, Image.transform.localPosition);
        }
    }
}
