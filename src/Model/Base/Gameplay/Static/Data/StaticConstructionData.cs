/*
 * Holds extra worker prices; the maximum worker count is one more than the number of prices.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticConstructionData
    {
        #region serialization

        [Json("p")]
        public Resources[] ExtraWorkerPrices;

        #endregion

        public int GetWorkerMaxCount()
        {
            return ExtraWorkerPrices.Length + 1;
        }

        public Resources GetWorkerNextPrice(int currentWorkersCount)
        {
            // With 3 prices, count 1 gives ExtraWorkerPrices[0], count 3 gives [2], and count 4
            // gives null.
            return ExtraWorkerPrices.Length >= currentWorkersCount ? ExtraWorkerPrices[currentWorkersCount - 1] : null;
        }
    }
}
