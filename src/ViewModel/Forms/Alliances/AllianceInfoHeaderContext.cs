/*
 * Fills the header block of the alliance info form: name, short name, rating place, influence,
 * territory and achievement texts, required join level and emblem. When no game data is passed,
 * the user's own alliance supplies the territory, achievements, logo and short name. The
 * join-level text is set only for someone viewing an alliance that is not their own. A cached
 * alliance note, when present, takes priority for the emblem.
 */
namespace Assets.ViewModel.Forms.Alliances
{
	using System;
	using Assets.Model;
	using Assets.Model.Common.Localization;
	using Assets.Model.Gameplay;
	using Assets.Model.Gameplay.Alliances.Data;
	using Assets.Model.Gameplay.Alliances.Notes;
	using Assets.Model.Gameplay.Static;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Forms.Embassy.EmbassyItems;
	using Assets.ViewModel.Forms.Embassy.Emblem;

	public class AllianceInfoHeaderContext : SimpleContext
	{
		public readonly StringProperty AllianceName = new StringProperty();
		public readonly StringProperty ShortName = new StringProperty();
		public readonly StringProperty RatingPlaceValue = new StringProperty();
		public readonly StringProperty RatingBonusValue = new StringProperty();
		public readonly StringProperty RequiredLevelText = new StringProperty();
		public readonly StringProperty InfluenceText = new StringProperty();
		public readonly StringProperty TerritoryText = new StringProperty();
		public readonly StringProperty PointsForTerritoryText = new StringProperty();
		public readonly StringProperty BonusForAchievementsText = new StringProperty();
		public readonly StringProperty InfluenceForAchievementsText = new StringProperty();
		public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
		public readonly BoolProperty ShowAreaPower = new BoolProperty();

		public void Set(
			UserReadContext user,
			AllianceGameData gameData,
			String name,
			Int32 ratingPlaceValue,
			Double ratingValue,
			Int64 allianceId)
		{
			// True only when the user is in an alliance and its id matches the one shown.
			// Membership elsewhere does not count.
			var isAllianceMember = user.Alliance.UserInAlliance && user.Alliance.Id == allianceId;
			// The rating place arrives zero-based, so a value of 0 is shown as place 1.
			var ratingPlaceString = string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-ratingPlace"), ratingPlaceValue + 1);
			// A null gameData means the user's own alliance data fills these four values.
			var occupiedTeritoryPure = gameData == null ? user.Alliance.Towers.OccupiedTeritoryPure : gameData.TowerData.OccupiedTeritoryPure;
			var achievements = gameData == null ? user.Alliance.Achievement.Achievements : gameData.AchievementData.Achievements;
			var allianceLogo = gameData == null ? user.Alliance.Appearance.Logo : gameData.AppearanceData.Logo;
			var shortName = gameData == null ? user.Alliance.Appearance.ShortName : gameData.AppearanceData.ShortName;

			this.ShowAreaPower.Set(isAllianceMember);
			this.InfluenceText.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-influenceText"), Math.Round(ratingValue)));
			this.TerritoryText.Set(AllianceInfoHelper.GetAllianceOccupiedTerritoryString(occupiedTeritoryPure, true));
			this.PointsForTerritoryText.Set(AllianceInfoHelper.GetPointsForTerrytoryString(occupiedTeritoryPure));
			this.BonusForAchievementsText.Set(AllianceInfoHelper.GetBonusForAchievementsString(occupiedTeritoryPure, allianceId));
			this.InfluenceForAchievementsText.Set(AllianceInfoHelper.GetInfluenceForAchievementsString(achievements));
			
			// Members, or viewers without game data, skip this block, so RequiredLevelText keeps
			// whatever was set before.
			if (!isAllianceMember && gameData != null)
			{
				String requiredLevelString;

				if (gameData.MembershipData.RequiredMemberLevel != null)
				{
					var level = gameData.MembershipData.RequiredMemberLevel.Value;
					// A requirement below the static minimum is raised to it. For example, a
					// required level of 3 with a minimum of 5 shows 5. A missing requirement also
					// shows the minimum.
					if (level < StaticData.Current.AllianceData.MinimumMemberLevel)
					{
						level = StaticData.Current.AllianceData.MinimumMemberLevel;
					}

					requiredLevelString = string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-requiredLevel"), level);
				}
				else
				{
					var level = StaticData.Current.AllianceData.MinimumMemberLevel;
					requiredLevelString = string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-requiredLevel"), level);
				}

				this.RequiredLevelText.Set(requiredLevelString);
			}

			var allianceNote = AppModel.AllianceNotes[allianceId];
			// A cached alliance note supplies both the logo and the emblem name. Without a note,
			// the logo comes from the data above and the emblem name is empty.
			var emblemUrlString = allianceNote != null ? allianceNote.Logo : allianceLogo;
			this.AllianceName.Set(name);
			this.ShortName.Set(shortName);
			this.RatingPlaceValue.Set(ratingPlaceString);

			var alianceName = allianceNote != null ? allianceNote.Name : string.Empty;
			this.EmblemContext.Set(emblemUrlString, allianceId, alianceName);
		}
	}
}
