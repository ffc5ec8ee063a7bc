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
        public LoyalityProgramWrapper(User user)
            : base(user)
        {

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
