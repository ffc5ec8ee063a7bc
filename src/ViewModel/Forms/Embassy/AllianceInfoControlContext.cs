/*
 * Fills an alliance summary panel with a header, the alliance city, member and emitter counts, a
 * novice note and an achievement list that switches between a short and a full view. Set picks one
 * of two paths: the user's own alliance is read at once from the user context, while a foreign one
 * is fetched by an AllianceVisitCmd whose callback fills the same properties later. Both paths end
 * in SetAllianceAchievements, which rebuilds the two backing lists and shows the short one.
 * OnAchievContainerClick swaps the lists, and the other handlers open related forms or the map for
 * the stored alliance id.
 */
namespace Assets.ViewModel.Forms.Embassy
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Model;
    using Assets.Model.Common.Localization;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Achievements;
    using Assets.Model.Gameplay.Alliances;
    using Assets.Model.Gameplay.Alliances.Commands;
    using Assets.Model.Gameplay.Alliances.Data;
    using Assets.Model.Gameplay.Static;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Forms.Alliances;
    using Assets.ViewModel.Forms.Embassy.EmbassyItems;
    using Assets.ViewModel.Forms.Ratings;
    using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using AllianceInfoContext = Assets.ViewModel.Base.Forms.Alliances.AllianceInfoContext;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Embassy.Members;

    #endregion

    public class AllianceInfoControlContext : SimpleContext
    {
        /// <summary>
        /// _fullList holds one item for every enabled achievement type, and _shortList holds at
        /// most five of them, highest level first. Both are rebuilt on every
        /// SetAllianceAchievements call.
        /// </summary>
        private readonly List<AchieveItemContext> _fullList = new List<AchieveItemContext>();
        private readonly List<AchieveItemContext> _shortList = new List<AchieveItemContext>();

        /// <summary>
        /// Id from the last Set call. The visit callback compares against it to drop stale replies,
        /// and every open handler passes it on.
        /// </summary>
        private long _currentAllainceId;
        /// <summary>
        /// True while the full achievement grid is shown. Set resets it, so each newly shown
        /// alliance starts in the short view.
        /// </summary>
        private bool _gridOpened;
        private bool _usersAlliance;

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

        public void Set(UserReadContext user, long allianceId, bool canSeeStatistics, bool canSeeDiplomacy)
        {
            // The panel counts as the user's own only when the user is in an alliance and its id
            // matches. For example, a member of alliance 7 who views alliance 9 takes the foreign
            // path.
            _usersAlliance = user.Alliance.UserInAlliance && user.Alliance.Id == allianceId;
            _currentAllainceId = allianceId;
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
            // Keeps the id that was asked for, so the callback can compare it with the id that is
            // current when the reply arrives.
            long requestedAllianceId = _currentAllainceId;
            new AllianceVisitCmd(requestedAllianceId)
                .IfOk(cmd =>
                {
                    // Ignores the reply if Set has since moved to the user's own alliance or to
                    // another id. This stops a slow reply for alliance A from overwriting a panel
                    // that now shows B.
                    if (_usersAlliance || _currentAllainceId != requestedAllianceId)
                    {
                        return;
                    }

                    AllianceVisitCmd visitCmd = (AllianceVisitCmd) cmd;
                    // Opens its own read context because the callback runs after Set has returned,
                    // and the user context given to Set is not kept.
                    using (UserReadContext userReadContext = AppModel.ReadUser())
                    {
                        AllianceInfoHeader.Set(userReadContext,
                                               visitCmd.Dto.GameData,
                                               visitCmd.Dto.Name,
                                               visitCmd.Dto.RatingLevelPos,
                                               visitCmd.Dto.RatingValue,
                                               _currentAllainceId);
                        SetAllianceAchievements(userReadContext, visitCmd.Dto.GameData.AchievementData);
                        // The null-conditional passes a null city id to AllianceCityInfo when the
                        // notes lookup yields null.
                        var note = AppModel.AllianceNotes[_currentAllainceId];
                        AllianceCityInfo.Set(note?.AllianceCityId, _currentAllainceId);
                    }

                    MembersQuantity.Set(Localizer.Instance.Localize("controls-allianceInfoControl-members",
                                                                    visitCmd.Dto.GameData.MembershipData.Members.Count));
                    EmittersCount.Set(Localizer.Instance.Localize("forms-embassy-allianceInfo-emitters",
                                                                  visitCmd.Dto.GameData.TowerData.OccupiedTowerIds.AotCount()));
                }).Execute();
        }

        private void SetOwnAllianceInfo(UserReadContext user)
        {
            AllianceWrapperReadOnly allianceData = user.Alliance;
            // The own-alliance path passes null where the foreign path passes the visit data's
            // game data. Name and rating come from the user's alliance wrapper instead.
            AllianceInfoHeader.Set(user,
                                   null,
                                   allianceData.Name,
                                   allianceData.RatingLevelPosition,
                                   allianceData.RatingValue,
                                   _currentAllainceId);
            AllianceCityInfo.Set(user.Alliance.City.Id, _currentAllainceId);
            MembersQuantity.Set(Localizer.Instance.Localize("controls-allianceInfoControl-members",
                                                            allianceData.Membership.Members.Count));
            EmittersCount.Set(Localizer.Instance.Localize("forms-embassy-allianceInfo-emitters",
                                                          allianceData.Towers.OccupiedTowerIds.AotCount()));

            // The novice note is shown only to trial members, and its text is set only in that
            // case.
            ShowNoviceInfo.Set(user.Alliance.UserIsTrial);
            if (ShowNoviceInfo)
            {
                NoviceInfoText.Set(Localizer.Instance.Localize("forms-embassyForm-noviceInformation"));
            }

            SetAllianceAchievements(user, allianceData.Achievement);
        }

        private void SetAllianceAchievements(UserReadContext user, AllianceAchievementData achievementData)
        {
            _fullList.Clear();
            _shortList.Clear();

            // Walks the static achievement types in their static order and skips null entries and
            // ids in the disabled list. The full list therefore follows the static data's order.
            foreach (
                AllianceAchievementType achievementType in StaticData.Current.AllianceData.AchievementTypes.Where(
                    t => t != null && !IsAchievemntDisabled((int)t.TypeId)))
            {
                var achievementContext = new AchieveItemContext();
                // A type the alliance has no record for still gets an item, built from a blank
                // achievement that carries only the type id. This way every enabled type is
                // listed.
                AllianceAchievement achievement = achievementData.Achievements.FirstOrDefault(a => a.TypeId == achievementType.TypeId);
                if (achievement == null)
                {
                    achievement = new AllianceAchievement {TypeId = achievementType.TypeId};
                }

                achievementContext.Set(user, achievement, _currentAllainceId);
                _fullList.Add(achievementContext);
            }

            // The short list starts as a copy of the full list sorted by level, highest first. For
            // example, levels 2,5,0,3,1,4 sort to 5,4,3,2,1,0, and the trim below keeps 5,4,3,2,1.
            // List.Sort is not stable, so items with equal levels may come out in any order.
            _shortList.AddRange(_fullList);
            _shortList.Sort(SortAlliances);
            // Removes items from the end down to index 5, which leaves indices 0 to 4. With five
            // items or fewer the loop body never runs.
            for (int i = _shortList.Count - 1; i >= 5; i--)
            {
                _shortList.RemoveAt(i);
            }

            _shortList.TrimExcess();

            SetShortView();
        }

        private void SetShortView()
        {
            Achievements.Set(_shortList);
        }

        /// <summary>
        /// Toggles between the short and full lists. The button text always names what the next
        /// click will do.
        /// </summary>
        public void OnAchievContainerClick()
        {
            if (_gridOpened)
            {
                SetShortView();
                _gridOpened = false;
                ShowAchButtonText.SetLocalizedValue("controls-allianceInfoControl-showAll");
            }
            else
            {
                Achievements.Set(_fullList);
                _gridOpened = true;
                ShowAchButtonText.SetLocalizedValue("controls-allianceInfoControl-hide");
            }
        }

        public void OnInfoOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceInfoForm, new AllianceInfoContext.State{AllianceId=_currentAllainceId});
        }

        public void OnMembersOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceMembersForm, new AllianceMembersContext.State {AllianceId = _currentAllainceId});
        }

        public void OnStatisticsOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceStatiscticsForm);
        }

        public void OnEmittersOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceEmittersForm, new AllianceEmittersContext.State{AllianceId=_currentAllainceId});
        }

        /// <summary>
        /// Opens the map in build mode only after the checks below pass. It returns silently if the
        /// user has no alliance, already has a city, or the creation time is unknown. It shows a
        /// message if the alliance is too young or has too few members.
        /// </summary>
        public void OnBuildAllianceCityClick()
        {
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                if (!user.Alliance.HasAlliance || user.Alliance.City.HasAllianceCity || !user.Alliance.CreationTime.HasValue)
                {
                    return;
                }

                // The age is measured in fractional days. For example, with a minimum of 7 days,
                // an alliance created 6.5 days ago gives 6.5 < 7 and shows the alert.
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
            // Reached only after every check has passed, and only after the read context has been
            // disposed.
            AppViewModel.MainScene.OpenMap(Controls.MainScene.Map.GlobalMapContext.AllianceCityStates.Build);
        }

        /// <summary>
        /// Comparer that sorts by level, highest first. It returns the sign of c2 minus c1, so c1
        /// at level 2 and c2 at level 5 gives +1 and c2 sorts first. Math.Sign limits the result to
        /// -1, 0 or 1.
        /// </summary>
        private int SortAlliances(AchieveItemContext c1, AchieveItemContext c2)
        {
            return Math.Sign(c2.Level.Value - c1.Level.Value);
        }

        private bool IsAchievemntDisabled(int aTypeId)
        {
            // A null disabled list means that no type is disabled.
            int[] vals = StaticData.Current.AllianceData.DisabledAchievementTypes;

            return vals != null && vals.Contains(aTypeId);
        }
    }
}
