using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Controls
{
	/// <summary>
	/// Context of the static discount block (DiscountBlockView).
	/// </summary>
	public class StaticDiscountContext : SimpleContext
	{
	}
}
