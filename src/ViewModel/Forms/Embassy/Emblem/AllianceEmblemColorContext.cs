using Assets.Model.Common.Events;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Forms.Embassy.Emblem
{
    /// <summary>
    /// One selectable colour swatch; a click reports Index.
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
        /// Sets the shown colour and Index together, so clicks report the new id.
        /// </summary>
        public int ColorId { set
        {
            Color.Set(AllianceEmblemData.GetColorById(value));
            Index = value;
        }}

        public void OnClickSelect()
        {
            if (OnClick != null)
                OnClick.Enqueue(Index);
        }
    }
}
