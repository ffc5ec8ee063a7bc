/*
 * Binds a header resources context through BaseView; no behavior of its own.
 */
using Assets.Views.Common;
using Assets.ViewModel.Controls;

namespace Assets.Views.Controls
{
	public class HeaderResourcesView : BaseView<HeaderResourcesContext>
	{
	}
}
