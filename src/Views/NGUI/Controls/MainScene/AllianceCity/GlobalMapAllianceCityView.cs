using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.AllianceCity
{
    /// <summary>
    /// An alliance city on the map: placed at its position, its menu opens on click.
    /// </summary>
    public class GlobalMapAllianceCityView : GlobalMapItemView<GlobalMapAllianceCityContext>
    {
        public UISprite Image;

        public override UIWidget MainWidget
        {
            get { return Image; }
        }

        protected override void Bind()
        {
            Context.Position.OnChange += PositionOnChange;
            PositionOnChange();
        }

        protected override void Unbind()
        {
            Context.Position.OnChange -= PositionOnChange;
        }

        private void PositionOnChange()
        {
            UpdatePosition(Context.Position);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();
            if (Context == null) return;
            Context.OpenMenu();
            Controller.MoveScrollViewToPos(Context.Position, Image.transform.localPosition);
        }
    }
}
