/*
 * Builds one reward block of the virality tab for a single achievement type. Set copies the
 * caller's texts, looks up the type's level table in static data and counts the user's
 * achievements of that type whose prize is available. CheckForAvailableReward then decides
 * visibility, picks the level whose prizes are shown and fills Reward with trophy items.
 * OnGetRewardClick sends a ReadAchievementCmd for the chosen level and, on success, re-runs the
 * same check against a fresh user read. Set must run before the claim handler, because it fills
 * _typeId and _type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Forms.Virality
{
    public class ViralityInfoBlockContext : SimpleContext
    {
        /// <summary>
        /// Inputs for Set. Quantity is shown as FriendsQuantity, and TypeId selects both the static
        /// AchievementType and which of the user's achievements are counted.
        /// </summary>
        public class ViralityInfoParamters
        {
            public string Title;
            public string PromoText;
            public string TargetText;
            public int Quantity;
            public AchievementTypeId TypeId;
        }

        private AchievementTypeId _typeId;
        private AchievementTypeLevelInfo _levelInfo;
        private AchievementType _type;

        /// <summary>
        /// Level passed to ReadAchievementCmd. While ShowReward is on, it is the level of the first
        /// achievement with an available prize, or 1 when none is available.
        /// </summary>
        private int _currentLevelForRead;
        /// <summary>
        /// Counted once in Set, then only decremented after each successful claim; the refresh that
        /// follows does not recount it.
        /// </summary>
        private int _availableAchievementPrizeQuantity;

        public readonly BoolProperty CanGetReward = new BoolProperty();
        public readonly BoolProperty ShowReward = new BoolProperty();
        public readonly StringProperty PromoText = new StringProperty();
        public readonly StringProperty TargetText = new StringProperty();
        public readonly StringProperty BlockTitle = new StringProperty();
        public readonly StringProperty RewardButtonText = new StringProperty();
        public readonly IntProperty FriendsQuantity = new IntProperty();
        public readonly Collection<TrophyItemContext> Reward = new Collection<TrophyItemContext>();

        public void Set(UserReadContext user, ViralityInfoParamters paramters)
        {
            _typeId = paramters.TypeId;
            BlockTitle.Set(paramters.Title);
            PromoText.Set(paramters.PromoText);
            TargetText.Set(paramters.TargetText);
            FriendsQuantity.Set(paramters.Quantity);

            // Throws instead of continuing, because every later step indexes _type.LevelInfos.
            _type = StaticData.Current.AchievementData.GetAchievementType(paramters.TypeId);
            if (_type == null){
                throw new NullReferenceException("There is no AchievementType for AchievementTypeId <" + paramters.TypeId + "> in AchievementData");
            }

            _availableAchievementPrizeQuantity = user.Stats.Achievements.Count(a => a.TypeId == _typeId && a.IsPrizeAvailable);

            CheckForAvailableReward(user);
        }

        private void SetRewardButtonText()
        {
            var text = Localizer.Instance.Localize("forms-questInfo-claimReward");
            // The count suffix appears only for more than one prize. For example, 3 available
            // gives the claim text followed by " (3)", while 1 gives the plain text.
            if (_availableAchievementPrizeQuantity > 1){
                text += String.Format(" ({0})", _availableAchievementPrizeQuantity);
            }
            RewardButtonText.Set(text);
        }

        private Achievement GetFirstAvailabelAchievement(UserReadContext user)
        {
            return user.Stats.Achievements.FirstOrDefault(a => a.TypeId == _typeId && a.IsPrizeAvailable);
        }

        private Achievement GetLastReadAchievement(UserReadContext user)
        {
            // LastOrDefault takes the last matching entry in the list's order, not the one with
            // the highest level.
            return user.Stats.Achievements.LastOrDefault(a => a.TypeId == _typeId && a.IsRead);
        }

        private void CheckForAvailableReward(UserReadContext user)
        {
            Achievement lastAchievement;
            Achievement firstAvailabelAchievement;

            SetPropertiesVisibility(user, out lastAchievement, out firstAvailabelAchievement);
            SetRewardButtonText();

            if (ShowReward.Value){
                _currentLevelForRead = firstAvailabelAchievement != null ? firstAvailabelAchievement.Level : 1;
                // With nothing read and nothing available, the first level is shown. With a last
                // read level L and nothing available, LevelInfos[L] is the next level, e.g. last
                // read level 2 shows the third entry. That index stays in range because ShowReward
                // is off once L equals LevelInfos.Count.
                if (firstAvailabelAchievement == null && lastAchievement == null){
                    _levelInfo = _type.LevelInfos[0];
                }
                if (firstAvailabelAchievement == null && lastAchievement != null){
                    _levelInfo = _type.LevelInfos[lastAchievement.Level];
                }

                // Level is treated as 1-based here: the info for an available achievement of level
                // L sits at LevelInfos[L - 1].
                if (firstAvailabelAchievement != null)
                    _levelInfo = _type.LevelInfos[firstAvailabelAchievement.Level - 1];
            }

            if (ShowReward.Value){
                SetReward();
            }
        }

        private void SetPropertiesVisibility(UserReadContext user,out Achievement lr, out Achievement fa)
        {
            lr = GetLastReadAchievement(user);
            fa = GetFirstAvailabelAchievement(user);
            // ShowReward turns off only when the last read achievement's Level equals the number
            // of level infos. With no read achievement it stays on.
            ShowReward.Set(!(lr != null && lr.Level == _type.LevelInfos.Count));
            CanGetReward.Set(fa != null);
        }

        /// <summary>
        /// Builds trophy items in a fixed order: resources including the gold prize, skill points,
        /// construction blocks, black market items, VIP points, robberies, then one entry per troop
        /// type. Zero counts for the non-resource prizes and a null troop prize add nothing, and
        /// Reward is replaced with the whole list.
        /// </summary>
        private void SetReward()
        {
            var trophyItemContexts = new List<TrophyItemContext>();

            // GoldMoneyPrize is added onto this object only while the bonuses are built and is
            // taken off again afterwards, so the level's own Resources value keeps its amount.
            var resources = _levelInfo.Resources ?? Resources.Zero;
            resources.GoldMoney += _levelInfo.GoldMoneyPrize;

            QuestRewardHelper.GetResourceBonuses(resources, ref trophyItemContexts, 0, false, true);
            resources.GoldMoney -= _levelInfo.GoldMoneyPrize;

            if (_levelInfo.SkillPoints > 0){
                trophyItemContexts.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.SkillPoints, _levelInfo.SkillPoints));
            }

            if (_levelInfo.ConstructionBlockPrize > 0){
                trophyItemContexts.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.ConstructionBlocks, 0, _levelInfo.ConstructionBlockPrize));
            }

            if (_levelInfo.BlackMarketItemsPrize.Count > 0){
                trophyItemContexts.AddRange(QuestRewardHelper.GetBlackMarketItems(_levelInfo.BlackMarketItemsPrize, false));
            }

            if (_levelInfo.VipPoints > 0){
                trophyItemContexts.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.VipPoints, 0, _levelInfo.VipPoints));
            }

            if (_levelInfo.RobberyCounter > 0){
                trophyItemContexts.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.Robberies, 0, _levelInfo.RobberyCounter));
            }

            if (_levelInfo.TroopsPrize != null){
                // Each key is cast to TroopsTypeId, and its value is the troop count for that
                // item.
                foreach (var troopQuantity in _levelInfo.TroopsPrize.CountByType){
                    trophyItemContexts.Add(new TrophyItemContext().Set((TroopsTypeId)troopQuantity.Key, troopQuantity.Value, false));
                }
            }

            Reward.Set(trophyItemContexts);
        }

        public void OnGetRewardClick()
        {
            new ReadAchievementCmd(_typeId, _currentLevelForRead)
                .IfStarting(cmd =>
                    {
                        AppViewModel.MainScene.ShowWaitingView();
                    })
                .IfOk(cmd =>
                    {
                        // Decrements the local prize count before the refresh so the button text
                        // follows it; going from 2 to 1 drops the suffix and shows the plain claim
                        // text.
                        _availableAchievementPrizeQuantity--;

                        // The read context is disposed by the using block once the check finishes.
                        using (var user = AppModel.ReadUserOrUseCurrent()){
                            CheckForAvailableReward(user);
                        }
                    })
                .IfFinished(cmd =>
                    {
                        AppViewModel.MainScene.HideWaitingView();
                    }).Execute();
        }
    }
}
