/*
 * Holds one row of the gem-extraction list. Set works out the action from the extractor type and
 * the owned count. It stores that action and the item id, then fills the nested tile and the
 * texts. Click later reports the stored action and id to every handler added through
 * AddOnClickHandler, so the row must be Set before it is clicked.
 */
using System;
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
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Popups.RemoveGemsPopup
{
    public class ExtractGemListItemContext : SimpleContext, ISettableContext2<ExtractGemListItemContext.Params>
    {
        public struct Params
        {
            public BlackMarketItem Item;
            public long GemId;
            public ExtractorType ExtractorType;
        }

        public Action<ExtractorActionType, int?> OnClick;

        private ExtractorActionType _actionType;
        private int? _itemId;

        public readonly ExtractGemItemContext Item = new ExtractGemItemContext();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly IntProperty ExtractorActionTypeId = new IntProperty();
        public readonly IntProperty ExtractorTypeId = new IntProperty();
        public readonly ResourcesContext Resources = new ResourcesContext();

        public void Set(UserReadContext user, Params data)
        {
            var count = ExtractGemHelper.GetExtractGemItemsCount(user, data.Item);
            _actionType = ExtractGemHelper.GetExtractGemActionType(data.ExtractorType, count);
            // A row without an item reports a null id to the click handlers.
            _itemId = data.Item == null ? null : (int?) data.Item.Id;

            // A price is shown only for the GoToMarket action when an item exists; every other
            // case clears Resources with null.
            Resources.Set(_actionType != ExtractorActionType.GoToMarket || data.Item == null
                ? null
                : data.Item.GetPrice(user));

            Item.Set(user, data.Item, data.ExtractorType);
            Name.Set(ExtractGemHelper.GetExtractorName(data.ExtractorType, data.Item));
            Description.Set(ExtractGemHelper.GetExtractGemDescriptionText(data.Item, data.ExtractorType));
            ButtonText.Set(ExtractGemHelper.GetExtractGemButtonText(_actionType));
            ExtractorActionTypeId.Set((int) _actionType);
            ExtractorTypeId.Set((int) data.ExtractorType);
        }

        /// <summary>
        /// Handlers accumulate with +=, so calling this twice runs both. It returns the row so
        /// calls can be chained.
        /// </summary>
        public ExtractGemListItemContext AddOnClickHandler(Action<ExtractorActionType, int?> handler)
        {
            OnClick += handler;
            return this;
        }

        public void Click()
        {
            // With no handler attached, a click does nothing.
            if (OnClick != null)
            {
                OnClick(_actionType, _itemId);
            }
        }

    }
}
