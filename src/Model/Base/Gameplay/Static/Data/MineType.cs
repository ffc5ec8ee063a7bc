/*
 * Serialized static definition of a mine: type id, level, localized name, optional resource type
 * and two image URLs. Kind is derived from ResourceType. A null resource type means an artifact
 * mine. Uranium, Titanite, Money, GoldMoney and Biochips each map to the kind of the same name.
 * Any other resource type throws ArgumentException, so static data must not give a mine an
 * unlisted resource.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class MineType
    {
        [JsonAttribute("i")]
        public int TypeId;
        [JsonAttribute("l")]
        public int Level;
        [JsonAttribute("n")]
        public LocalizedText TypeName;
        [JsonAttribute("r")]
        public ResourceTypeId? ResourceType;
        [JsonAttribute("u")]
        public string Url;
        [JsonAttribute("s")]
        public string SmallUrl;

        public MineKindId Kind
        {
            get
            {
                // A missing resource type, rather than a dedicated flag, is what marks a mine as
                // an artifact mine.
                if (ResourceType == null)
                {
                    return MineKindId.Artifact;
                }
                if (ResourceType != null)
                {
                    switch ((ResourceTypeId) ResourceType)
                    {
                        case ResourceTypeId.Uranium:
                            return MineKindId.Uranium;
                        case ResourceTypeId.Titanite:
                            return MineKindId.Titanite;
                        case ResourceTypeId.Money:
                            return MineKindId.Money;
                        case ResourceTypeId.GoldMoney:
                            return MineKindId.GoldMoney;
                        case ResourceTypeId.Biochips:
                            return MineKindId.Biochips;
                    }
                }
                // Reached only for a resource type that the switch does not list.
                throw new ArgumentException("Unknown mine type kind");
            }
        }
    }
}
