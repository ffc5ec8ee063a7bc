using Assets.Model.Common.Events;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Forms.Embassy.Emblem
{
    /// <summary>
    /// One selectable colour swatch; a click reports Index, which only the Set method updates.
    /// </summary>
    public class AllianceEmblemColorContext: SimpleContext
    {
        public readonly Property<Color> Color = new Property<Color>();

        public int Index;
        public EventNoExcept<int> OnClick = new EventNoExcept<int>();
        public readonly BoolProperty IsSelected = new BoolProperty();

        public AllianceEmblemColorContext()
        {
        }

        public AllianceEmblemColorContext Set(int colorId)
        {
            Color.Set(AllianceEmblemData.GetColorById(colorId));
            Index = colorId;
            return this;
        }

        /// <summary>
        /// This setter changes only the shown colour, not Index, so clicks keep reporting the old
        /// id.
        /// </summary>
        public int ColorId { set
        {
            Color.Set(AllianceEmblemData.GetColorById(value));
        }}

        public void OnClickSelect()
        {
            if (OnClick != null)
                OnClick.Enqueue(Index);
        }
    }
}
