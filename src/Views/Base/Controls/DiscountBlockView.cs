/*
 * Binds a StaticDiscountContext to a view through BaseView, with no behaviour of its own.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base.Controls;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls
{
    public class DiscountBlockView : BaseView<StaticDiscountContext>
    {
    }
}
