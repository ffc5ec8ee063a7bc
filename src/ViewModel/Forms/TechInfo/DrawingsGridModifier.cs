/*
 * Keeps a GridLayout's items per line in step with the size of a bound collection: Bind subscribes
 * to the collection at Path, Unbind detaches, and each change sets the line width before the base
 * handling.
 */
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls;
using Assets.Views.Controls.Layouts;

namespace Assets.ViewModel.Forms.TechInfo
{
    public class DrawingsGridModifier : NguiBinding
    {
        private GridLayout _gridLayout;
        private Collection _drawings;

        public DrawingsGridModifier()
        {
        }

        protected override void Bind()
        {
            _gridLayout = GetComponent<GridLayout>();
            _drawings = FindCollection(Path);
            if (_drawings != null)
                _drawings.OnItemsChanged += OnChange;
        }

        protected override void Unbind()
        {
            if (_drawings != null)
                _drawings.OnItemsChanged -= OnChange;
        }

        protected override void OnChange()
        {
            if (_drawings == null)
                return;

            var itemsCount = _drawings.ItemsCount;
            // The 6 check runs last and wins: 12 items give 6 per line, 8 give 4, an empty
            // collection gives 6, and 7 keeps the previous value.
            if (itemsCount % 4 == 0)
            {
                _gridLayout.MaxPerLine = 4;
            }
            if (itemsCount % 6 == 0)
            {
                _gridLayout.MaxPerLine = 6;
            }
            base.OnChange();
        }
    }
}
