using InventoryItemTypeInfo = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.InventoryItemTypeInfo;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes
{
    public partial class SceneObjectType
    {
        /// <summary>
        /// Each Is* flag only tests whether its info block was present in the data. Nothing here
        /// stops more than one being set.
        /// </summary>
        public bool IsTechnology { get { return TechnologyInfo != null; } }

        public bool IsBuilding { get { return BuildingInfo != null; } }

        public bool IsTroop { get { return TroopsInfo != null; } }

        public bool IsGem { get { return GemInfo != null; } }

        public bool IsInventoryItem { get { return InventoryItemInfo != null; } }

        /// <summary>
        /// SceneObject.TypeId holds this value, and StaticData.GetObjectType looks types up by it.
        /// </summary>
        [Json("i")]
        public int Id;

        [Json("n")]
        public LocalizedText Name;

        [Json("d")]
        public LocalizedText Description;

        [Json("e")]
        public LocalizedText DescriptionExteneded;

        [Json("gi")]
        public GraphicsTypeInfo GraphicsInfo;

        [Json("si")]
        public SaleableTypeInfo SaleableInfo;

        [Json("bi")]
        public BuildingTypeInfo BuildingInfo;

        [Json("ti")]
        public TroopsTypeInfo TroopsInfo;

        [Json("ci")]
        public TechnologyTypeInfo TechnologyInfo;

        [Json("di")]
        public DrawingTypeInfo DrawingInfo;

        [Json("ai")]
        public ArtifactTypeInfo ArtifactInfo;

        [Json("mi")]
        public GemTypeInfo GemInfo;

        [Json("ii")]
        public InventoryItemTypeInfo InventoryItemInfo;
    }
}
