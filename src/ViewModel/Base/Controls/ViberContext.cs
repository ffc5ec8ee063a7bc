using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Controls
{
	/// <summary>
	/// Context of the Viber block (ViberView).
	/// </summary>
	public class ViberContext : SimpleContext
	{
	}
}
