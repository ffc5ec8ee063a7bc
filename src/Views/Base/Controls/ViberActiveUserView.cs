/*
 * View component bound to the Viber active-user context.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls
{
	public class ViberActiveUserView : BaseView< ViberActiveUserContext >
	{
	}
}
