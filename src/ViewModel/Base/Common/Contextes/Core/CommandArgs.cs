/*
 * Delegate type for a command invoked with two object arguments.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public delegate void CommandArgs(object arg0, object arg1);
}
