using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
    // The plainest view: the layout and bindings the engine's prefab would hold are not shipped.
    public class TeleportActionPopup : Popup<TeleportActionPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.TeleportActionPopup; }
        }
    }
}
