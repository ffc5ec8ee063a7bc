using Assets.Model.Base.Gameplay.Common;
using Json;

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
