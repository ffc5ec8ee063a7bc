/*
 * Builds the embassy's alliance info panel, either for the player's own alliance or for a foreign
 * one. Set is the entry point: own-alliance data comes straight from the local user model, while a
 * foreign alliance is fetched with a visit command that blocks the UI until it finishes. Both
 * paths end in SetAllianceAchievements, which fills a full list and a top-five short list.
 * OnAchievContainerClick swaps between the two lists. The On* handlers open related forms or the
 * map for the current alliance id, which Set must have stored first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.Alliances;

namespace Assets.ViewModel.Base.Forms.Embassy
{
    public class AllianceInfoControlContext : SimpleContext
    {
        /// <summary>
        /// Bound collection shown in the UI; it holds either _shortList or _fullList, depending on
        /// _gridOpened.
        /// </summary>
        public readonly Collection<AchieveItemContext> Achievements = new Collection<AchieveItemContext>();
        public readonly AllianceInfoHeaderContext AllianceInfoHeader = new AllianceInfoHeaderContext();
        public readonly StringProperty MembersQuantity = new StringProperty();
        public readonly StringProperty ShowAchButtonText = new StringProperty();
        public readonly StringProperty EmittersCount = new StringProperty();
        public readonly StringProperty NoviceInfoText = new StringProperty();
        public readonly BoolProperty ShowStatistics = new BoolProperty();
        public readonly BoolProperty ShowDiplomacy = new BoolProperty();
        public readonly BoolProperty ShowNoviceInfo = new BoolProperty();

        public readonly AllianceCityShortInfoContext AllianceCityInfo = new AllianceCityShortInfoContext();
        public readonly BoolProperty CanBuildAllianceCity = new BoolProperty();

        /// <summary>
        /// One entry per enabled achievement type, in static-data order; rebuilt on every
        /// SetAllianceAchievements call.
        /// </summary>
        private readonly List<AchieveItemContext> _fullList = new List<AchieveItemContext>();
        /// <summary>
        /// Copy of _fullList sorted by level, highest first, and cut to five entries.
        /// </summary>
        private readonly List<AchieveItemContext> _shortList = new List<AchieveItemContext>();
        private long _currentAllainceId;
        /// <summary>
        /// True while the full achievement grid is shown; it drives the toggle in
        /// OnAchievContainerClick.
        /// </summary>
        private bool _gridOpened;
        private bool _usersAlliance;

        public void Set(UserReadContext user, long allianceId, bool canSeeStatistics, bool canSeeDiplomacy)
        {
            // The alliance counts as the player's own only if the player is in an alliance and its
            // id matches.
            _usersAlliance = user.Alliance.HasAlliance && user.Alliance.Id == allianceId;
            _currentAllainceId = allianceId;
            // Reset to collapsed, because SetAllianceAchievements always publishes the short list
            // and the button text below must match it.
            _gridOpened = false;
            ShowAchButtonText.SetLocalizedValue("controls-allianceInfoControl-showAll");
            ShowStatistics.Set(canSeeStatistics);
            ShowDiplomacy.Set(canSeeDiplomacy);
            if (_usersAlliance)
            {
                SetOwnAllianceInfo(user);
            }
            else
            {
                SetForeignAllianceInfo();
            }
        }

        private void SetForeignAllianceInfo()
        {
            // The UI stays blocked from start to finish of the command; the fields are filled only
            // when the command succeeds.
            new AllianceVisitCmd(_currentAllainceId)
                .IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .IfOk(cmd =>
                    {
                        var c = (AllianceVisitCmd)cmd;
                        using (var user = AppModel.ReadUser())
                        {
                            AllianceInfoHeader.Set(user, c.Dto.GameData, c.Dto.Name, c.Dto.RatingLevelPos,
                                c.Dto.RatingValue, _currentAllainceId);
                            SetAllianceAchievements(user, c.Dto.GameData.AchievementData);
                            // The alliance note may be absent from the cache, in which case a null
                            // city id is passed on.
                            AllianceNote note = AppModel.AllianceNotes[_currentAllainceId];
                            AllianceCityInfo.Set(note?.AllianceCityId, _currentAllainceId);
                        }
                        MembersQuantity.Set(c.Dto.GameData.MembershipData.Members.Count);
                        EmittersCount.SetLocalizedValue("forms-embassy-allianceInfo-emitters", c.Dto.GameData.TowerData.OccupiedTowerIds.Count);
                    })
                .Execute();
        }

        private void SetOwnAllianceInfo(UserReadContext user)
        {
            AllianceWrapperReadOnly alliance = user.Alliance;
            // The own-alliance header gets null game data and uses the values held locally in the
            // user model instead.
            AllianceInfoHeader.Set(user, null,alliance.Name, alliance.RatingLevelPosition, alliance.RatingValue,_currentAllainceId);
            AllianceCityInfo.Set(user.Alliance.City.Id, _currentAllainceId);
            MembersQuantity.Set(alliance.Membership.Members.Count);
            ReadOnlyCollection<long> towers = alliance.Towers.OccupiedTowerIds;
            // A null tower list is shown as zero emitters.
            EmittersCount.SetLocalizedValue("forms-embassy-allianceInfo-emitters", towers?.Count??0);
            ShowNoviceInfo.Set(user.Alliance.UserIsTrial);
            if (ShowNoviceInfo)
            {
                NoviceInfoText.SetLocalizedValue("forms-embassyForm-noviceInformation");
            }
            SetAllianceAchievements(user, alliance.Achievement);
        }

        private void SetAllianceAchievements(UserReadContext user, AllianceAchievementData achievementData)
        {
            _fullList.Clear();
            _shortList.Clear();
            // Null entries and types listed as disabled in static data are skipped.
            foreach (AllianceAchievementType achievementType in StaticData.Current.AllianceData.AchievementTypes.Where(t => t != null && !IsAchievemntDisabled(t.TypeId)))
            {
                AchieveItemContext aic = new AchieveItemContext();
                // An alliance that has not earned an achievement still gets a level-0 placeholder,
                // so every enabled type is shown.
                AllianceAchievement achiev = achievementData.Achievements.FirstOrDefault(a => a.TypeId == achievementType.TypeId)
                            ?? new AllianceAchievement { Level = 0, TypeId = achievementType.TypeId, Value = 0 };
                aic.Set(user, achiev, _currentAllainceId);
                _fullList.Add(aic);
            }

            _shortList.AddRange(_fullList);
            _shortList.Sort(SortAlliances);
            // Keeps the first five entries, which are the highest levels after sorting; for
            // example, with 8 entries it removes indices 7, 6 and 5, and with 5 or fewer it
            // removes nothing.
            for (int i = _shortList.Count - 1; i >= 5; i--) _shortList.RemoveAt(i);
            _shortList.TrimExcess();
            Achievements.Set(_shortList);
        }

        public void OnAchievContainerClick()
        {
            // The collection is picked from the state before the flip: when collapsed it shows the
            // full list with the "hide" text, and the next click restores the short list.
            Achievements.Set(!_gridOpened ? _fullList : _shortList);
            ShowAchButtonText.SetLocalizedValue(!_gridOpened ? "controls-allianceInfoControl-hide" : "controls-allianceInfoControl-showAll");
            _gridOpened = !_gridOpened;
        }

        public void OnInfoOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceInfoForm, new AllianceInfoContext.State { AllianceId = _currentAllainceId });
        }

        public void OnMembersOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceMembersForm, new Members.AllianceMembersContext.State { AllianceId = _currentAllainceId });
        }

        public void OnStatisticsOpen ()
		{
			AppViewModel.Forms.Open (FormType.AllianceStatiscticsForm);
		}
        
        public void OnEmittersOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceEmittersForm, new AllianceEmittersContext.State {AllianceId = _currentAllainceId});
        }

        public void OnBuildAllianceCityClick()
        {
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                // The click does nothing, with no message, when the player has no alliance, the
                // alliance already has a city, or the creation time is unknown.
                if (!user.Alliance.HasAlliance || user.Alliance.City.HasAllianceCity || !user.Alliance.CreationTime.HasValue)
                {
                    return;
                }

                // The age check uses fractional days: an alliance created 3.5 days ago with a
                // minimum of 7 gets the alert.
                if ((AppModel.ServerTime.UtcNow - user.Alliance.CreationTime.Value).TotalDays <
                    StaticData.Current.AllianceCityData.MinimalAllianceAgeDays)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-embassy-allianceCity-buildAlert",
                            StaticData.Current.AllianceCityData.MinimalAllianceAgeDays));
                    return;
                }

                if (user.Alliance.Membership.Members.Count < StaticData.Current.AllianceCityData.MemberRequiredCount)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-embassy-allianceCity-memberDeficiency",
                            StaticData.Current.AllianceCityData.MemberRequiredCount));
                    return;
                }
            }
            // This runs only after every check has passed, and after the user read context has
            // been disposed.
            AppViewModel.MainScene.OpenMap(Controls.MainScene.Map.GlobalMapContext.AllianceCityStates.Build);
        }

        private static int SortAlliances(AchieveItemContext c1, AchieveItemContext c2)
        {
            // Higher levels sort first; the sign keeps the result at -1, 0 or 1. List.Sort is not
            // stable, so the order among equal levels is not fixed.
            return Math.Sign(c2.Level.Value - c1.Level.Value);
        }

        private static bool IsAchievemntDisabled(int aTypeId)
        {
            // A null array means no type is disabled.
            int[] disabledTypeIds = StaticData.Current.AllianceData.DisabledAchievementTypes;
            return disabledTypeIds != null && disabledTypeIds.Contains(aTypeId);
        }
    }
}
