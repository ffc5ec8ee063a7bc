/*
 * Binds MapPosContext to a view through BaseView, adding no members.
 */
using Assets.Views.Common;

namespace Assets.ViewModel
{
    public class MapPosView : BaseView<MapPosContext>
    {
    }
}
