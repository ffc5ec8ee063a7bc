using Assets.ViewModel.Base.Forms.Embassy;

namespace Assets.ViewModel.Stormfall.Forms.Embassy
{
	/// <summary>
	/// The game's alliance emitters list: all of it lives in AllianceEmittersContext.
	/// </summary>
	public class StormfallAllianceEmittersContext : AllianceEmittersContext
	{
	}
}
