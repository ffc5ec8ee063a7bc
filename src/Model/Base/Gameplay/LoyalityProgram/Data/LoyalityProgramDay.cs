using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.LoyalityProgram.Data
{
    public class LoyalityProgramDay
    {
        [Json("d")]
        public int Day;

        [Json("p")]
        public UserPrize Prize;

        [Json("s")]
        public bool IsSpecialDay;
    }
}
