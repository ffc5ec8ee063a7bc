using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.VipStatus;
using Assets.Views.Base.Common;

namespace Assets.Views.Popups
{
    // The plainest view: the layout and bindings the engine's prefab would hold are not shipped.
    public class VipLevelUpPopup : Popup<VipLevelUpContext>
    {
        public override PopupType Type
        {
            get { return PopupType.VipLevelUpPopup; }
        }
    }
}
