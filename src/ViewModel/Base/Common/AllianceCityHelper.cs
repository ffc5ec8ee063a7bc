using Assets.Model;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Base.Common
{
	/// <summary>
	/// Alliance city checks and values shared by the city screens and the global map menus.
	/// </summary>
	public static class AllianceCityHelper
	{
		public static bool IsUserTrial()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				return user.Alliance.UserIsTrial;
			}
		}

		/// <summary>
		/// Trial members and members without city permissions may not upgrade the city or its
		/// technologies; they can only buy resources for it.
		/// </summary>
		public static bool GetIfCanUpgrade(UserReadContext user)
		{
			return !user.Alliance.UserIsTrial && user.Alliance.City.HasCityPermissions();
		}

		/// <summary>
		/// An alliance is being dissolved once it has a deletion time; an unknown alliance is not.
		/// </summary>
		public static bool IsAllianceDissolve(long allianceId)
		{
			var alliance = AppModel.AllianceNotes[allianceId];
			return alliance != null && alliance.DeletionTime.HasValue;
		}

		/// <summary>
		/// A city on its downgrade border (its level is not above the level's minimum downgrade
		/// level) cannot be burned lower by an attack.
		/// </summary>
		public static bool IsBurnLevel(LocationNote note)
		{
			if (note == null || !note.IsCity || StaticData.Current.AllianceCityData == null)
				return false;

			var info = StaticData.Current.AllianceCityData.GetCityLevelInfo(note.CityInfo.Level);
			return info != null && note.CityInfo.Level <= info.MinDowngradeLevel;
		}

		/// <summary>
		/// The picture of a city follows its level in steps of four levels.
		/// </summary>
		public static int GetCityStateIndex(LocationNote note)
		{
			if (note == null || !note.IsCity || StaticData.Current.AllianceCityData == null)
				return 0;

			return StaticData.Current.AllianceCityData.GetCityStateByLevel(note.CityInfo.Level);
		}

		/// <summary>
		/// The bonus a technology gives at a level (1-based): consumption, speed, defence or
		/// attack percent, by the technology's id.
		/// </summary>
		public static double GetBonusValue(AllianceCityTechnologyType technologyType, int level)
		{
			if (technologyType == null || technologyType.LevelInfos == null || level < 1 || level > technologyType.LevelInfos.Count)
				return 0;

			var info = technologyType.LevelInfos[level - 1];
			switch (technologyType.Id)
			{
				case AllianceCityTechId.ConsumptionBonus:
					return info.TroopsResourcesConsumptionBonusPercent;
				case AllianceCityTechId.UnitSpeed:
					return info.TroopsMovementSpeedBonusPercent;
				case AllianceCityTechId.DefenceBonusInfantry:
				case AllianceCityTechId.DefenceBonusArmoured:
				case AllianceCityTechId.DefenceBonusArtillery:
				case AllianceCityTechId.DefenceBonusAir:
					return info.TroopsDefenceBonusPercent;
				case AllianceCityTechId.AttackBonusInfantry:
				case AllianceCityTechId.AttackBonusArmoured:
				case AllianceCityTechId.AttackBonusArtillery:
				case AllianceCityTechId.AttackBonusAir:
					return info.TroopsAttackBonusPercent;
				default:
					return 0;
			}
		}
	}
}
