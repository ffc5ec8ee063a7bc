/*
 * Confirms a purchase priced in a single resource. Set shows the text and publishes the amount and
 * a type index for either gold or black crystals, with gold taking priority. OnClick runs the
 * caller's action and closes the popup.
 */
using System;
using System.Collections.Generic;

using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Popups
{
    public class ResourceSpecifiedPurchaseConfirmationContext : PopupContext<ResourceSpecifiedPurchaseConfirmationContext.State>
    {
        public class State
        {
            public Resources Resources;
            public string Text;

            public Action OnClick;
        }

        public readonly StringProperty Text = new StringProperty();

        public readonly IntProperty ResourceCount = new IntProperty();

        public readonly IntProperty ResourceTypeId = new IntProperty();

        /// <summary>
        /// Maps a resource type to the index published through ResourceTypeId: BlackCrystals is 0
        /// and GoldMoney is 1.
        /// </summary>
        private readonly Dictionary<Assets.Model.Gameplay.Common.ResourceTypeId, int> _resourceIndex = new Dictionary<Assets.Model.Gameplay.Common.ResourceTypeId, int>
            {
                {Assets.Model.Gameplay.Common.ResourceTypeId.BlackCrystals, 0},
                {Assets.Model.Gameplay.Common.ResourceTypeId.GoldMoney, 1}
            };

        protected override void Set()
        {
            Text.Set(CurrentState.Text);

            // If both gold and black crystals are zero or less, the count and type keep their
            // earlier values.
            if (CurrentState.Resources.GoldMoney > 0)
            {
                ResourceCount.Set((int) CurrentState.Resources.GoldMoney);
                ResourceTypeId.Set(_resourceIndex[Assets.Model.Gameplay.Common.ResourceTypeId.GoldMoney]);
            }
            else if (CurrentState.Resources.BlackCrystals > 0)
            {
                ResourceCount.Set((int) CurrentState.Resources.BlackCrystals);
                ResourceTypeId.Set(_resourceIndex[Assets.Model.Gameplay.Common.ResourceTypeId.BlackCrystals]);
            }
        }

        public void OnClick()
        {
            // The callback is called without a null check, so State.OnClick must be set.
            CurrentState.OnClick();
            ClosePopup();
        }

        public void ClosePopup()
        {
            Close();
        }
    }
}
