/*
 * Builds the bindable state of a player profile form, either for the local player or for another
 * player. Subscribe chooses what to watch and Refresh fills the properties from that data. Refresh
 * always loads the shared note fields (avatar, name, map position). For another player it then
 * adds alliance rank, sector skin and rating, but only once that player's note has loaded. For the
 * local player it adds level progress, troop counts, defence, resource income with and without
 * bonuses, VIP state and ratings. RefreshOnNormalized updates only the fast-changing part: stored
 * resources, boost timers and the VIP countdown. The note and map position kept from the last
 * refresh are reused by the avatar and map buttons.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Gameplay.Vip;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.Ratings;
using Assets.ViewModel.Popups;
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.UserInfo
{
	public class UserInfoContext : FormContext<UserInfoContext.State>
	{
		/// <summary>
		/// Opening arguments of the form; UserId picks whose profile is shown and is compared with
		/// the logged-in user's id to choose the branch.
		/// </summary>
		public class State
		{
			public long UserId = 0;
			public Tab TabToOpen;

			public State()
			{
			}

			/// <summary>
			/// Only sets the tab, so UserId keeps its default of 0.
			/// </summary>
			public State(Tab tab)
			{
				TabToOpen = tab;
			}
		}

		public enum Tab
		{
			Inventory,
			Skills,
			Profile
		}

		/// <summary>
		/// Decides in Refresh whether the local-player branch or the other-player branch fills the
		/// fields.
		/// </summary>
		public readonly BoolProperty IsCurrentUser = new BoolProperty();
		public readonly AvatarContext AvatarContext = new AvatarContext();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly IntProperty SectorSkinId = new IntProperty();
		public readonly StringProperty RankString = new StringProperty();
		public readonly OwnRatingSimpleContext OweRaitingContext = new OwnRatingSimpleContext();
		public readonly BoolProperty IsNotCurrentUserAndHasAnAlliance = new BoolProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly FloatProperty LevelProgress = new FloatProperty();
		public readonly StringProperty Experience = new StringProperty();
		public readonly StringProperty TotalUnitsCount = new StringProperty();
		public readonly LongProperty AttackingUnitsCount = new LongProperty();
		public readonly LongProperty DefensiveUnitsCount = new LongProperty();
		public readonly LongProperty ReconUnitsCount = new LongProperty();
		public readonly StringProperty SectorDefenceBonus = new StringProperty();
		public readonly StringProperty WallsDefence = new StringProperty();
		public readonly StringProperty RobotsDefence = new StringProperty();
		public readonly StringProperty TurretsDefence = new StringProperty();
		public readonly StringProperty SectorDefence = new StringProperty();
		public readonly StringProperty DecorDefence = new StringProperty();
		public readonly StringProperty FullDefence = new StringProperty();
		/// <summary>
		/// Hourly money consumed by troops after consumption reductions; CleanMoneyExps holds the
		/// same amount with those reductions divided back out.
		/// </summary>
		public readonly StringProperty MoneyExps = new StringProperty();
		public readonly StringProperty CleanMoneyExps = new StringProperty();
		public readonly StringProperty MoneySkillBonus = new StringProperty();
		public readonly StringProperty MoneyFinancialCorporationBonus = new StringProperty();
		public readonly StringProperty TotalMoneySpeed = new StringProperty();
		public readonly StringProperty MoneySpeed = new StringProperty();
		public readonly StringProperty TitaniteSpeed = new StringProperty();
		public readonly StringProperty UraniumSpeed = new StringProperty();
		/// <summary>
		/// Clean speeds are hourly income with every bonus percentage divided out, computed at the
		/// end of SetCurrentUserInfo.
		/// </summary>
		public readonly StringProperty CleanMoneySpeed = new StringProperty();
		public readonly StringProperty CleanUraniumSpeed = new StringProperty();
		public readonly StringProperty CleanTitaniteSpeed = new StringProperty();
		public readonly StringProperty Money = new StringProperty();
		public readonly StringProperty Titanite = new StringProperty();
		public readonly StringProperty Uranium = new StringProperty();
		/// <summary>
		/// Fractions of the storage limit, filled by SetDynamicData.
		/// </summary>
		public readonly FloatProperty MoneyProgress = new FloatProperty();
		public readonly FloatProperty TitaniteProgress = new FloatProperty();
		public readonly FloatProperty UraniumProgress = new FloatProperty();
		public readonly StringProperty MoneyBoostTime = new StringProperty();
		public readonly StringProperty UraniumBoostTime = new StringProperty();
		public readonly StringProperty TitaniteBoostTime = new StringProperty();
		public readonly StringProperty UraniumRigBonus = new StringProperty();
		public readonly StringProperty TitaniteRigBonus = new StringProperty();
		public readonly StringProperty UraniumPreparationFactoryBonus = new StringProperty();
		public readonly StringProperty MetallurgicalComplexBonus = new StringProperty();
		public readonly StringProperty MoneyBoost = new StringProperty();
		public readonly BoolProperty ShowMoneyBoost = new BoolProperty();
		public readonly StringProperty UraniumBoost = new StringProperty();
		public readonly BoolProperty ShowUraniumBoost = new BoolProperty();
		public readonly StringProperty TitaniteBoost = new StringProperty();
		public readonly BoolProperty ShowTitaniteBoost = new BoolProperty();
		public readonly StringProperty UraniumVipBonus = new StringProperty();
		public readonly StringProperty TitaniteVipBonus = new StringProperty();
		public readonly StringProperty MoneyVipBonus = new StringProperty();
		public readonly StringProperty UraniumLogisticBonus = new StringProperty();
		public readonly StringProperty TitaniteLogisticBonus = new StringProperty();
		public readonly StringProperty MoneyLogisticBonus = new StringProperty();
		public readonly StringProperty Allies = new StringProperty();
		public readonly StringProperty Enemies = new StringProperty();
		public readonly StringProperty AttackRating = new StringProperty();
		public readonly StringProperty DefenceRating = new StringProperty();
		public readonly StringProperty RobberyRating = new StringProperty();
		public readonly StringProperty RaidRating = new StringProperty();
		public readonly IntProperty VipLevel = new IntProperty(0);
		public readonly IntProperty VipPoints = new IntProperty(0);
		public readonly BoolProperty VipStatusActive = new BoolProperty();
		public readonly FloatProperty VipActiveProgress = new FloatProperty();
		public readonly StringProperty VipActiveTime = new StringProperty();
		public readonly BoolProperty IsGooglePlayAuthenticated = new BoolProperty();
		public readonly BoolProperty IsGooglePlayAchievementsAvaliable = new BoolProperty();

		/// <summary>
		/// Note of the displayed player, taken again on every refresh and also read by
		/// OnSelectAvatar.
		/// </summary>
		private UserNote _userNote;
		/// <summary>
		/// Last known map position from the note; OnGoToOnMap opens the map here.
		/// </summary>
		private MapPos _mapPos;

		public UserInfoContext()
		{
		}

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-userInfo-title");
		}

		/// <summary>
		/// Forces the form to resubscribe and refresh with the current State, and returns this so
		/// the call can be chained.
		/// </summary>
		public UserInfoContext Set()
		{
			MarkAsDirtyAndResubscribe();
			return this;
		}

		protected override void Subscribe(UserReadContext user)
		{
			// All-time ratings are requested only when the profile is the player's own; SetRatings
			// runs only if the command succeeds.
			if (CurrentState.UserId == user.Id)
			{
				new GetUserRatingsCmd(user.Id)
					.IfOk(cmd =>
					{
						SetRatings();
					})
					.Execute();
			}

			IsCurrentUser.Set(user.Id == CurrentState.UserId);

			// Other players follow only their own note, which is loaded when the model does not
			// hold it yet; the player's own events do not refresh their profile.
			if (!IsCurrentUser)
			{
				Subscriber.Enable(AppModel.UserNotes.UserNotesChanged);
				if (!AppModel.UserNotes.Contains(CurrentState.UserId))
				{
					AppModel.UserNotes.Load(new System.Collections.Generic.List<long> { CurrentState.UserId });
				}
				return;
			}

			// From here on the local player's own model is watched: sector, experience, buildings,
			// skin, skills, locations, troops and mining boosts all trigger a refresh.
			Subscriber.EnableOnNormalized(user);

			Subscriber.Enable(user.Sector.OnUserInfoChanged);
			Subscriber.Enable(user.Experience.OnChanged);
			Subscriber.Enable<SceneObject>(user.Sector.OnBuildingFinished);
			Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved);
			Subscriber.Enable(user.Sector.OnSkinChanged);
			Subscriber.Enable(user.Sector.OnUserInfoChanged);
			Subscriber.Enable(user.Skills.OnChanged);
			Subscriber.Enable(user.Locations.LocationsChanged);
			Subscriber.Enable(user.Troops.OnTroopsChanged);
			Subscriber.Enable(user.Troops.OnLossesChanged);
			Subscriber.Enable(user.Construction.ResourceMiningBoostsChanged);

			// The login status is watched so the sign-in flags can be refreshed.
			Subscriber.Enable(AppModel.Social.GooglePlay.OnLoginStatusChaged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// StaticData is required because the level table and building level info are read
			// while filling the local player's fields.
			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init UserInfo without StaticData");
			}

			if (CurrentState == null)
			{
				throw new InvalidOperationException("CurrentState is null");
			}

			SetCommonUserInfo();

			// Another player's fields are filled only after their note exists; until then the
			// UserNotesChanged subscription brings the form back here.
			if (IsCurrentUser)
			{
				SetCurrentUserInfo(user);
			}
			else if (_userNote != null)
			{
				SetOtherUserInfo();
			}
		}

		/// <summary>
		/// Called on normalized updates, so only amounts, boost timers and the VIP countdown are
		/// recomputed, not the whole profile.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadContext user)
		{
			SetDynamicData(user);
		}

		/// <summary>
		/// Returns early, leaving every field untouched, while the app model is inactive.
		/// </summary>
		private void SetCommonUserInfo()
		{
			if (!AppModel.IsActive)
			{
				return;
			}

			// A note still being loaded leaves every field at its previous value until it arrives.
			_userNote = AppModel.UserNotes[CurrentState.UserId];
			if (_userNote == null)
			{
				return;
			}

			AvatarContext.Set(_userNote);
			Name.Set(_userNote.SectorName);

			// Without a position both MapPos and _mapPos keep their earlier values.
			if (_userNote.MapPos != null)
			{
				// For example X = 12 and Y = 34 gives "x: 12; y: 34".
				MapPos.Set(string.Format("x: {0}; y: {1}", _userNote.MapPos.X, _userNote.MapPos.Y));
				_mapPos = _userNote.MapPos;
			}
		}

		private void SetOtherUserInfo()
		{
			// The skin comes from the note itself, since another player's sector is not loaded.
			SectorSkinId.Set((int)GlobalMapSectorsHelper.GetSectorSkin(_userNote));
			OweRaitingContext.Set(CurrentState.UserId);

			RankString.Set(_userNote.AllianceRankId.ToString());

			// True only when the note carries an alliance rank.
			IsNotCurrentUserAndHasAnAlliance.Set(_userNote.AllianceRankId != null);

			// Sign-in state belongs only to the local player, so both flags are cleared for anyone
			// else.
			IsGooglePlayAuthenticated.Set(false);
			IsGooglePlayAchievementsAvaliable.Set(false);
		}

		private void SetCurrentUserInfo(UserReadContext user)
		{
			// In this branch the flag follows the player's own alliance rank, so it is true
			// whenever they hold one.
			IsNotCurrentUserAndHasAnAlliance.Set(user.Alliance.UserRankId != null);
			RankString.Set(user.Alliance.UserRankId.ToString());

			var localizator = Localizer.Instance;

			// experience
			var experience = user.Experience.Experience;
			var levelPoints = StaticData.Current.UserLevelData.PointsForLevel;
			Level.Set(user.Experience.Level);

			// Level 0 and any level at or past the end of the table are skipped, leaving
			// Experience and LevelProgress as they were. Example: table [0, 100, 250], Level 2,
			// experience 160 gives 160 − 100 = 60 of 250 − 100 = 150, shown as "60/150" with
			// progress 0.4.
			if (Level > 0 && Level < levelPoints.Length)
			{
				var nextLevelPoints = levelPoints[Level];
				var previousLevelPoints = levelPoints[Level - 1];

				var currentLevelTotal = experience - previousLevelPoints;
				var currentLevelCostTotal = nextLevelPoints - previousLevelPoints;

				Experience.Set(string.Format("{0}/{1}", currentLevelTotal, currentLevelCostTotal));
				LevelProgress.Set((float)currentLevelTotal / currentLevelCostTotal);
			}

			// VIP fields change only when the feature is on for this user.
			if (VipWrapper.VipFeatureEnabled(user))
			{
				VipStatusActive.Set(user.Vip.ActiveState != null);
				VipLevel.Set(user.Vip.VipLevel);
				VipPoints.Set(user.Vip.VipPoints);
			}

			// units and troops
			var userTroops = user.Troops.Get();
			var userUnits = user.Units.GetUnits(
				UnitFilterTypeId.Troops,
				UnitFilterStateId.Any,
				UnitFilterOwnerId.ThisUser,
				TroopsOrderId.All);

			// Drops units whose TargetUserId is 0, keeping only those with a target; the totals
			// below add these to the troops at home.
			userUnits.RemoveAll(unit => unit.TargetUserId == 0);
			var userAttackTroops = user.Units.UnitsToTroops(user, userUnits);

			TotalUnitsCount.Set(localizator.Localize("forms-userInfo-totalTroopsCount", userTroops.Capacity() + userAttackTroops.Capacity()));

			// Each kind count is troops at home of that kind plus the kept units of that kind.
			AttackingUnitsCount.Set(
				userTroops.GetTroopsOfKind(TroopsKindId.Attacking).Capacity()
				+ userAttackTroops.GetTroopsOfKind(TroopsKindId.Attacking).Capacity());

			DefensiveUnitsCount.Set(
				userTroops.GetTroopsOfKind(TroopsKindId.Defensive).Capacity()
				+ userAttackTroops.GetTroopsOfKind(TroopsKindId.Defensive).Capacity());

			ReconUnitsCount.Set(
				userTroops.GetTroopsOfKind(TroopsKindId.Recon).Capacity()
				+ userAttackTroops.GetTroopsOfKind(TroopsKindId.Recon).Capacity());

			// defence
			SectorDefenceBonus.Set(localizator.Localize("forms-userInfo-defenceBonus", user.Sector.GetSectorDefence()));
			WallsDefence.Set(user.Sector.GetSectorDefence(SlotKindId.Gate));
			RobotsDefence.Set(user.Sector.GetSectorDefence(SlotKindId.Robots));
			TurretsDefence.Set(user.Sector.GetSectorDefence(SlotKindId.Turrets));
			SectorDefence.Set(user.Sector.GetCitySkinDefencePower());
			DecorDefence.Set(user.Sector.GetSectorDefence(SlotKindId.Decor));

			// resources speed
			const string patternPerHour = "forms-userInfo-perHour";
			var consumptionFromTroops = user.Resources.ResourcesConsumedByTroops.Money;
			var financialConsumptionModifier = user.ConstructionData.ConsumptionBonusPercent;
			var skillsFinancialConsumptionModifier = user.Experience.GetResourcesConsumptionBonus();

			// Fraction of troop money cost left after both reductions; for example 10 from
			// buildings and 5 from skills gives 1 − 15 / 100 = 0.85.
			var fullMoneyModifier =
				1.0 - ((financialConsumptionModifier + skillsFinancialConsumptionModifier) / 100);

			MoneyExps.Set(localizator.Localize(patternPerHour, Math.Round(consumptionFromTroops)));
			// Dividing by that fraction restores the cost before reductions: 850 per hour at 0.85
			// becomes 1000.
			CleanMoneyExps.Set(localizator.Localize(patternPerHour, Math.Round(consumptionFromTroops / fullMoneyModifier)));

			MoneySkillBonus.Set(string.Format("-{0}%", Math.Round(skillsFinancialConsumptionModifier, 2)));
			MoneyFinancialCorporationBonus.Set(string.Format("-{0}%", Math.Round(financialConsumptionModifier, 2)));

			// Money speed is read from mining income, while titanite, uranium and TotalMoneySpeed
			// come from the net per-hour values.
			var moneySpeed = user.Resources.ResourcesMiningPerHour.Money;
			var uraniumSpeed = user.Resources.ResourcesPerHour.Uranium;
			var titaniteSpeed = user.Resources.ResourcesPerHour.Titanite;

			MoneySpeed.Set(localizator.Localize(patternPerHour, Math.Round(moneySpeed)));
			TitaniteSpeed.Set(localizator.Localize(patternPerHour, Math.Round(titaniteSpeed)));
			UraniumSpeed.Set(localizator.Localize(patternPerHour, Math.Round(uraniumSpeed)));

			// These start at the VIP percentage and then collect building and boost percentages,
			// so by the clean-speed step they hold the whole bonus percent.
			var vipBonusTitanite = 0.0;
			var vipBonusUranium = 0.0;
			var vipBonusMoney = 0.0;
			// Without VIP data the three VIP texts keep their previous values and the VIP share
			// stays 0.
			if (user.Vip.HasData)
			{
				var vipBonuses = user.Vip.GetResourcesMiningBonus();

				UraniumVipBonus.Set(string.Format("+{0}%", vipBonuses.Uranium));
				TitaniteVipBonus.Set(string.Format("+{0}%", vipBonuses.Titanite));
				MoneyVipBonus.Set(string.Format("+{0}%", vipBonuses.Money));

				vipBonusTitanite += vipBonuses.Titanite;
				vipBonusUranium += vipBonuses.Uranium;
				vipBonusMoney += vipBonuses.Money;
			}

			TotalMoneySpeed.Set(localizator.Localize(patternPerHour, Math.Round(user.Resources.ResourcesPerHour.Money)));

			// bonuses
			var baseResManager = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdIndustrialSyndicate);
			var prospector = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdUraniumPreparationFactory);
			var refinery = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdMetallurgicalComplex);

			// MiningAcceleration is a fraction for the building's current level, multiplied by 100
			// to give a percent (0.15 becomes 15). A missing building counts as 0.
			var bonusRigUranium = baseResManager != null ? baseResManager.Type.BuildingInfo
					.GetLevelInfo<BuildingLevelInfo>(baseResManager.Level)
					.MiningAcceleration.Uranium * 100 : 0;
			var bonusRigTitanite = baseResManager != null ? baseResManager.Type.BuildingInfo
					.GetLevelInfo<BuildingLevelInfo>(baseResManager.Level)
					.MiningAcceleration.Titanite * 100 : 0;

			var bonusPrepareUranium = prospector != null ? prospector.Type.BuildingInfo
					.GetLevelInfo<BuildingLevelInfo>(prospector.Level)
					.MiningAcceleration.Uranium * 100 : 0;
			// Titanite preparation comes from the metallurgical complex, uranium from the uranium
			// preparation factory.
			var bonusPrepareTitanite = refinery != null ? refinery.Type.BuildingInfo
					.GetLevelInfo<BuildingLevelInfo>(refinery.Level)
					.MiningAcceleration.Titanite * 100 : 0;

			UraniumRigBonus.Set(string.Format("+{0}%", bonusRigUranium));
			TitaniteRigBonus.Set(string.Format("+{0}%", bonusRigTitanite));
			UraniumPreparationFactoryBonus.Set(string.Format("+{0}%", bonusPrepareUranium));
			MetallurgicalComplexBonus.Set(string.Format("+{0}%", bonusPrepareTitanite));

			// A resource with no active boost shows "+0%" and its boost flag stays false. If one
			// resource has several boosts, the last one's text is shown, but all their percentages
			// are added.
			var uraniumBoostText = "+0%";
			var titaniteBoostText = "+0%";
			var moneyBoostText = "+0%";

			var showMoneyBoost = false;
			var showUraniumBoost = false;
			var showTitaniteBoost = false;

			// Rig and preparation bonuses apply only to titanite and uranium; money gets none of
			// them.
			vipBonusTitanite += bonusRigTitanite + bonusPrepareTitanite;
			vipBonusUranium += bonusRigUranium + bonusPrepareUranium;

			foreach (var boost in user.ConstructionData.ResourceMiningBoosts)
			{
				switch (boost.TypeId)
				{
					case BoostTypeId.ResourcesTitanite:
						titaniteBoostText = string.Format("+{0}%", boost.BoostPercentage);
						vipBonusTitanite += boost.BoostPercentage;
						showTitaniteBoost = true;
						break;

					case BoostTypeId.ResourcesUranium:
						uraniumBoostText = string.Format("+{0}%", boost.BoostPercentage);
						vipBonusUranium += boost.BoostPercentage;
						showUraniumBoost = true;
						break;

					case BoostTypeId.ResourcesMoney:
						moneyBoostText = string.Format("+{0}%", boost.BoostPercentage);
						vipBonusMoney += boost.BoostPercentage;
						showMoneyBoost = true;
						break;
				}
			}

			MoneyBoost.Set(moneyBoostText);
			UraniumBoost.Set(uraniumBoostText);
			TitaniteBoost.Set(titaniteBoostText);

			ShowMoneyBoost.Set(showMoneyBoost);
			ShowTitaniteBoost.Set(showTitaniteBoost);
			ShowUraniumBoost.Set(showUraniumBoost);

			var logisticCenterResourcesBonus = GetLogisctiCenterResourcesBonus(user);

			// Total money bonus percent is VIP plus boost plus the logistics share converted from
			// a fraction.
			var moneyTroopsConsumption = vipBonusMoney + (logisticCenterResourcesBonus.Money * 100);

			// Equals 100 / (100 + percent); a 25 percent total gives 0.8, so 1250 per hour becomes
			// a clean 1000.
			var moneyResourcesModifier = 1 / (100 + moneyTroopsConsumption) * 100;

			var cleanMoneySpeed = moneySpeed * moneyResourcesModifier;
			// Same division for titanite and uranium using each one's accumulated percent plus its
			// logistics share.
			var cleanTitaniteSpeed = titaniteSpeed * (1 / (100 + vipBonusTitanite + logisticCenterResourcesBonus.Titanite * 100) * 100);
			var cleanUraniumSpeed = uraniumSpeed * (1 / (100 + vipBonusUranium + logisticCenterResourcesBonus.Uranium * 100) * 100);

			// Logistics bonuses are stored as fractions and shown multiplied by 100.
			UraniumLogisticBonus.Set(string.Format("+{0}%", logisticCenterResourcesBonus.Uranium * 100));
			TitaniteLogisticBonus.Set(string.Format("+{0}%", logisticCenterResourcesBonus.Titanite * 100));
			MoneyLogisticBonus.Set(string.Format("+{0}%", logisticCenterResourcesBonus.Money * 100));

			CleanMoneySpeed.Set(localizator.Localize(patternPerHour, Math.Round(cleanMoneySpeed)));
			CleanUraniumSpeed.Set(localizator.Localize(patternPerHour, Math.Round(cleanUraniumSpeed)));
			CleanTitaniteSpeed.Set(localizator.Localize(patternPerHour, Math.Round(cleanTitaniteSpeed)));

			// knowledge
			Allies.Set(localizator.Localize("forms-userInfo-allies", user.KnownUsers.FilterContacts(KnownUserWrapperReadOnly.ContactsFilter.Friends).AotCount()));
			Enemies.Set(localizator.Localize("forms-userInfo-enemies", user.KnownUsers.FilterContacts(KnownUserWrapperReadOnly.ContactsFilter.Enemies).AotCount()));

			// For the local player the sign-in controls follow the social service's support and
			// sign-in state.
			IsGooglePlayAchievementsAvaliable.Set(AppModel.Social.GooglePlay.IsSupported);
			IsGooglePlayAuthenticated.Set(AppModel.Social.GooglePlay.IsAuthenticated);

			// update resources, boosts and vip
			SetDynamicData(user);
		}

		/// <summary>
		/// Takes the first logistics center in the sector and returns its MiningAcceleration
		/// fractions for its level. Returns Resources.Zero when there is no such building or no
		/// level info.
		/// </summary>
		private Resources GetLogisctiCenterResourcesBonus(UserReadContext user)
		{
			var result = Resources.Zero;

			var logisticCenter = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == BuildingTypeId.BuildingIdLogisticsCenter);
			if (logisticCenter != null)
			{
				var levelInfo = logisticCenter.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(logisticCenter.Level);
				if (levelInfo != null)
				{
					result = levelInfo.MiningAcceleration;
				}
			}

			return result;
		}

		/// <summary>
		/// Runs only from the ratings command's success callback and reads the all-time entry for
		/// AppModel.UserId.
		/// </summary>
		private void SetRatings()
		{
			var localizator = Localizer.Instance;

			var maxratings = AppModel.Ratings[AppModel.UserId, RatingPeriod.AllTime];

			var attackerRating = maxratings.AttackerRating.Points;
			var defenderRating = maxratings.DefenderRating.Points;
			var robberRating = maxratings.RobberRating.Points;
			var raidsRating = maxratings.RaidsRating.Points;

			AttackRating.Set(localizator.Localize("forms-userInfo-attackRating", attackerRating));
			DefenceRating.Set(localizator.Localize("forms-userInfo-defenceRating", defenderRating));
			RobberyRating.Set(localizator.Localize("forms-userInfo-robberyRating", robberRating));
			RaidRating.Set(localizator.Localize("forms-userInfo-raidRating", raidsRating));
		}

		/// <summary>
		/// Shared by SetCurrentUserInfo and RefreshOnNormalized, so it runs after the full refresh
		/// and on every normalized update.
		/// </summary>
		private void SetDynamicData(UserReadContext user)
		{
			// resources
			var money = user.Resources.Raw.Money;
			var titanite = user.Resources.Raw.Titanite;
			var uranium = user.Resources.Raw.Uranium;
			var moneyLimit = user.Resources.ResourcesLimit.Money;
			var titaniteLimit = user.Resources.ResourcesLimit.Titanite;
			var uraniumLimit = user.Resources.ResourcesLimit.Uranium;
			// Amounts are cut to whole numbers for display only; progress uses the exact values.
			// For example 1234.9 of 5000 shows "1234/5000" with progress about 0.247.
			Money.Set(string.Format("{0}/{1}", (int)money, (int)moneyLimit));
			Titanite.Set(string.Format("{0}/{1}", (int)titanite, (int)titaniteLimit));
			Uranium.Set(string.Format("{0}/{1}", (int)uranium, (int)uraniumLimit));
			MoneyProgress.Set((float)(money / moneyLimit));
			TitaniteProgress.Set((float)(titanite / titaniteLimit));
			UraniumProgress.Set((float)(uranium / uraniumLimit));

			// Timers are written only for boost types present now; other timer texts keep their
			// last values.
			foreach (var boost in user.ConstructionData.ResourceMiningBoosts)
			{
				switch (boost.TypeId)
				{
					case BoostTypeId.ResourcesTitanite:
						TitaniteBoostTime.Set(string.Format("{0})", boost.LeftTime.GetDateTimeString(DateFormatModes.Full, false, false)));
						break;

					case BoostTypeId.ResourcesUranium:
						UraniumBoostTime.Set(string.Format("{0})", boost.LeftTime.GetDateTimeString(DateFormatModes.Full, false, false)));
						break;

					case BoostTypeId.ResourcesMoney:
						MoneyBoostTime.Set(string.Format("{0})", boost.LeftTime.GetDateTimeString(DateFormatModes.Full, false, false)));
						break;
				}
			}

			// vip
			if (VipWrapper.VipFeatureEnabled(user) && VipStatusActive)
			{
				// Total length of the active VIP period in seconds.
				var total = (user.Vip.ActiveState.EndTime - user.Vip.ActiveState.StartTime).TotalSeconds;
				var datetimeleft = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
				// Once the period has ended, progress drops to 0 and the flag is cleared. Later
				// normalized updates then skip this block until a full refresh sets the flag
				// again.
				if (datetimeleft.TotalMilliseconds <= 0)
				{
					VipActiveProgress.Set(0);
					VipStatusActive.Set(false);
					return;
				}

				var left = datetimeleft.GetDateTimeString(DateFormatModes.Full, false, false);
					VipActiveTime.Set(left);
					// Progress is the elapsed share: a 30-day period with 6 days left gives 1 − 6
					// / 30 = 0.8.
					VipActiveProgress.Set(1 - (float)(datetimeleft.TotalSeconds / total));
			}

		}

		/// <summary>
		/// Does nothing while the app model is inactive.
		/// </summary>
		public void OnSelectAvatar()
		{
			if (!AppModel.IsActive)
			{
				return;
			}

			long userId;
			// The user is read inside a using block so it is released before the form is opened.
			using (var user = AppModel.ReadUser())
			{
				userId = user.Id;
			}

			// Avatar selection opens only when the displayed note is the local player's own.
			if (_userNote.Id == userId)
			{
				AppViewModel.Forms.Open(FormType.SelectAvatarForm);
			}
		}

		public void OnChangeName()
		{
			AppViewModel.Forms.Open(FormType.ChangeNameForm);
		}

		public void OnGoToOnMap()
		{
			// Uses the position from the last refresh whose note had one.
			AppViewModel.MainScene.OpenMap(_mapPos, GlobalMapContext.GlobalMapStates.Normal);
		}

		/// <summary>
		/// Runs an interactive Google Play sign-in; the callback stores the result in
		/// IsGooglePlayAuthenticated.
		/// </summary>
		public void OnGooglePlayLoginClick()
		{
			AppModel.Social.GooglePlay.ForceLogin(success =>
			{
				IsGooglePlayAuthenticated.Set(success);

				// Failure shows a localized message box. Success reads the user and processes
				// social achievements inside a using block.
				if(!success)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceLoginError"),DialogResult.Ok);
				}
				else
				{
					using (var user = AppModel.ReadUser())
					{
						user.Stats.ProcessSocialAchievements();
					}
				}
			});
		}

		/// <summary>
		/// Hands off to the social service's achievements display.
		/// </summary>
		public void OnGooglePlayAchievementsClick()
		{
			AppModel.Social.GooglePlay.ShowAchievements();
		}
	}
}
