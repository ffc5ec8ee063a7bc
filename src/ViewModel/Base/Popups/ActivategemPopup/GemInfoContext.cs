using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups.ActivategemPopup
{
	/// <summary>
	/// A gem's name, level and bonuses (the gem bonuses popup, the gems a chest gave).
	/// </summary>
	public class GemInfoContext : SimpleContext, ISettableContext<SceneObject>
	{
		public readonly IntProperty TypeId = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly GemBonusContext Bonus = new GemBonusContext();

		public void Set(SceneObjectType gemType, int level, bool showActiveText)
		{
			TypeId.Set(gemType.Id);
			Name.Set(gemType.Name);
			Level.Set(level);
			Bonus.Set(gemType.Id, level, showActiveText);
		}

		/// <summary>
		/// A gem the player got: its bonuses are shown with their values only.
		/// </summary>
		public void Set(SceneObject gem)
		{
			Set(gem.Type, gem.Level, false);
		}
	}
}
