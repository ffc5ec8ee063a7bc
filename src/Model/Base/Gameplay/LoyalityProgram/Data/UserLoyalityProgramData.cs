using Assets.Serialization;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.LoyalityProgram.Data
{
    public class UserLoyalityProgramData : IUpdatable<UserLoyalityProgramData>
    {
        /// <summary>
        /// Index i holds the day i+1. True means that day's prize has not yet been claimed.
        /// </summary>
        [Json("p")]
        public bool[] DaysWithPrize;

        [Json("d")]
        public int CurrentLoyalityProgramDay;

        /// <summary>
        /// The incoming arrays are assigned directly rather than copied, so this object and the
        /// other one end up sharing the same array.
        /// </summary>
        public void Update(UserEditContext user, UserLoyalityProgramData other)
        {
            DaysWithPrize = other.DaysWithPrize;
            CurrentLoyalityProgramDay = other.CurrentLoyalityProgramDay;
        }

        public int CalcHash()
        {
            var result = CurrentLoyalityProgramDay;
            // Mixes the current day with the flag array. A null array hashes as 0, so it cannot be
            // told apart from a hash value of 0.
            result = result * 397 ^ (DaysWithPrize == null ? 0 : UpdatableUtils.CalcHash(DaysWithPrize, b => b.GetHashCode()));
            return result;
        }
    }
}
