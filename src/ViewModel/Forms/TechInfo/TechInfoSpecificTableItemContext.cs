/*
 * Holds one row of a technology info table, a property name with its current and next integer
 * values, as bindable properties.
 */
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Forms.TechInfo
{
	public class TechInfoSpecificTableItemContext : SimpleContext
	{
		public readonly StringProperty PropertyName = new StringProperty();
		public readonly IntProperty Current = new IntProperty();
		public readonly IntProperty Next = new IntProperty();

		/// <summary>
		/// Sets all three values in one call and returns the same instance, so creating and filling
		/// a row can be chained.
		/// </summary>
		public TechInfoSpecificTableItemContext Set(string propertyName, int current, int next)
		{
			PropertyName.Set(propertyName);
			Current.Set(current);
			Next.Set(next);
			return this;
		}
	}
}
