/*
 * Delegate type for a command invoked with a single object argument.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public delegate void CommandArg(object arg0);
}
