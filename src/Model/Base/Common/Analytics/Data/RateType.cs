/*
 * Rating outcomes numbered from one, so zero is not a defined value.
 */
namespace Assets.Model.Base.Common.Analytics.Data
{
    public enum RateType
    {
        WentToStoreAfterGoodRate = 1,
        ExitAfterGoodRate = 2,
        WentToSupportAfterBadRate = 3,
        ExitAfterBadRate = 4,
    }
}
