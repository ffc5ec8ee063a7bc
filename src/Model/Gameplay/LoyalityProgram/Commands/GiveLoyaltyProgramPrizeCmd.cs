using LoyalityProgramDay = Assets.Model.Base.Gameplay.LoyalityProgram.Data.LoyalityProgramDay;
using UserPrize = Assets.Model.Base.Gameplay.Common.UserPrize;
namespace Assets.Model.Gameplay.LoyalityProgram.Commands
{
    using Assets.Model.Common.Errors;
    using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
    using Network.GameServer;
    using Serialization;
    using Static;
    using Units;
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class GiveLoyaltyProgramPrizeCmd : UserEditCmd<GiveLoyaltyProgramPrizeCmd.Input,
                                                    GiveLoyaltyProgramPrizeCmd.Output>
    {
        private readonly LoyalityProgramDay[] _loyalityProgramDays;
        private UserPrize _resultPrize = new UserPrize();

        public GiveLoyaltyProgramPrizeCmd()
        {
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                _loyalityProgramDays =
                    StaticData.Current.LoyaltyProgramData.LoyalityProgramDays.Where(lpday => user.LoyalityProgram.DayWithPrize(lpday.Day)).ToArray();
            }
            this.Init("LoyalityProgramManager.GiveLoyalityProgramPrize",new Input{Days = _loyalityProgramDays.Select(lpday=>lpday.Day).ToList()});
        }

        public GiveLoyaltyProgramPrizeCmd(List<int> days)
        {
            _loyalityProgramDays =
                Static.StaticData.Current.LoyaltyProgramData.LoyalityProgramDays.Where(lpday => days.Contains(lpday.Day)).ToArray();
            this.Init("LoyalityProgramManager.GiveLoyalityProgramPrize",new Input{Days = days});
            
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            if (input.Days.Any(day => day < 0) || input.Days.Any(day => day > StaticData.Current.LoyaltyProgramData.MaxLoyalityProgramDay))
            {
                throw new ArgumentOutOfRangeException("input");
            }

            if (input.Days.Any(day => !user.LoyalityProgram.DayWithPrize(day)))
            {
                throw new ClientLogicException(
                    ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "There is no prize for such day");
            }

            if (_loyalityProgramDays.Any(lpd => lpd.Prize == null))
            {
                throw new ClientLogicException(
                    ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "There is no prize for such day");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            foreach (LoyalityProgramDay lpday in _loyalityProgramDays)
            {
                user.LoyalityProgram.GivePrize(lpday.Prize);
                user.LoyalityProgram.SetDayPrize(lpday.Day,false);
                _resultPrize = (_resultPrize ?? new UserPrize()).Merge(lpday.Prize);
            }
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (output.BunkerUnit != null)
            {
                Unit bunkerUnit = user.Units.FindInBunkerUnit();
                if (bunkerUnit != null)
                {
                    bunkerUnit.Update(user, output.BunkerUnit);
                }
                else
                {
                    user.Units.Add(output.BunkerUnit);
                }
            }

            if (_resultPrize.Resources != null)
            {
                user.Resources.Substract(_resultPrize.Resources);
            }

            if (output.Resources != null)
            {
                user.Resources.Add(output.Resources);
            }

            if (_resultPrize.SkillPoints != output.SkillPoints)
            {
                user.Skills.Points += (output.SkillPoints - _resultPrize.SkillPoints);
            }

            if (output.UserBoughtItems != null && _resultPrize.BlackMarketItems != null)
            {
                foreach (KeyValuePair<int, int> blackMarketItem in _resultPrize.BlackMarketItems)
                {
                    int newItemAmount;
                    if (output.UserBoughtItems.TryGetValue(blackMarketItem.Key, out newItemAmount) && newItemAmount != blackMarketItem.Value)
                    {
                        int difference = newItemAmount - blackMarketItem.Value;
                        if (difference > 0)
                        {
                            user.BlackMarket.AddItems(blackMarketItem.Key, difference, true);
                        }
                        else
                        {
                            user.BlackMarket.RemoveItems(blackMarketItem.Key, Math.Abs(difference));
                        }
                    }
                }
            }

            user.ConstructionData.ResourceMiningBoosts = output.MiningBoosts;

            this.Notify(user);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            Notify(user);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            foreach (LoyalityProgramDay lpday in _loyalityProgramDays)
            {
                user.LoyalityProgram.UndoGivePrize(lpday.Prize);
                user.LoyalityProgram.SetDayPrize(lpday.Day, true);
            }
        }

        private void Notify(UserEditContext user)
        {
            if (_resultPrize.BlackMarketItems == null)
            {
                return;
            }
            foreach (KeyValuePair<int,int> blackMarketItem in _resultPrize.BlackMarketItems)
            {
                user.Notifications.LoyalityPrizeObtained(blackMarketItem.Key);
            }
        }

        public class Input
        {
            [Json("d")]
            public List<int> Days;
        }

        public class Output
        {
            [Json("r")]
            public Gameplay.Common.Resources Resources;

            [Json("u")]
            public Unit BunkerUnit;

            [Json("e")]
            public long Experience;
      
            [Json("s")]
            public int SkillPoints;

            [Json("b")]
            public Dictionary<int,int> UserBoughtItems;  

            [Json("m")]
            public List<ResourceMiningBoost> MiningBoosts;
        }
    }
}
