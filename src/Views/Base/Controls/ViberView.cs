/*
 * View component bound to the Viber context.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls
{
	internal class ViberView : BaseView< ViberContext >
	{
	}
}
