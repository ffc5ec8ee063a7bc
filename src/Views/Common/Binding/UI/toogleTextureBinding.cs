/*
 * Switches the sprite name of the UISprite on this object as a bound boolean changes: true picks
 * Texture_1 and false picks Texture_2.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Binding/Toogle Texture Binding")]
    [System.Serializable]
    public class ToogleTextureBinding : NguiBooleanBinding
    {
        public string Texture_1;
        public string Texture_2;

        private UISprite _uiSprite;

        protected override void OnAwake()
        {
            base.OnAwake();
            _uiSprite = gameObject.GetComponent<UISprite>();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            // Without a UISprite on this object, value changes are ignored.
            if (_uiSprite == null) return;

            _uiSprite.spriteName = newValue ? Texture_1 : Texture_2;
        }
    }
}
