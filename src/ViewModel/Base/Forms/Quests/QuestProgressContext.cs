/*
 * Keeps a quest row's progress fraction, seconds left, caption and visibility in step with the
 * user's quest state, and offers a boost context for the object the quest waits on. Set stores the
 * quest reference, clears the remembered scene object, troops order and ability, and calls
 * MarkAsDirtyAndResubscribe. UpdateProgress takes the first completion kind present and derives
 * required and done counts from it. For targets of one or fewer it reads timed construction
 * progress instead, and it records the object involved in a reference field. Refresh then builds
 * the boost context from whichever reference was recorded. RefreshOnNormalized updates only the
 * caption and visibility, and turns its own updates off once the row is hidden.
 */
using System;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Sectors;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Common;

namespace Assets.ViewModel.Base.Forms.Quests
{
    public class QuestProgressContext : RefreshableContext
    {
        /// <summary>
        /// Completion fraction; for example, 3 done of 4 gives 0.75. It is written only by Refresh,
        /// not by the normalized refresh.
        /// </summary>
        public readonly FloatProperty ProgressValue = new FloatProperty();
        /// <summary>
        /// Seconds left on the timed construction, or 0 when there is none. It is also written only
        /// by Refresh.
        /// </summary>
        public readonly FloatProperty LeftSeconds = new FloatProperty();
        public readonly StringProperty Title = new StringProperty();
        /// <summary>
        /// When this turns false, RefreshOnNormalized stops the normalized updates.
        /// </summary>
        public readonly BoolProperty Visibility = new BoolProperty();

        /// <summary>
        /// Quest being shown. While it is null, Subscribe and both refreshes return early.
        /// </summary>
        private UserRef<QuestState> _questStateRef;
        /// <summary>
        /// Object the quest waits on, kept between refreshes and read by GetBoostContext together
        /// with the troops-order and ability references.
        /// </summary>
        private UserRef<SceneObject> _requiredSoRef;
        private UserRef<TroopsOrder> _requiredTroopOrderRef;
        private UserRef<Ability> _requiredAbilityRef;
        /// <summary>
        /// Required count from the latest UpdateProgress, passed on to the boost context.
        /// </summary>
        private int _requiredObjectsAmount;

        /// <summary>
        /// Boost option for the required object, or null when no object was recorded.
        /// </summary>
        public readonly VariableContext<QuestBoostBaseContext> ProgressBoost = new VariableContext<QuestBoostBaseContext>(null);

        /// <summary>
        /// The resets must come before resubscribing. UpdateProgress only overwrites these
        /// references and never clears them, so without the resets a quest that records none would
        /// keep the previous quest's boost target.
        /// </summary>
        public void Set(UserRef<QuestState> questStateRef)
        {
            _questStateRef = questStateRef;

            _requiredSoRef.Reset();
            _requiredAbilityRef.Reset();
            _requiredTroopOrderRef.Reset();

            MarkAsDirtyAndResubscribe();
        }

        /// <summary>
        /// Nothing is subscribed while the app model is inactive or no quest is set. Normalized
        /// updates are turned on only for unfinished quests, and unit state changes are watched
        /// only when the quest has a dynamic-mine completion.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            if (!AppModel.IsActive || _questStateRef.IsNull) return;

            var questState = _questStateRef.Get(user);
            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
            if (questState.StateId != QuestStateId.Completed)
                Subscriber.EnableOnNormalized();

            if (user.Quests.GetCompletionByDynamicMine(questState) != null)
                Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        /// <summary>
        /// Passes false, so ProgressValue and LeftSeconds keep the values Refresh set while Title
        /// and Visibility are recomputed.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_questStateRef.IsNull) return;
            UpdateProgress(user, _questStateRef.Get(user), out _requiredObjectsAmount, false);
            if (!Visibility.Value) Subscriber.DisableOnNormalized();
        }

        /// <summary>
        /// UpdateProgress must run before GetBoostContext, because it sets the reference fields and
        /// the required count that the boost context is built from.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (_questStateRef.IsNull)
                return;

            var questState = _questStateRef.Get(user);
            UpdateProgress(user, questState, out _requiredObjectsAmount, true);

