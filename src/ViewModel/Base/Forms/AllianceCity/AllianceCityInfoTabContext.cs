using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Cities;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityInfoTabContext : RefreshableContext
    {
        private bool _isWorkingOnNormalize;

        public readonly StringProperty Name = new StringProperty();   
        public readonly IntProperty AllianceCashCount = new IntProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsMaxLevel = new BoolProperty();
        public readonly IntProperty MaxLevel = new IntProperty();
        public readonly IntProperty ImageIndex = new IntProperty();
        public readonly StringProperty DomeLeftTime = new StringProperty();
        public readonly ContextList<AllianceCityLevelBorderListItemContext> LevelBorders = new ContextList<AllianceCityLevelBorderListItemContext>();

        public readonly BoolProperty HasPermissions = new BoolProperty();
        public readonly IntProperty RequiredAllianceCash = new IntProperty();
        public readonly BoolProperty IsRequiredAllianceCashDone = new BoolProperty();
        public readonly IntProperty MinRatingPlace = new IntProperty();
        public readonly BoolProperty IsMinRatingPlaceDone = new BoolProperty();
        public readonly IntProperty RequiredEmittersCount = new IntProperty();
        public readonly IntProperty RequiredEmittersLevel = new IntProperty();
        public readonly BoolProperty IsRequiredEmitterLevelMax = new BoolProperty();
        public readonly BoolProperty IsRequiredEmittersCountDone = new BoolProperty();
        public readonly IntProperty RequiredEnemyCityReduceLevel = new IntProperty();
        public readonly BoolProperty IsRequiredEnemyCityReduceLevelDone = new BoolProperty();
        public readonly StringProperty LevelUpTime = new StringProperty();
        public readonly FloatProperty LeftTime = new FloatProperty();
        public readonly FloatProperty StartValue = new FloatProperty();
        public readonly StringProperty DevelopTime = new StringProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly IntProperty ResourcesReturnPercent = new IntProperty();
        
        public readonly ContextList<AllianceCityTechnologyBonusItemContext> TechnologiesBonuses = new ContextList<AllianceCityTechnologyBonusItemContext>();
        public readonly IntProperty InfluenceBonus = new IntProperty();
        public readonly IntProperty CityInfluenceBonus = new IntProperty();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void Initialize(UserReadContext user)
        {
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAllianceCity, 0);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Reset before the early return below, so a city with no creation time is treated as
            // not subscribed to normalization.
            _isWorkingOnNormalize = false;
            Subscriber.Enable(user.Alliance.City.OnChanged);
            Subscriber.Enable(user.Alliance.City.Buyable.OnChanged);

            TimeSpan allianceCityProtectionLeftTime;

            if (user.Alliance.City.TimeCreated == null)
            {
                Log.Error("AllianceCity creation time is null");
                return;
            }

            // Protection ends a fixed number of hours after creation. For example, created 10:00
            // with a 24 hour period and now 20:00 of the same day, 14 hours remain; a negative
            // span means the dome is gone.
            allianceCityProtectionLeftTime = user.Alliance.City.TimeCreated.Value.AddHours(StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours) - user.Normalization.Time;

            // Per-tick refresh is only wanted while the protection dome is counting down or an
            // upgrade is running; otherwise the timers are static and no normalization
            // subscription is made.
            if (allianceCityProtectionLeftTime.Ticks > 0 || user.Alliance.City.IsAllianceCityUpgrading)
            {
                Subscriber.EnableOnNormalized(user);
                _isWorkingOnNormalize = true;
            }

            LoadOccupiedTowersIfNeeded(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetDynamicNewInfo(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            AllianceCityWrapperReadonly allianceCity = user.Alliance.City;

            if (!user.Alliance.City.HasAllianceCity)
            {
                Log.Error("User doesn't have alliance or user's alliance doesn't have alliance city");
                return;
            }

            var allianceNote = AppModel.AllianceNotes[user.Alliance.Id];
            if (allianceNote != null)
            {
                AllianceEmblem.Set(allianceNote.Logo, user.Alliance.Id, user.Alliance.Name);
            }

            var allianceCityData = StaticData.Current.AllianceCityData;
            // Levels appear to run from 1 up to the number of level infos, so the city is at max
            // when its level equals that count.
            bool isMaxLevel = allianceCity.Level == allianceCityData.CityLevelInfos.Count;
            List<int> downgradeLevels = allianceCityData.DowngradeLevels;

            Name.Set(allianceCity.Name);

            Level.Set(allianceCity.Level);
            MaxLevel.Set(allianceCityData.CityLevelInfos.Count);
            IsMaxLevel.Set(isMaxLevel);
            AllianceCashCount.Set((int)allianceCity.Resources.Cash);
            MapPos.Set(LocationsHelper.GetMapPosString(allianceCity.MapPos));
            Description.SetLocalizedValue("forms-allianceCityInfo-description",
                allianceCity.Level,
                allianceCityData.CityLevelInfos.Count,
                downgradeLevels[0],
                downgradeLevels.Count > 1 ? downgradeLevels[1] : allianceCityData.CityLevelInfos.Count,
                allianceCity.HighestLevel);

            HasPermissions.Set(user.Alliance.City.HasCityPermissions());

            ImageIndex.Set(allianceCityData.GetCityStateByLevel(allianceCity.Level));

            InfluenceBonus.Set((int)allianceCity.Technology.GetTechnInfluencePercents());
            CityInfluenceBonus.Set(allianceCity.GetCityInfluenceBonus());

            // Order matters only loosely: requirements and timers are filled before
            // ResubscribeIfNeeded, which may mark the context dirty and trigger another refresh.
            SetProgressInitValues(user);
            SetRequirementsState(user);
            SetDynamicNewInfo(user);
            SetTechnologiesBonusesList(user);
            FillBorders(user);
            ResubscribeIfNeeded(user);
        }

        private void ResubscribeIfNeeded(UserReadContext user)
        {
            bool stateNeedUpdate;

            // Same protection window as in Subscribe, but a missing creation time counts as no
            // protection instead of logging an error.
            stateNeedUpdate = user.Alliance.City.TimeCreated != null && (user.Alliance.City.TimeCreated.Value.AddHours(StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours) - user.Normalization.Time).TotalMilliseconds > 0;

            // The XOR is true only when the current subscription disagrees with what the state now
            // needs: subscribed to normalization ticks but protection and upgrade are over, or not
            // subscribed but one of them has started. Only then is the context resubscribed.
            if (_isWorkingOnNormalize ^ (user.Alliance.City.IsAllianceCityUpgrading || stateNeedUpdate))
            {
                MarkAsDirtyAndResubscribe();
            }
           
        }

        protected void FillBorders(UserReadContext user)
        {
            IEnumerable<AllianceCityLevelBorderListItemContext.State> states = StaticData.Current.AllianceCityData.DowngradeLevels.Select(i => new AllianceCityLevelBorderListItemContext.State
            {
                Level = i,
                IsChecked = i <= user.Alliance.City.Level
            });

            LevelBorders.Set(states);
        }

        private void LoadOccupiedTowersIfNeeded(UserReadContext user)
        {
            var occupiedTowerIds = user.Alliance.Towers.OccupiedTowerIds;
            if (occupiedTowerIds == null || occupiedTowerIds.Count == 0) return;

            // Only towers whose locations are not yet known locally are requested; the command
            // still runs when every tower is already loaded, with an empty id list.
            List<long> idsToLoad = occupiedTowerIds.Where(towerId => user.Locations[towerId] == null).ToList();

            new GetOwnLocationsCmd(idsToLoad).Execute();
        }

        private void SetTechnologiesBonusesList(UserReadContext user)
        {
            // A level 0 city shows no technology bonuses even if technologies have levels.
            if (user.Alliance.City.Level == 0)
            {
                TechnologiesBonuses.Clear();
                return;
            }

            TechnologiesBonuses.GetSetter(user.Alliance.City.Technology.Technologies.Where(technology => technology.Level > 0).Select(technology => technology.TypeId)).Set<AllianceCityTechnologyBonusItemContext>(user);
        }

        private void SetRequirementsState(UserReadContext user)
        {
            var allianceCityData = StaticData.Current.AllianceCityData;
            var allianceCity = user.Alliance.City;
            var levelInfo = allianceCityData.GetCityLevelInfo(allianceCity.Level + 1);
            
            // No info for the next level means the city is at max level, so every requirement is
            // shown as zero and not done.
            if (levelInfo == null)
            {
                RequiredAllianceCash.Set(0);
                IsRequiredAllianceCashDone.Set(false);
                RequiredEmittersCount.Set(0);
                RequiredEmittersLevel.Set(0);
                IsRequiredEmitterLevelMax.Set(false);
                IsRequiredEmittersCountDone.Set(false);
                RequiredEnemyCityReduceLevel.Set(0);
                IsRequiredEnemyCityReduceLevelDone.Set(false);
                LevelUpTime.Set(string.Empty);
                ResourcesReturnPercent.Set(0);

                return;
            }

            bool isAllianceCityUpgrading = user.Alliance.City.IsAllianceCityUpgrading;
            int highestAllianceCityLevel = allianceCity.HighestLevel;
            // While an upgrade is in progress every requirement is shown as done, since it was
            // already met to start the upgrade.
            bool isAllianceMoneyDone = isAllianceCityUpgrading || allianceCity.Resources.Cash >= levelInfo.UpgradePriceCash;
            bool isEmittersDone = isAllianceCityUpgrading || user.Alliance.City.Buyable.MissingEmittersCount == 0;
            // Only the first entry of RequiredDowngrades is used; with an empty dictionary
            // FirstOrDefault yields a default key of 0, which means no downgrade is required.
            int requiredDowngrade = levelInfo.RequiredDowngrades != null ? levelInfo.RequiredDowngrades.FirstOrDefault().Key : 0;
            // The enemy downgrade requirement applies only when pushing past the highest level
            // ever reached; re-climbing to an earlier level skips it.
            bool isEnemyDowngradesDone = isAllianceCityUpgrading || allianceCity.Level < highestAllianceCityLevel || requiredDowngrade == 0 || user.Alliance.City.EnemyDowngrades.Any(pair => pair.Key >= requiredDowngrade);
            int rank = levelInfo.RequiredAllianceRank ?? 0;
            bool isMinPlaceDone = isAllianceCityUpgrading || GetIfMinPlaceDone(user);
            bool isResourceReturnAllowed = isAllianceMoneyDone && isEnemyDowngradesDone && isEmittersDone && isMinPlaceDone;

            RequiredAllianceCash.Set((int)levelInfo.UpgradePriceCash);
            IsRequiredAllianceCashDone.Set(isAllianceMoneyDone);
            RequiredEmittersCount.Set(levelInfo.RequiredEmittersCount ?? 0);
            RequiredEmittersLevel.Set(levelInfo.RequiredEmittersMinLevel ?? 0);
            // The null check keeps a missing emitter level from ever matching a null maximum.
            IsRequiredEmitterLevelMax.Set(levelInfo.RequiredEmittersMinLevel == StaticData.Current.TowerData.MaximumTowerLevel && levelInfo.RequiredEmittersMinLevel != null);
            IsRequiredEmittersCountDone.Set(isEmittersDone);
            RequiredEnemyCityReduceLevel.Set(requiredDowngrade);
            IsRequiredEnemyCityReduceLevelDone.Set(isEnemyDowngradesDone);
            MinRatingPlace.Set(rank);
            IsMinRatingPlaceDone.Set(isMinPlaceDone);

            LevelUpTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromHours(levelInfo.UpgradeTimeHrs), DateFormatModes.Full, false, false, false, false));
            // Return percent is shown only when all upgrade requirements are met. For example, a
            // coefficient of 0.25 displays 25.
            ResourcesReturnPercent.Set(!isResourceReturnAllowed ? 0 :
                (int) (StaticData.Current.AllianceCityData.DowngradeWhenUpgradeReturnResourcesCoeff*100));
        }

        private void SetProgressInitValues(UserReadContext user)
        {
            if (user.Alliance.City.UpgradeFinishTime == null || user.Alliance.City.UpgradeStartTime == null)
            {
                LeftTime.Set(0);
                StartValue.Set(0);
                return;
            }
                    
            // Can be negative if the finish time has already passed before the next refresh.
            TimeSpan leftTime = user.Alliance.City.UpgradeFinishTime.Value - user.Normalization.Time;
            
            LeftTime.Set((float)leftTime.TotalSeconds);
            StartValue.Set((float)user.Alliance.City.Progress);
        }
        
        private void SetDynamicNewInfo(UserReadContext user)
        {
            SetDomeState(user);
            SetCityUpgradeState(user);
        }

        private void SetDomeState(UserReadContext user)
        {
            TimeSpan leftTime = user.Alliance.City.TimeCreated == null ? TimeSpan.Zero : user.Alliance.City.TimeCreated.Value.AddHours(StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours) - user.Normalization.Time;
            DomeLeftTime.Set(leftTime.TotalMilliseconds <= 0 ? string.Empty : FormatHelper.GetDateTimeString(leftTime, DateFormatModes.ThreeValues, false, false, false, false));
        }

        private void SetCityUpgradeState(UserReadContext user)
        {
            // An upgrade whose finish time is already past shows no timer or boost price, even if
            // the upgrading flag is still set.
            if ( !user.Alliance.City.IsAllianceCityUpgrading || user.Alliance.City.UpgradeFinishTime == null || user.Alliance.City.UpgradeFinishTime < user.Normalization.Time )
            {
                DevelopTime.Set(string.Empty);
                BoostCost.Set(0);
                return;
            }

            TimeSpan developTime = TimeSpan.FromTicks((user.Alliance.City.UpgradeFinishTime.Value - user.Normalization.Time).Ticks);

            DevelopTime.Set(FormatHelper.GetDateTimeString(developTime, DateFormatModes.ThreeValues, false, false, false, false));
            BoostCost.Set((int)user.Shop.GetInstantAllianceCityPrice(user.Alliance.City.UpgradeFinishTime.Value).GoldMoney);
        }

        private void ExecuteBoost()
        {
            var cmd = new BoostCityUpgradeCmd();
            cmd
                .IfFinished(MarkAsDirtyAndResubscribe)
                .Execute();
        }

        #region Actions

        private static bool CheckOnAllianceDissolution(UserReadContext user)
        {
            if (!user.Alliance.HasAlliance || !user.Alliance.DeletionInProgress) return false;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("globalMap-allianceCity-dissolution-controlAlert"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            return true;
        }

        private static bool CheckOnTrial(UserReadContext user)
        {
            if (!user.Alliance.UserIsTrial) return false;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("alerts-allianceCity-userIsTrial"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            return true;
        }

        private bool GetIfMinPlaceDone(UserReadContext user)
        {
            var allianceCityData = StaticData.Current.AllianceCityData;
            var allianceCity = user.Alliance.City;
            // Unlike SetRequirementsState, there is no null check on levelInfo here, so this must
            // only run when a next level exists.
            var levelInfo = allianceCityData.GetCityLevelInfo(allianceCity.Level + 1);
            int rank = levelInfo.RequiredAllianceRank ?? 0;

            // RatingLevelPosition is zero-based and -1 means unranked. For example, position 2 is
            // place 3, which satisfies a required rank of 3 but not 2; a rank of 0 means no
            // requirement.
            return rank == 0 || (user.Alliance.RatingLevelPosition != -1
                && !(user.Alliance.RatingLevelPosition + 1 > rank));          
        }

        public void OnChangeName()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // The user context is released before the popup opens; the checks only need the
                // snapshot.
                if (CheckOnAllianceDissolution(user) || CheckOnTrial(user)) return;
            }

            AppViewModel.Popups.Open(PopupType.ChangeAllianceCityNamePopup, null);
        }

        public void OnGetMoreCash()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) || CheckOnTrial(user)) return;

                AllianceResources missingResources = user.Alliance.City.Buyable.MissingResources;
                bool userHasEnoughAllianceMoney = missingResources == null || missingResources.Cash <= 0;

                if (userHasEnoughAllianceMoney)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-allianceCityInfo-enoughAllianceCash"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                }
                else
                {
                    AppViewModel.Popups.Open(PopupType.PurchaseAllianceCashPopup, new PurchaseAllianceCashPopupContext.State { CanUpgrade = false });
                }
            }
        }

        public void OnUpgrade()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) || CheckOnTrial(user)) return;

                var buyable = user.Alliance.City.Buyable;

                // Missing technologies block the upgrade here although they are not shown among
                // the requirements on this tab.
                if ((buyable.MissingDowngrades != null && buyable.MissingDowngrades.Count > 0)
                  || buyable.MissingEmittersCount > 0
                  || (buyable.MissingTechnologies != null && buyable.MissingTechnologies.Count > 0)
                  || !GetIfMinPlaceDone(user))
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceCityInfo-requirementsAreNotDone"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                    return;
                }

                AllianceResources missingResources = buyable.MissingResources;
                bool userHasEnoughAllianceMoney = missingResources == null || missingResources.Cash <= 0;

                if (!userHasEnoughAllianceMoney)
                {
                    // Missing cash is checked after the other requirements, so the purchase popup
                    // is offered only when cash is the sole thing lacking.
                    AppViewModel.Popups.Open(PopupType.PurchaseAllianceCashPopup, new PurchaseAllianceCashPopupContext.State { CanUpgrade = AllianceCityHelper.GetIfCanUpgrade(user) });
                    return;
                }

                var cmd = new UpgradeCityCmd();
                cmd
                    .IfFinished(MarkAsDirtyAndResubscribe)
                    .Execute();
            }
        }

        public void OnBoostClick()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) || CheckOnTrial(user)) return;

                if (user.Alliance.City.IsAllianceCityUpgrading)
                {
                    // Value is read without a null check; the upgrading flag is relied on to imply
                    // a finish time.
                    DateTime finish = user.Alliance.City.UpgradeFinishTime.Value;
                    Resources price = user.Shop.GetInstantAllianceCityPrice(finish);

                    var state = new MiniBankPurchaseConfirmationContext.State(price, ExecuteBoost, null, null, finish, null);
                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, state);
                    return;
                }
            }

            // Reached when no upgrade is running, so the tab is refreshed to reflect the changed
            // state instead of offering a boost.
            MarkAsDirtyAndResubscribe();
        }

        public void OnSendTroops()
        {
            long locationId;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Alliance.City.Id == null)
                {
                    Log.Error("LocationId is null");
                    return;
                }

                // The city id is negated to form the location id passed to the send troops flow.
                locationId = -user.Alliance.City.Id.Value;
            }

            LocationsHelper.Send(locationId, TroopsFilterCategories.ThisUserAll, TroopsOrderId.Reinforcement);
        }

        public void OnMoveCity()
        {
            AppViewModel.MainScene.OpenMap(GlobalMapContext.AllianceCityStates.Replace);
        }

        #endregion
    }
}
