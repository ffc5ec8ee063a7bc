/*
 * Looks up the property at Path as an IntProperty and subscribes OnChange to its change event.
 */
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/ScrollToPositionBinding")]
    public class ScrollToPositionBinding : NguiBinding
    {
        public ScrollView Panel;
        private IntProperty _index;
        protected override void Bind()
        {
            // The explicit cast throws InvalidCastException if the property at Path is of another
            // type; a null result passes through to the check below.
            _index = (IntProperty)FindProperty(Path);
            if(_index == null)
            {
                return;
            }
            _index.OnChange += OnChange;
        }
        protected override void OnChange()
        {
            
        }
        
        
    }
}