            ProgressBoost.SetValue(GetBoostContext(_questStateRef, _requiredObjectsAmount));
        }

        /// <summary>
        /// Required is the tutorial quest count from static data, or 0 when that count is absent;
        /// done is the number of tutorial quests the user has completed.
        /// </summary>
        private static void GetFinalTutorialQuestInfo(UserReadContext user, out int requiredAmount, out int doneAmount)
        {
            requiredAmount = StaticData.Current.QuestData.TutotialQuestsCount ?? 0;
            doneAmount = user.Quests.GetCompletedTutorialQuestsAmount();
        }

        /// <summary>
        /// Unlike the troops and stats variants, the done count here is not clamped to the required
        /// count.
        /// </summary>
        private static void GetBuildingProgressInfo(UserReadContext user, QuestCompletionByBuilding byBuilding, out int requiredAmount, out int doneAmount, SceneObject so)
        {
            requiredAmount = byBuilding.CountRequired;
            // A negative CountBuilt is taken to mean no server count, and buildings of that type
            // and level are counted in the sector instead. Otherwise the stored count is shown.
            doneAmount = (byBuilding.CountBuilt < 0 && so != null) ? user.Sector.GetBuildings(so.TypeId, byBuilding.Level).Count() : byBuilding.CountBuilt;
        }

        /// <summary>
        /// Both counts are cast to int, and the done count is clamped to the range 0 to required.
        /// For example, 7 built of 5 required shows 5.
        /// </summary>
        private static void GetTroopsProgressInfo(QuestCompletionByTroops completionByTroops, out int requiredAmount, out int doneAmount)
        {
            requiredAmount = (int)completionByTroops.CountRequired;
            doneAmount = GetBuildAmount((int) completionByTroops.CountBuilt, requiredAmount);
        }

        /// <summary>
        /// Done is the user's current stat value clamped to the required value; for example, a stat
        /// of 12 with 10 required gives 10.
        /// </summary>
        private static void GetStatsProgressInfo(UserReadContext user, QuestCompletionByStats completionbyStats, out int requiredAmount, out int doneAmount)
        {
            var currentValue = (int)user.Stats.GetValue(completionbyStats.StatsTypeId);
            doneAmount = GetBuildAmount(currentValue, (int)completionbyStats.ValueRequired);
            requiredAmount = (int)completionbyStats.ValueRequired;
        }

        /// <summary>
        /// Without an initial location count, both amounts stay 0. Otherwise done is the number of
        /// locations cleared: 8 initial with 3 left gives 5 of 8.
        /// </summary>
        private static void GetRaidsProgressInfo(QuestCompletionRaidLocation completionbyRaids, out int requiredAmount, out int doneAmount)
        {
            requiredAmount = 0;
            doneAmount = 0;

            if (completionbyRaids.InitialLocationsCount == null)
                return;
            
            requiredAmount = completionbyRaids.InitialLocationsCount.Value;
            doneAmount = completionbyRaids.InitialLocationsCount.Value - completionbyRaids.LocationsLeft;
        }

        /// <summary>
        /// Without a target, both amounts stay 0, and a missing collected value counts as 0. For
        /// example, 2500 collected of 10000 gives 2500 of 10000.
        /// </summary>
        private static void GetDynamicMineProgressInfo(QuestCompletionDynamicMine completionbyDynamicMine, out int requiredAmount, out int doneAmount)
        {
            requiredAmount = 0;
            doneAmount = 0;

            if (completionbyDynamicMine.ResourcesToCollect == null)
                return;

            requiredAmount = (int)completionbyDynamicMine.ResourcesToCollect.Value;
            doneAmount = completionbyDynamicMine.ResourcesCollected.HasValue
                             ? (int)completionbyDynamicMine.ResourcesCollected.Value
                             : 0;
        }

        /// <summary>
        /// Later blocks overwrite earlier ones. The robbery count applies only when there is no
        /// resource target, a resource target replaces it, and a power-point target replaces both.
        /// </summary>
        private static void GetBattleProgressInfo(QuestCompletionByBattle completionbyBattle, QuestStateId stateId, out int requiredAmount, out int doneAmount)
        {
            requiredAmount = 0;
            doneAmount = 0;
            double doneResourcesAmount;

            if (completionbyBattle.InitialRobberyCount != null && completionbyBattle.TargetResources == null)
            {
                requiredAmount = completionbyBattle.InitialRobberyCount.Value;
                doneAmount = GetBuildAmount(completionbyBattle.RobberyCount, requiredAmount);
            }

            if (completionbyBattle.TargetResources != null)
            {
                // A completed quest reports the full target instead of GotResources, so its bar
                // reads full.
                doneResourcesAmount = stateId == QuestStateId.Completed ? completionbyBattle.TargetResources.Value : completionbyBattle.GotResources;
                requiredAmount = (int)completionbyBattle.TargetResources.Value;
                doneAmount = GetBuildAmount((int)doneResourcesAmount, requiredAmount);
            }

            if (completionbyBattle.TargetPowerPoints != null)
            {
                requiredAmount = (int)completionbyBattle.TargetPowerPoints;
                // Done is the target minus the points left, capped at the target; for example, a
                // target of 100 with 30 left gives 70.
                doneAmount = Math.Min((int)(completionbyBattle.TargetPowerPoints - completionbyBattle.LeftPowerPoints), (int)completionbyBattle.TargetPowerPoints);
            }
        }

        /// <summary>
        /// Only the first of these applies: building or technology, then troops, then ability. A
        /// building or technology completion reads the scene object passed in. Troops and ability
        /// completions look up their own object and record it for the boost context.
        /// </summary>
        private void GetConstructionProgressInfo(UserReadContext user, QuestState state, SceneObject sceneObject, out double progressValue, out TimeSpan? leftTime)
        {
            leftTime = null;
            progressValue = 0;

            var questCompletionByBuilding = user.Quests.GetCompletionByBuilding(state);
            var questCompletionByTroops = user.Quests.GetCompletionByTroops(state);
            var questCompletionByTechnology = user.Quests.GetCompletionByTechnology(state);
            var questCompletionByAbility = user.Quests.GetCompletionByAbility(state);

            if (questCompletionByBuilding != null || questCompletionByTechnology != null)
                GetSoConstructionInfo(sceneObject, out progressValue, out leftTime);
            else
            {
                if (questCompletionByTroops != null)
                {
                    var requiredOrder = TroopsHelper.GetRequiredOrder(user, questCompletionByTroops);
                    GetTroopsOrderProgress(requiredOrder, out progressValue, out leftTime);
                    _requiredTroopOrderRef = new UserRef<TroopsOrder>(user, requiredOrder);
                }
                else
                {
                    if (questCompletionByAbility != null)
                    {
                        var ability = user.Dragon.GetAbility(questCompletionByAbility.AbilityId);
                        GetAbilityProgress(ability, out progressValue, out leftTime);
                        _requiredAbilityRef = new UserRef<Ability>(user, ability);
                    }
                }
            }
        }

        /// <summary>
        /// A missing order gives 0 and no time. The left time is copied even when the progress is
        /// absent.
        /// </summary>
        private static void GetTroopsOrderProgress(TroopsOrder requiredOrder, out double progressValue, out TimeSpan? leftTime)
        {
            progressValue = 0;
            leftTime = null;

            if (requiredOrder == null) return;

            if (requiredOrder.ConstructionInfo.Progress != null)
                progressValue = GetProgressValue(requiredOrder.ConstructionInfo.Progress.Value);
            leftTime = requiredOrder.ConstructionInfo.LeftTime;
        }

        /// <summary>
        /// Progress and left time must both be present; otherwise the result is 0 and no time.
        /// </summary>
        private static void GetAbilityProgress(Ability ability, out double progressValue, out TimeSpan? leftTime)
        {
            progressValue = 0;
            leftTime = null;

            if (ability == null || ability.ConstructionInfo.Progress == null || ability.ConstructionInfo.LeftTime == null) return;

            progressValue = GetProgressValue(ability.ConstructionInfo.Progress.Value);
            leftTime = ability.ConstructionInfo.LeftTime;
        }

        /// <summary>
        /// The first non-null reference decides the boost type, in the order scene object, troops
        /// order, ability.
        /// </summary>
        private QuestBoostBaseContext GetBoostContext(UserRef<QuestState> questStateRef, int requiredObjectsAmount)
        {
            if (!_requiredSoRef.IsNull)
            {
                return new SoQuestBoostContext(_requiredSoRef, questStateRef, requiredObjectsAmount);
            }

            if (!_requiredTroopOrderRef.IsNull)
            {
                return new TroopsOrderQuestBoostContext(_requiredTroopOrderRef, questStateRef, requiredObjectsAmount);
            }

            if (!_requiredAbilityRef.IsNull)
            {
                return new AbilityQuestBoostContext(_requiredAbilityRef, questStateRef, requiredObjectsAmount);
            }
            return null;

        }    

        /// <summary>
        /// Completion kinds are checked in a fixed order and only the first one present counts. One
        /// tutorial prototype id is handled before all of them. requiredAmount is returned through
        /// out and stored by the callers.
        /// </summary>
        private void UpdateProgress(UserReadContext user, QuestState state, out int requiredAmount, bool needUpdateProgressVal)
        {
            requiredAmount = 0;
            if (state == null) return;
            var cbb = user.Quests.GetCompletionByBuilding(state);
            var cbt = user.Quests.GetCompletionByTroops(state);
            var cbtech = user.Quests.GetCompletionByTechnology(state);
            var cbs = user.Quests.GetCompletionByStats(state);
            var cbbat = user.Quests.GetCompletionByBattle(state);
            var cbr = user.Quests.GetCompletionByRaidLocation(state);
            var cbd = user.Quests.GetCompletionByDynamicMine(state);

            var doneAmount = 0;
            double progressValue = 0;
            TimeSpan? talkinAboutTimeLeft = null;
            SceneObject so = null;

            // This single prototype id shows progress across all tutorial quests instead of its
            // own completions.
            if (state.PrototypeId == 200184)
                GetFinalTutorialQuestInfo(user, out requiredAmount, out doneAmount);
            else if (cbb != null)
                {
                    so = RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, state);
                    GetBuildingProgressInfo(user, cbb, out requiredAmount, out doneAmount, so);
                }
            else if (cbt != null)
            {
                GetTroopsProgressInfo(cbt, out requiredAmount, out doneAmount);
                // For a troops completion, the buying object of that troops type is remembered as
                // the boost target.
                so = user.Buying.GetBuyingObject(StaticData.GetObjectType((int)cbt.TroopsTypeId));
            }
            else if (cbs != null)
                GetStatsProgressInfo(user, cbs, out requiredAmount, out doneAmount);
            else if (cbbat != null)
                GetBattleProgressInfo(cbbat, state.StateId, out requiredAmount, out doneAmount);
            else if (cbr != null)
                GetRaidsProgressInfo(cbr, out requiredAmount, out doneAmount);
            else if (cbtech != null)
                so = user.Technologies[cbtech.SotId];
            else if (cbd != null)
                GetDynamicMineProgressInfo(cbd, out requiredAmount, out doneAmount);

            // The reference is only overwritten here, never cleared; Set is what clears it between
            // quests.
            if (so != null)
            {
                _requiredSoRef = new UserRef<SceneObject>(user, so);
            }

            // Targets of 0 or 1 show timed construction progress, while larger targets show the
            // count ratio. For example, 3 done of 4 gives 0.75.
            if (requiredAmount <= 1)
            {
                GetConstructionProgressInfo(user, state, so, out progressValue, out talkinAboutTimeLeft);
            }
            else if (requiredAmount > 0)
            {
                progressValue = (float)doneAmount / requiredAmount;
            }

            // Refresh passes true here; RefreshOnNormalized passes false, so that only the caption
            // and visibility change.
            if (needUpdateProgressVal)
            {
                ProgressValue.Set((float)progressValue);
                LeftSeconds.Set(talkinAboutTimeLeft == null ? 0 : (float)talkinAboutTimeLeft.Value.TotalSeconds);
            }
            Title.Set(GetTitleString(talkinAboutTimeLeft, doneAmount, requiredAmount));
            Visibility.Set(GetProgressVisibility(state.StateId, progressValue, requiredAmount, talkinAboutTimeLeft));
        }

        /// <summary>
        /// Clamps the count to the range 0 to countRequired: 7 with 5 required gives 5, and -2
        /// gives 0.
        /// </summary>
        private static int GetBuildAmount(int countBuilt, int countRequired)
        {
            return countBuilt > countRequired ? countRequired : countBuilt < 0 ? 0 : countBuilt;
        }
        
        /// <summary>
        /// Divides by 100, so 45 gives 0.45.
        /// </summary>
        private static double GetProgressValue(int progressValue)
        {
            return progressValue / 100f;
        }

        /// <summary>
        /// Targets above one show a done-of-required caption through the progress format key.
        /// Otherwise the remaining time is shown only when more than one second is left, so 0.5
        /// seconds gives an empty caption.
        /// </summary>
        private static string GetTitleString(TimeSpan? leftTimeSpan, int doneAmount, int requiredAmount)
        {
            if (requiredAmount > 1)
                return Localizer.Instance.Localize("forms-quests-progressFormat", doneAmount, requiredAmount);
            if (leftTimeSpan == null) return string.Empty;
            return !(leftTimeSpan.Value.TotalSeconds > 1) ? 
                    string.Empty : FormatHelper.GetDateTimeString(leftTimeSpan.Value, DateFormatModes.Full);
        }

        /// <summary>
        /// Completed quests are hidden. Other quests are shown when there is some progress, a
        /// target above one, or time left, so a single-object quest with no timer and no progress
        /// stays hidden.
        /// </summary>
        private static bool GetProgressVisibility(QuestStateId questStateId, double progressValue, int requiredAmount, TimeSpan? leftTime)
        {
            return 
                (
                    questStateId != QuestStateId.Completed 
                    && (progressValue > 0 || requiredAmount > 1 || (leftTime != null && leftTime.Value.TotalSeconds > 0))
                );
        }

        /// <summary>
        /// A broken building, or an object missing either progress or left time, reports 0 and no
        /// time.
        /// </summary>
        private static void GetSoConstructionInfo(SceneObject sceneObject, out double progressValue, out TimeSpan? leftTime)
        {
            leftTime = null;
            progressValue = 0;

            if (sceneObject == null || sceneObject.ConstructionInfo == null ||
                (sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken) ||
                sceneObject.ConstructionInfo.Progress == null || sceneObject.ConstructionInfo.LeftTime == null) return;

            progressValue = sceneObject.ConstructionInfo.Progress.Value/100f;
            leftTime = sceneObject.ConstructionInfo.LeftTime;
        }
    }
}
