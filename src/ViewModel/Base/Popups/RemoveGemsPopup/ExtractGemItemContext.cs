/*
 * Fills one gem-extractor tile with its icon, owned count and selection marker, taking all values
 * from ExtractGemHelper.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Popups.RemoveGemsPopup
{
    public class ExtractGemItemContext : SimpleContext
    {
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly BoolProperty SelectionVisibility = new BoolProperty();

        public void Set(UserReadContext user, BlackMarketItem item, ExtractorType extractorType)
        {
            int count = ExtractGemHelper.GetExtractGemItemsCount(user, item);

            IconIndex.Set((int)ExtractGemHelper.GetExtractItemType(item, extractorType));
            Count.Set(count);
            // A free extractor stays selectable with no items owned; any other type needs at least
            // one.
            SelectionVisibility.Set(extractorType == ExtractorType.FreeExtractor || count > 0);
        }

    }
}
