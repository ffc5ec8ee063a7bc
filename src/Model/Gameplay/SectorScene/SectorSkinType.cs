using System;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.SectorScene
{
    /// <summary>
    /// Static definition of a city skin: shop data, map placement, unlock level, lifetime and the
    /// defence bonuses added to the sector.
    /// </summary>
    public class SectorSkinType
    {
        /// <summary>
        /// Skin id meaning no skin is applied; it gets no static lookup and gives no bonus.
        /// </summary>
        public const int DefaultId = -1;

        [Json("i")]
        public int Id;

        [Json("n")]
        public string Name;

        [Json("m")]
        public LocalizedText NameLocalized;

        [Json("o")]
        public int Order;

        [Json("p")]
        public Resources Price;

        /// <summary>
        /// Null means no bonus; GetCitySkinDefencePower reads it as 0.
        /// </summary>
        [Json("d")]
        public int? DefenceBonusPoints;

        [Json("di")]
        public int? DefenceIntelligencePoints;

        [Json("us")]
        public string UrlShop;

        [Json("um")]
        public string UrlMap;

        [Json("ox")]
        public int OffsetX;

        [Json("oy")]
        public int OffsetY;

        [Json("sx")]
        public int SizeX;

        [Json("sy")]
        public int SizeY;

        [Json("rl")]
        public int RequiredLevel;

        [Json("lc")]
        public int LimitCount;

        [Json("tm")]
        public bool IsTemporary;

        [Json("de")]
        public DateTime DateExpires;

        [Json("s")]
        public int Status;

        [Json("pt")] 
        public string Description;

        [Json("t")]
        public LocalizedText DescriptionLocalized;
    }
}
