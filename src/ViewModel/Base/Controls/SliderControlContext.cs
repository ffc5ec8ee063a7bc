using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// Picks how many items to buy or use, from one up to MaxValue; the view reports moves through
    /// OnValueChanged.
    /// </summary>
    public class SliderControlContext : SimpleContext
    {
        public readonly IntProperty MinValue = new IntProperty(1);
        public readonly IntProperty MaxValue = new IntProperty(1);
        public readonly IntProperty SelectedValue = new IntProperty(1);

        public event Action<int> OnSelectedValueChanged;

        private Resources _price;
        private SliderSelectableType _type;

        /// <summary>
        /// Range of one to maxValue, starting at one.
        /// </summary>
        public void Set(int maxValue)
        {
            MaxValue.Set(Math.Max(1, maxValue));
            OnValueChanged(1);
        }

        /// <summary>
        /// Range limited by the gold the user has for the price, and for construction blocks also
        /// by how many may still be bought.
        /// </summary>
        public void Set(UserReadContext user, Resources price, SliderSelectableType type)
        {
            _price = price;
            _type = type;
            Reset(user);
        }

        public void Reset(UserReadContext user)
        {
            var max = _price != null && _price.GoldMoney > 0 ? (int)(user.Resources.Raw.GoldMoney / _price.GoldMoney) : int.MaxValue;
            if (_type == SliderSelectableType.ConstructionBlock)
                max = Math.Min(max, StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user));
            Set(max);
        }

        public void OnValueChanged(int value)
        {
            value = Math.Max(MinValue.Value, Math.Min(MaxValue.Value, value));
            SelectedValue.Set(value);
            if (OnSelectedValueChanged != null)
                OnSelectedValueChanged(value);
        }
    }
}
