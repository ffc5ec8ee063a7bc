/*
 * Builds a display name for a troop type from the user's level of the technology that upgrades it,
 * when static data links one to the type.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Common
{
	internal class TroopsHelper
	{
		/// <summary>
		/// Возвращает имя типа войск с уровнем технологии улучшения, если он не нулевой.
		/// </summary>
		public static string GetTroopNameString(UserReadContext user, SceneObjectType type)
		{
			SceneObject techLvl = null;
			if (StaticData.Current.TroopsUpgradeTechnologiesIds.ContainsKey(type.Id))
			{
				techLvl = user.Technologies[StaticData.Current.TroopsUpgradeTechnologiesIds[type.Id]];
			}
			// A type with no linked technology, or a null technology entry, counts as level 0.
			var lvl = techLvl != null ? techLvl.Level : 0;
			var strLvl = lvl != 0 ? Localizer.Instance.Localize("forms-unitShop-level", lvl) : string.Empty;
			// With level 0 the second placeholder is empty, so the result is the name followed by
			// a trailing space.
			return string.Format("{0} {1}", type.Name, strLvl);
		}
	}
}
