/*
 * Shows another or the user's own alliance in an info form. On refresh it sends a visit command
 * for CurrentState.AllianceId and blocks the UI while the command runs. On success it fills the
 * header and the description from the returned data. AllianceInfoHeaderContext.Set takes each
 * value from the given game data, or from the user's own alliance when that data is null. It
 * combines these with alliance notes, location notes and static data. GetCityInfo derives the
 * alliance city's static influence bonus and a technology bonus text from the territory size.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Forms.Embassy.EmbassyItems;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;

namespace Assets.ViewModel.Base.Forms.Alliances
{
	public class AllianceInfoContext : FormContext<AllianceInfoContext.State>
	{
		#region Nested classes

		public class State
		{
			/// <summary>
			/// Defaults to -1 until the caller supplies a real alliance id.
			/// </summary>
			public long AllianceId = -1;
		}

		#endregion

		#region Subcontexts

		public readonly AllianceInfoHeaderContext AllianceInfoHeader = new AllianceInfoHeaderContext();

		#endregion

		#region Other components

		public readonly StringProperty Description = new StringProperty();
		public readonly BoolProperty ShowDescriptionText = new BoolProperty();

		#endregion

		#region ViewModel implementation

		protected override void Initialize(UserReadContext user)
		{
			TitleText.Set(Localizer.Instance.Localize("forms-allianceInfoForm-formTitle"));
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Alliance.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			var cmd = new AllianceVisitCmd(CurrentState.AllianceId);

			// IfStarting blocks user input and IfFinished unblocks it, so the waiting view is
			// released whether or not the command succeeds.
			cmd
				.IfStarting(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
				.IfFinished(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
				.IfOk(_ =>
					{
						// The header is filled inside a newly opened user read, which the using
						// block disposes right after.
						using (var u = AppModel.ReadUser())
						{
							AllianceInfoHeader.Set(u, cmd.Dto.GameData, cmd.Dto.Name, cmd.Dto.RatingLevelPos, cmd.Dto.RatingValue, CurrentState.AllianceId);
						}

						Description.Set(cmd.Dto.GameData.AppearanceData.ExtendedDescription);
						// The description text is shown only when the alliance has a non-empty
						// extended description.
						ShowDescriptionText.Set(string.IsNullOrEmpty(Description.Value) == false);
					})
				.Execute();
		}

		#endregion

	}

	/// <summary>
	/// Holds the bindable header fields shown for one alliance; Set must be called each time the
	/// shown alliance or its data changes.
	/// </summary>
	public class AllianceInfoHeaderContext : SimpleContext
	{
		#region Subcontexts

		public readonly StringProperty AllianceName = new StringProperty();
		public readonly StringProperty ShortName = new StringProperty();
		public readonly IntProperty RatingPlace = new IntProperty();
		public readonly StringProperty RatingBonusValue = new StringProperty();
		public readonly IntProperty RequiredLevel = new IntProperty();
		public readonly DoubleProperty Influence = new DoubleProperty();
		public readonly StringProperty Territory = new StringProperty();
		public readonly StringProperty PointsForTerritory = new StringProperty();

		public readonly StringProperty BonusForAchievementsText = new StringProperty();
		public readonly StringProperty InfluenceForAchievements = new StringProperty();

		public readonly StringProperty InfluenceByAllianceCity = new StringProperty();
		public readonly IntProperty CityInfluenceBonus = new IntProperty();

		public readonly IntProperty CountryFlag = new IntProperty();

		public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();

		public readonly BoolProperty ShowAreaPower = new BoolProperty();

		#endregion

		#region Public members

		public void Set(UserReadContext user, AllianceGameData gameData, string name, int ratingPlaceValue, double ratingValue, long allianceId)
		{
			// The alliance counts as the user's own only when the user has an alliance and its id
			// matches, which gates the area power and the city influence bonus.
			bool isMyAlliance = user.Alliance.HasAlliance && user.Alliance.Id == allianceId;

			// Each value below falls back to the user's own alliance when gameData is null, so a
			// null gameData only gives correct figures for the user's own alliance.
			var allianceTerritory = gameData != null
				                      ? gameData.TowerData.OccupiedTeritoryPure
				                      : user.Alliance.Towers.OccupiedTeritoryPure;

			var achievements = gameData != null
				                   ? gameData.AchievementData.Achievements
				                   : user.Alliance.Achievement.Achievements;

			string logo = gameData != null
							  ? gameData.AppearanceData.Logo
							  : user.Alliance.Appearance.Logo;

			string shortName = gameData != null
							  ? gameData.AppearanceData.ShortName
							  : user.Alliance.Appearance.ShortName;

			var language = gameData != null
							? gameData.MembershipData.Language
							: user.Alliance.Membership.Language;

			CountryFlag.Set((int)language);

			ShowAreaPower.Set(isMyAlliance);
			Influence.Set(Math.Round(ratingValue));
			Territory.Set(allianceTerritory > 0
					? AllianceInfoHelper.GetAllianceOccupiedTerritoryString(allianceTerritory, false)
					: string.Empty);

			PointsForTerritory.Set(AllianceInfoHelper.GetPointsForTerrytoryString(allianceTerritory));
			BonusForAchievementsText.Set(AllianceInfoHelper.GetBonusForAchievementsString(allianceTerritory, allianceId));
			InfluenceForAchievements.Set(AllianceInfoHelper.GetInfluenceForAchievementsString(achievements));

			CityInfluenceBonus.Set(isMyAlliance ? user.Alliance.City.GetCityInfluenceBonus() : 0);

			// The note may be null, in which case the null-conditional passes a null city id and
			// GetCityInfo returns empty results.
			var allianceNote = AppModel.AllianceNotes[allianceId];
			string activityByCityLevelStr;
			int activeInfluenceBonus;

			GetCityInfo(allianceTerritory, allianceNote?.AllianceCityId, out activityByCityLevelStr, out activeInfluenceBonus);

			InfluenceByAllianceCity.Set(activityByCityLevelStr);
			CityInfluenceBonus.Set(activeInfluenceBonus);

			// The required level is shown only for other alliances with game data and is never
			// below the static minimum. For example, a required level of 5 with a minimum of 10
			// shows 10.
			if (!isMyAlliance && gameData != null)
			{
				RequiredLevel.Set(gameData.MembershipData.RequiredMemberLevel.HasValue
					? Math.Max(gameData.MembershipData.RequiredMemberLevel.Value, StaticData.Current.AllianceData.MinimumMemberLevel)
					: StaticData.Current.AllianceData.MinimumMemberLevel);
			}

			var note = AppModel.AllianceNotes[allianceId];

			// A cached alliance note's logo takes precedence over the logo from game data.
			var logoName = note == null ? logo : note.Logo;

			AllianceName.Set(name);
			ShortName.Set(shortName);
			// The rating position arrives zero-based, so position 0 is shown as place 1.
			RatingPlace.Set(ratingPlaceValue + 1);

			var emblemAllianceName = note == null ? string.Empty : note.Name;
			EmblemContext.Set(logoName, allianceId, emblemAllianceName);
		}

		#endregion

		#region Private members

		/// <summary>
		/// Both outputs start empty or zero and stay that way when there is no city id, when the
		/// location is not a city, or when static data lacks the level.
		/// </summary>
		private void GetCityInfo(double territory, long? cityId, out string techBonus, out int points)
		{
			techBonus = string.Empty;
			points = 0;

			if (cityId == null)
			{
				return;
			}

			var city = AppModel.LocationNotes[cityId.Value];

			if (city == null || city.IsCity == false)
			{
				return;
			}

			// City level 1 maps to index 0, and level 0 is also clamped to index 0 so it never
			// goes negative.
			var prevLevel = city.CityInfo.Level == 0 ? 0 : city.CityInfo.Level - 1;

			if (StaticData.Current.AllianceCityData == null || StaticData.Current.AllianceCityData.CityLevelInfos.Count <= prevLevel)
			{
				return;
			}

			var currentLevelInfo = StaticData.Current.AllianceCityData.CityLevelInfos[prevLevel];

			if (currentLevelInfo != null)
			{
				points = currentLevelInfo.StaticInfluenceBonus;
			}

			var techPoints = city.CityInfo.InfluenceByTechnologies;
			// The technology percentage is applied to the territory and truncated by the int cast.
			// For example, territory 2000 at 15 percent gives 300, shown as "300" followed by the
			// localized percentage.
			var bonusPoints = (int)(territory * (techPoints / 100.0));

			techBonus = bonusPoints > 0
				? string.Format("{0} ({1})", bonusPoints, Localizer.Instance.Localize("forms-global-variableWithPercentage", techPoints))
				: string.Empty;
		}

		#endregion
	}
}
