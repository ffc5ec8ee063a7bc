/*
 * Boosts a skill's research, either finishing it now for currency or moving it earlier by a market
 * item's seconds. FillInput sends the skill's type id as ObjectId. Validate requires both research
 * times to be set and, for a currency boost, enough resources. PreEdit saves both times in fields,
 * and Undo restores them and reschedules the notification. Unlike the construction boosts there is
 * no level pin, and PreEdit cancels the skill notification on every path.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Skills;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    /// <summary>
    /// Finishes a skill's research early, for currency or by a market item that cuts a fixed
    /// number of seconds.
    /// </summary>
    public class BuySkillBoostCmd : BuyBoostCmd
    {
        private readonly UserRef<Skill> _skillRef;
        private DateTime _prevStartTime;
        private DateTime _prevFinishTime;

        public BuySkillBoostCmd(UserRef<Skill> skillRef, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _skillRef = skillRef;
        }

        protected override void FillInput(UserReadContext user, Input input)
        {
            input.TypeId = BoostTypeId.InstantSkill;
            // The reference's result is used without a null check, so the skill must resolve here.
            input.ObjectId = _skillRef.Get(user).TypeId;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            var skill = _skillRef.Get(user);
            if (!skill.ConstructionInfo.ConstructionStartTime.HasValue || !skill.ConstructionInfo.ConstructionFinishTime.HasValue)
                throw new ClientLogicException(ErrorCode.Skill_SkillInstantIsNotInProgress, "Skill instant is not in progress");

            // A market-item boost skips the resource check.
            if (input.BlackMarketItemId == null && !user.Resources.IsEnough(input.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            Skill skill = _skillRef.Get(user);

            // Validate has already required both values to be present.
            _prevStartTime = skill.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = skill.ConstructionInfo.ConstructionFinishTime.Value;

            if (input.BlackMarketItemId == null)
            {
                skill.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
            }
            else
            {
                // An item longer than the time left finishes the skill now instead of moving the
                // start earlier.
                var correctedFinishTime = _prevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);
                // Example: with finish at 18:00, now at 17:50 and 900 seconds, the new finish is
                // 17:45, which is not after now, so the finish becomes now and the start stays.
                // With 300 seconds it is 17:55, and both times move back five minutes.
                if (correctedFinishTime <= user.Normalization.Time)
                {
                    skill.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                }
                else
                {
                    skill.ConstructionInfo.ConstructionFinishTime = correctedFinishTime;
                    skill.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
                }
            }

            skill.ConstructionInfo.InstantFinish = true;
            AppModel.LocalNotifications.CancelSkill(skill.TypeId);

            base.PreEdit(user, input);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            Skill skill = _skillRef.Get(user);

            skill.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            skill.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            skill.ConstructionInfo.InstantFinish = false;
            // Schedules for the next level, Level + 1, at the restored finish time.
            AppModel.LocalNotifications.ScheduleSkill(skill.TypeId, skill.ConstructionInfo.Level + 1, _prevFinishTime);

            base.Undo(user, input);
        }
    }
}
