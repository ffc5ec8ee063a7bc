/*
 * Fills the popup shown after a VIP level-up. Set reads the user's current VIP level, looks up
 * that level's static info, sets the localized level and body text, and then builds Bonuses.
 * InitLevelBonuses appends one item for each positive bonus in a fixed order. Each item carries an
 * icon index, and VipStatusBonusItemContext uses that index to choose how the counter is
 * formatted. At most one auto-completion item is added, and the chat item is always appended last.
 */
namespace Assets.ViewModel.Forms.VipStatus
{
    using Assets.Model;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Common.Localization;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base;

    public class VipLevelUpContext
        : PopupContext<VipLevelInfo>
    {
        public readonly StringProperty Text = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly StringProperty LevelText = new StringProperty();
        public readonly Collection<VipStatusBonusItemContext> Bonuses = new Collection<VipStatusBonusItemContext>();
        /// <summary>
        /// Assigned by Set before InitLevelBonuses runs; InitLevelBonuses reads every bonus from
        /// it.
        /// </summary>
        VipLevelInfo _levelInfo;

        protected override void Set()
        {
            // Only the level is read while the user context is held; the static lookup happens
            // after it is released.
            using (var userContext = AppModel.ReadUserOrUseCurrent())
            {
                Level.Set(userContext.Vip.VipLevel);
            }
            // The looked-up info must not be null, because the lines below read its fields without
            // a check.
            _levelInfo = StaticData.Current.VipData.GetVipLevelInfo(Level.Value);
            LevelText.Set(Localizer.Instance.Localize("forms-common-level", Level.Value));
            // The text receives the level's point threshold and its level number, both taken from
            // the static info rather than from the user.
            Text.Set(Localizer.Instance.Localize("popup-vipLevelUp-text", _levelInfo.PointsToGet, _levelInfo.Level));
            // This method only appends to Bonuses; nothing here clears the collection first.
            InitLevelBonuses();
        }

        void InitLevelBonuses()
        {
            // Integer bonuses are compared with 0 and double ones with 0d. Icon 14 makes the item
            // show this count as "+N".
            if (_levelInfo.RobberyCountBonus > 0)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 14,
                                    BonusCounter = _levelInfo.RobberyCountBonus,
                                    Explanation = "forms_formVipBonusItemControl_robbery"
                                });
            }
            // The cast to int truncates toward zero, so a capacity bonus of 12.7 is shown as 12
            // followed by a percent sign.
            if (_levelInfo.CapacityBonus > 0d)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 4,
                                    BonusCounter = (int)_levelInfo.CapacityBonus,
                                    Explanation = "forms_formVipBonusItemControl_capacity"
                                });
            }
            // Icon 8 is not special-cased in the item, so the caravan bonus is shown as a
            // percentage.
            if (_levelInfo.CaravanCapacityBonus > 0)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 8,
                                    BonusCounter = _levelInfo.CaravanCapacityBonus,
                                    Explanation = "forms_formVipBonusItemControl_caravan"
                                });
            }
            if (_levelInfo.TitaniteProductionAcceleration > 0d)
            {
                // No IconIndex is set, so the struct default 0 is used. That index falls into the
                // item's percentage branch.
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    BonusCounter = (int)_levelInfo.TitaniteProductionAcceleration,
                                    Explanation = "forms_formVipBonusItemControl_titanium"
                                });
            }
            if (_levelInfo.UraniumProductionAcceleration > 0d)
            {
                // Uranium and credits production each use their own icon index but follow the same
                // truncated-percentage rule as titanite.
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 1,
                                    BonusCounter = (int)_levelInfo.UraniumProductionAcceleration,
                                    Explanation = "forms_formVipBonusItemControl_uranium"
                                });
            }
            if (_levelInfo.CreditsProductionAcceleration > 0d)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 2,
                                    BonusCounter = (int)_levelInfo.CreditsProductionAcceleration,
                                    Explanation = "forms_formVipBonusItemControl_credits"
                                });
            }
            // Attack, defense, speed and raid speed are doubles as well, truncated to whole
            // percentages.
            if (_levelInfo.AttackBonus > 0d)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 6,
                    BonusCounter = (int)_levelInfo.AttackBonus,
                    Explanation = "forms_formVipBonusItemControl_attack"
                });
            }
            if (_levelInfo.DefenseBonus > 0d)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 7,
                                    BonusCounter = (int)_levelInfo.DefenseBonus,
                                    Explanation = "forms_formVipBonusItemControl_defence"
                                });
            }
            if (_levelInfo.SpeedBonus > 0d)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 3,
                                    BonusCounter = (int)_levelInfo.SpeedBonus,
                                    Explanation = "forms_formVipBonusItemControl_speed"
                                });
            }
            if (_levelInfo.RaidSpeedBonus > 0d)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 5,
                                    BonusCounter = (int)_levelInfo.RaidSpeedBonus,
                                    Explanation = "forms_formVipBonusItemControl_raidSpeed"
                                });
            }
            // Icons 9, 10 and 11, like 14, display the count as "+N" rather than as a percentage.
            if (_levelInfo.DailyQuestCountBonus > 0)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 9,
                                    BonusCounter = _levelInfo.DailyQuestCountBonus,
                                    Explanation = "forms_formVipBonusItemControl_dailyDailyQuestCount"
                                });
            }
            if (_levelInfo.AllianceQuestCountBonus > 0)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 10,
                                    BonusCounter = _levelInfo.AllianceQuestCountBonus,
                                    Explanation = "forms_formVipBonusItemControl_dailyAllianceQuestCount"
                                });
            }
            if (_levelInfo.VipQuestCountBonus > 0)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 11,
                                    BonusCounter = _levelInfo.VipQuestCountBonus,
                                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestCount"
                                });
            }
            // Daily auto-completion alone and daily together with alliance auto-completion each
            // add one icon-12 item with a different text. Alliance auto-completion without daily
            // adds nothing.
            if (_levelInfo.DailyQuestAutoCompletionEnabled && !_levelInfo.AllianceQuestAutoCompletionEnabled)
            {
                // No BonusCounter is set because icon 12 hides the counter in the item.
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 12,
                                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestAutocomplete"
                                });
            }
            else if(_levelInfo.DailyQuestAutoCompletionEnabled && _levelInfo.AllianceQuestAutoCompletionEnabled)
            {
                Bonuses.Add(new VipStatusBonusItemContext.Params
                                {
                                    IconIndex = 12,
                                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestAutocomplete_ally"
                                });
            }
            // Added for every level, with icon 13, which hides the counter.
            Bonuses.Add(new VipStatusBonusItemContext.Params
                            {
                                IconIndex = 13,
                                Explanation = "forms_formVipBonusItemControl_chat"
                            });
        }

        /// <summary>
        /// Closed through the manager that opened it: the main scene opens it among the alerts.
        /// </summary>
        public void ClosePopup()
        {
            Close();
        }
    }
}
