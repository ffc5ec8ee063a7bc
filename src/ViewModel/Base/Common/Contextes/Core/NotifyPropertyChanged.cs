/*
 * Parameterless delegate type used as a bare change-notification signal.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public delegate void NotifyPropertyChanged();
}
