/*
 * Loading progress context with no properties or behavior of its own.
 */
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Controls
{
	public class GameLoadingProgressContext : SimpleContext
	{
	}
}
