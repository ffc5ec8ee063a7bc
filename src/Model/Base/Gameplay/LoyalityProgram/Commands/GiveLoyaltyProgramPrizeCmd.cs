using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Serialization;
using Assets.Model.Common.Errors;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.LoyalityProgram.Commands
{
    public class GiveLoyaltyProgramPrizeCmd : UserEditCmd<GiveLoyaltyProgramPrizeCmd.Input, GiveLoyaltyProgramPrizeCmd.Output>
    {
        readonly LoyalityProgramDay[] _loyalityProgramDays;

        UserPrize _resultPrize;
        RewardUndoState _rewardState;

        public GiveLoyaltyProgramPrizeCmd(List<int> days)
        {
            // Only static days listed in the request are kept; requested days with no static entry
            // are dropped here, so the later checks and edits never see them.
            _loyalityProgramDays =  StaticData.Current.LoyaltyProgramData.LoyalityProgramDays.Where(lpday => days.Contains(lpday.Day)).ToArray();

            const string commandName = "LoyalityProgramManager.GiveLoyalityProgramPrize";
            var input = new Input { Days = days };
            Init(commandName, input);
        }

        /// <summary>
        /// Runs before the local edit. Any failure here rejects the claim without touching user
        /// state.
        /// </summary>
        protected override void Validate(UserReadContext user, Input input)
        {
            // The lower bound is 0, but a day of 0 then fails the DayWithPrize check below,
            // because that check counts days from 1.
            if (input.Days.Any(day => day < 0) || input.Days.Any(day => day > StaticData.Current.LoyaltyProgramData.MaxLoyalityProgramDay))
            {
                throw new System.ArgumentOutOfRangeException("input");
            }

            if (input.Days.Any(day => !user.LoyalityProgram.DayWithPrize(day)))
            {
                throw new ClientLogicException(ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "There is no prize for such day");
            }

            // This catches static days that exist but carry no prize, which the per-user flag
            // check cannot see.
            if (_loyalityProgramDays.Any(lpd=>lpd.Prize == null))
            {
                throw new ClientLogicException(ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "There is no prize for such day");
            }
        }

        /// <summary>
        /// Applies the claim locally before the server answers. The flags cleared here and the
        /// prize given here are both reversed in Undo.
        /// </summary>
        protected override void PreEdit(UserEditContext user, Input input)
        {
            foreach (LoyalityProgramDay lpd in _loyalityProgramDays)
            {
                user.LoyalityProgram.SetDayPrize(lpd.Day, false);

                // Считываем призы за прошедшие дни
                _resultPrize = (_resultPrize ?? new UserPrize()).Merge(lpd.Prize);
            }

            // Отправка призов
            if (_resultPrize != null)
            {
                // The returned state is kept so that UndoGivePrize can reverse this exact grant,
                // including any level-up it caused.
                _rewardState = user.Shop.GivePrize(_resultPrize);
            }
        }

        /// <summary>
        /// The server result replaces the local guess. Locally granted resources, skill points and
        /// black-market items are taken back first, then the server's figures are applied.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (output.BunkerUnit != null)
            {
                var unit = user.Units.FindInBunkerUnit();
                if (unit != null)
                {
                    unit.Update(user, output.BunkerUnit);
                }
                else
                {
                    user.Units.Add(output.BunkerUnit);
                }
            }

            if (_resultPrize != null && _resultPrize.Resources != null)
            {
                // Resources granted in PreEdit are removed here, before the server totals are
                // added, so they are not counted twice.
                user.Resources.Substract(_resultPrize.Resources);
            }

            if (output.Resources != null)
            {
                user.Resources.Add(output.Resources);
            }

            // Only the difference is applied. For example, 3 points granted locally against 5 from
            // the server adds 2.
            var premium = _resultPrize == null ? 0 : _resultPrize.SkillPoints;
            if (premium != output.SkillPoints)
            {
                user.Skills.Points += output.SkillPoints - premium;
            }

            if (_resultPrize != null && _resultPrize.BlackMarketItems != null)
            {
                foreach (var item in _resultPrize.BlackMarketItems)
                {
                    user.BlackMarket.RemoveItems(item.Key, item.Value);
                }
            }

            if (output.UserBoughtItems != null)
            {
                foreach (var item in output.UserBoughtItems)
                {
                    user.BlackMarket.AddItems(item.Key, item.Value);
                }
            }

            if (output.MiningBoosts != null)
            {
                user.ConstructionData.ResourceMiningBoosts = output.MiningBoosts;
            }
        }

        /// <summary>
        /// Restores the prize flags and reverses the shop grant. It returns true only when that
        /// grant had caused a level-up.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            foreach (LoyalityProgramDay lpd in _loyalityProgramDays)
            {
                user.LoyalityProgram.SetDayPrize(lpd.Day, true);
            }

            if (_rewardState != null && _resultPrize != null)
            {
                user.Shop.UndoGivePrize(_rewardState, _resultPrize);
                return _rewardState.LevelUp;
            }

            return false;
        }

        public class Input
        {
            [Json("d")]
            public List<int> Days;
        }

        public class Output
        {
            [Json("r")]
            public Resources Resources;

            [Json("u")]
            public Units.Unit BunkerUnit;

            [Json("e")]
            public long Experience;

            [Json("s")]
            public int SkillPoints;

            [Json("b")]
            public Dictionary<int, int> UserBoughtItems;

            [Json("m")]
            public List<ResourceMiningBoost> MiningBoosts;
        }
    }
}
