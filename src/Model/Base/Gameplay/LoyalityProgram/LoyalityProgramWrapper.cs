using Assets.Model.Gameplay;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.LoyalityProgram
{
    public abstract class LoyalityProgramWrapperReadOnly
    {
        protected UserGameData GameData;

        protected LoyalityProgramWrapperReadOnly(User user)
        {
            // Holds the updatable game data, so the wrapper reads live state and not a snapshot.
            GameData = user.GameData.MustBeUpdatable();
        }

        protected Data.UserLoyalityProgramData LoyalityProgramData
        {
            get { return GameData.LoyalityProgramData; }
        }

        public bool Enabled
        {
            // The program counts as on only when the feature flag is set and the user has loyalty
            // data. Either one alone is not enough.
            get { return AppModel.Settings.Features.LoyaltyProgramEnabled && HasData; }
        }
        public bool HasData
        {
            get { return LoyalityProgramData != null; }
        }
        public int LoyalityDaysCount
        {
            // Returns -1 when there is no data, so callers can tell "no program" apart from a
            // program with zero days.
            get { return !HasData ? -1 : LoyalityProgramData.DaysWithPrize.Length; }
        }
        public int CurrentDay
        {
            get { return !HasData ? -1 : LoyalityProgramData.CurrentLoyalityProgramDay; }
        }
        public bool DayWithPrize(int day)
        {
            // Days count from 1. Out-of-range days, and the case with no data, return false
            // instead of throwing.
            return HasData && day >= 1 && day <= LoyalityProgramData.DaysWithPrize.Length && LoyalityProgramData.DaysWithPrize[day - 1];
        }
    }

    public class LoyalityProgramWrapper : LoyalityProgramWrapperReadOnly
    {
        private readonly UserWrapper _wrapper;

        public LoyalityProgramWrapper(User user, UserWrapper wrapper)
            : base(user)
        {
            _wrapper = wrapper;
        }

        /// <summary>
        /// Applies the parts of the prize that GiveLoyaltyProgramPrizeCmd reconciles with the
        /// server's reply; UndoGivePrize is its exact reverse.
        /// </summary>
        public void GivePrize(UserPrize prize)
        {
            if (prize.Resources != null) _wrapper.Resources.Add(prize.Resources);
            _wrapper.Skills.Points += prize.SkillPoints;
            if (prize.BlackMarketItems != null)
            {
                foreach (KeyValuePair<int, int> item in prize.BlackMarketItems)
                {
                    _wrapper.BlackMarket.AddItems(item.Key, item.Value, true);
                }
            }
        }

        public void UndoGivePrize(UserPrize prize)
        {
            if (prize.Resources != null) _wrapper.Resources.Substract(prize.Resources);
            _wrapper.Skills.Points -= prize.SkillPoints;
            if (prize.BlackMarketItems != null)
            {
                foreach (KeyValuePair<int, int> item in prize.BlackMarketItems)
                {
                    _wrapper.BlackMarket.RemoveItems(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// There is no range or null check here. Callers must pass a day between 1 and
        /// LoyalityDaysCount and make sure data is present.
        /// </summary>
        public void SetDayPrize(int day, bool value)
        {
            LoyalityProgramData.DaysWithPrize[day - 1] = value;
        }
    }
}
