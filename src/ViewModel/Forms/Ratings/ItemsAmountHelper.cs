/*
 * Holds the ratings load size: 50 items per load.
 */
namespace Assets.ViewModel.Forms.Ratings
{
    public static class ItemsAmountHelper
    {
        public const int ItemsPerLoadAmount = 50;
    }
}
