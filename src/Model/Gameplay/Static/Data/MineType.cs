/*
 * Static definition of a mine type, whose Kind is derived from the resource type it holds.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class MineType
	{
		[Json("i")]
		public int TypeId;

		[Json("l")]
		public int Level;

		[Json("n")]
		public LocalizedText TypeName;

		[Json("r")]
		public ResourceTypeId? ResourceType;

		[Json("u")]
		public string Url;

		[Json("s")]
		public string SmallUrl;

        /// <summary>
        /// For example, ResourceType Titanite gives MineKindId.Titanite, and each of the five
        /// mapped resource types maps to the kind of the same name.
        /// </summary>
        public MineKindId Kind
        {
            get
            {
                // A mine with no resource type is an artifact mine.
                if (ResourceType == null)
                    return MineKindId.Artifact;
                switch(ResourceType)
                {
                    case ResourceTypeId.Uranium: return MineKindId.Uranium;
                    case ResourceTypeId.Titanite: return MineKindId.Titanite;
                    case ResourceTypeId.Money: return MineKindId.Money;
                    case ResourceTypeId.GoldMoney: return MineKindId.GoldMoney;
                    case ResourceTypeId.Biochips: return MineKindId.Biochips;
                }
                // Any resource type without a case above throws ArgumentException.
                throw new ArgumentException("Unknown mine type kind");
            }
        }
    }
}
