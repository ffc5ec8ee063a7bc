using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Blueprint settings. A full set contains PartsCount parts, each priced by PricePerPart.
    /// </summary>
    public class DrawingTypeInfo
    {
        // количество в сборе
        [Json("p")]
        public int PartsCount;

        // коэффициент при пересчете для продажи в рудники
        [Json("s")]
        public double MiningPerHourSellKoeff;

        // цена за одну штуку
        [Json("c")]
        public Resources PricePerPart;
        /// <summary>
        /// Нельзя повысить уровень родительской технологии и выше. На уровне 0 нельзя перенаправить.
        /// </summary>
        [Json("b")]
        public bool? IsBlockedForTrade;

    }
}
