using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Controls
{
	/// <summary>
	/// Context of the Viber active user block (ViberActiveUserView).
	/// </summary>
	public class ViberActiveUserContext : SimpleContext
	{
	}
}
