using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>Чёрный рынок: купить ресурсы</summary>
    public class ResourceData
    {
        /// <summary>Ресурсы</summary>
        [Json("r")] public Resources Resources;
        
        /// <summary>Уровень с которого действуют цены</summary>
        [Json("f")] public int? FromLevel;
        
        /// <summary>Уровень по которое действуют цены</summary>
        [Json("t")] public int? ToLevel;
    }

    /// <summary>Чёрный рынок: купить броню ресурсы</summary>
    public class ResourceBoostData
    {
        /// <summary>Ресурсы</summary>
        [Json("r")]
        public Resources Resources;
        
        /// <summary>Длительность действия буста в секундах</summary>
        [Json("d")]
        public double DurationSeconds;
    }

    /// <summary>Чёрный рынок: купить бафы - ускорения</summary>
    public class BoostData
    {
        /// <summary>Длительность буста в секундах</summary>
        [Json("d")]
        public double TimeSeconds;
        
        /// <summary>Коэфициент ускорения</summary>
        [Json("p")]
        public double SpeedUpCoeficient;

        /// <summary>Применим ли буст для отрядов поддержки</summary>
        [Json("s")]
        public bool ApplicableForSupportTroops;
    }

    /// <summary>Чёрный рынок: купить драгоценную шкатулку</summary>
    public class ChestData
    {
        /// <summary>Минимальный уровень драгоценности с которой действуют цены</summary>
        [Json("f")] public int GemLevelFrom;
        /// <summary>Максимальный уровень драгоценности по которую действуют цены</summary>
        [Json("t")] public int GemLevelTo;
        /// <summary>Количество драгоценностей</summary>
        [Json("c")] public int GemCount;
    }

    /// <summary>Чёрный рынок: убрать драгоценность</summary>
    public class GemRemovalData
    {
        /// <summary>Минимальный уровень драгоценности с которой действуют цены</summary>
        [Json("f")] public int GemLevelFrom;

        /// <summary>Максимальный уровень драгоценности по которую действуют цены</summary>
        [Json("t")] public int GemLevelTo;
    }

    /// <summary>Чёрный рынок: купить VIP-активатор</summary>
    public class VipActivatorData
    {
        /// <summary>Длительность ВИПа в секундах</summary>
        [Json("d")] public double DurationSeconds;
        /// <summary>Минимальный уровень которое можно купить. Если null, то минимальный уровень</summary>
        [Json("l")] public int? MinLevel;
        /// <summary>Максимальный уровень которое можно купить. Если null, то максимальный уровень</summary>
        [Json("h")] public int? MaxLevel;
    }

    /// <summary>Чёрный рынок: купить очки виповости</summary>
    public class VipPointsData
    {
        /// <summary>Количество очков</summary>
        [Json("p")] public int Points;
    }

    /// <summary>Чёрный рынок: обновить сектор</summary>
    public class UpdateSectorData
    {
        /// <summary>Тип обновления: ресурсы, прогресс, и тд</summary>
        [Json("t")] public UpdateSectorType Type;
    }

    /// <summary>Чёрный рынок: сбросить улучшения</summary>
    public class DiscardSkillsData
    {
    }

    /// <summary>Чёрный рынок: добавить бонус нападения на город</summary>
    public class AdditionalRobberyData
    {
        /// <summary>Бонус нападения</summary>
        [Json("a")] public int AdditionalRobbery;
    }

    /// <summary>Чёрный рынок: добавить слот</summary>
    public class SlotActivatorData
    {
    }

    /// <summary>Чёрный рынок: добавить очки стройки</summary>
    public class ConstructionPointsData
    {
        /// <summary>Бонус стройки</summary>
        [Json("a")] public int ConstructionPoints;
    }

    /// <summary>
    /// A black market offer; normally only the data field for its own kind of offer is filled.
    /// </summary>
    public partial class BlackMarketItem
    {
        [Json("i")]
        public int Id;
        
        [Json("p")]
        public Resources Price;
        
        [Json("l")]
        public LocalizedText Name;
        
        [Json("u")]
        public string IconUrl;
        
        /// <summary>Параметры для покупки ресурсов</summary>
        [Json("r")]
        public ResourceData ResourcesData;

        /// <summary>Параметры для покупки бустов ресурсов (броня)</summary>
        [Json("n")]
        public ResourceBoostData ResourcesBoostData;

        /// <summary>Параметры для покупки баффов - ускорений</summary>
        [Json("b")]
        public BoostData BoostData;

        /// <summary>Параметры для покупки драгоценной шкатулки</summary>
        [Json("c")]
        public ChestData ChestData;

        /// <summary>Параметры для покупки удаления драгоценности</summary>
        [Json("g")]
        public GemRemovalData GemRemovalData;

        /// <summary>Параметры для покупки VIP-активатора</summary>
        [Json("a")]
        public VipActivatorData VipActivatorData;

        /// <summary>Параметры для покупки очков випа</summary>
        [Json("v")]
        public VipPointsData VipPointsData;

        /// <summary>Параметры для обновления сектора</summary>
        [Json("s")]
        public UpdateSectorData UpdateSectorData;

        /// <summary>Параметры для сброса улучшений</summary>
        [Json("d")]
        public DiscardSkillsData DiscardSkillsData;

        /// <summary>Параметры для добавления бонуса нападения</summary>
        [Json("o")]
        public AdditionalRobberyData AdditionalRobberyData;

        /// <summary>Параметры для добавления слота</summary>
        [Json("t")]
        public SlotActivatorData SlotActivatorData;

        /// <summary>Параметры для добавления очков строительства</summary>
        [Json("q")]
        public ConstructionPointsData ConstructionPointsData;

        [Json("y")]
        public BlackMarketItemTypeId ItemTypeId;

        [Json("e")]
        public BlackMarketEffectData EffectData;

        [Json("w")]
        public ConstructionWorkersData ConstructionWorkersData;

        [Json("k")]
        public InventoryKeyData InventoryKeyData;

        [Json("rd")]
        public ResetDailyData ResetDaily;

        /// <summary>The price before any running discount.</summary>
        public Resources OriginalPrice { get { return Price; } }

        public bool HasPrice { get { return Price != null; } }

        /// <summary>A pack of several keys, which is not sold as a single key of its tier.</summary>
        public bool IsComplex { get { return InventoryKeyData != null && InventoryKeyData.ItemCount > 1; } }

        public bool IsInventoryChestItem
        {
            get { return Id >= (int)BlackMarketItemId.InventoryChestTier1Uncommon && Id <= (int)BlackMarketItemId.InventoryChestTier4Epic; }
        }
    }

    /// <summary>
    /// Troops offered in the black market, with a count range and a discounted price next to the
    /// original.
    /// </summary>
    public class BlackMarketTroopsType
    {
        /// <summary>Тип отряда</summary>
        [Json("t")]
        public TroopsTypeId TroopsTypeId;

        /// <summary>Минимальное кол-во отрядов</summary>
        [Json("m")]
        public long MinCount;

        /// <summary>Максимальное кол-во отрядов</summary>
        [Json("c")]
        public long MaxCount;

        /// <summary>Цена</summary>
        [Json("p")]
        public Resources Price;

        /// <summary>Цена до скидки</summary>
        [Json("o")]
        public Resources OriginalPrice;
    }

    /// <summary>
    /// A boost that raises a favourite-users limit by BoostValue for the given price.
    /// </summary>
    public class ExtraFavoriteUsersBoostType
    {
        /// <summary>Тип буста</summary>
        [Json("i")]
        public ExtraFavoriteUsersBoostTypeId TypeId;

        /// <summary>Цена</summary>
        [Json("r")]
        public Resources Price;

        /// <summary>Величина буста</summary>
        [Json("b")]
        public int BoostValue;

        public ExtraFavoriteUsersBoostTypeId Id { get { return TypeId; } }

        public int Amount { get { return BoostValue; } }

        public int ProtoCrystalsPrice { get { return (int)Price.BlackCrystals; } }
    }
    
    /// <summary>
    /// Per-user state of a black market offer.
    /// </summary>
    public class UserBlackMarketItem
    {
        [Json("i")]
        public BlackMarketItemId Id;
        
        [Json("p")]
        public bool IsBought;

        // The later client reads the item id under these names.
        public int Key { get { return (int)Id; } }

        public BlackMarketItemId TypeId { get { return Id; } }

        public UserBlackMarketItem(int id, bool isBought)
        {
            // The raw id is cast to the enum with no check that it is defined.
            Id = (BlackMarketItemId) id;
            IsBought = isBought;
        }
    }
}
