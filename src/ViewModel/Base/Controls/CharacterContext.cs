/*
 * Holds display data for one character: its id, whether it shows as a portrait, its animation and
 * a selection flag, with the hero enabled by default.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;


namespace Assets.ViewModel.Base.Controls
{
	public class CharacterContext : SimpleContext
	{
		public readonly IntProperty CharacterId = new IntProperty();

		public readonly IntProperty AnimationId = new IntProperty();

		public readonly BoolProperty IsPortraitView = new BoolProperty();

		public readonly BoolProperty IsSelected = new BoolProperty();

		public readonly BoolProperty EnableHero = new BoolProperty(true);

		public void Set(int characterId, bool isPortraitView)
		{
			CharacterId.Set(characterId);
			IsPortraitView.Set(isPortraitView);
			AnimationId.Set(1);
			// Each Set call flips IsSelected instead of assigning it, so two calls in a row
			// restore the earlier value.
			IsSelected.Set(!IsSelected);
		}
	}
}
