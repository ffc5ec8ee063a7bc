/*
 * Represents one selectable logo in the emblem picker: its id sets the displayed logo image name,
 * and a click queues that id on OnClick.
 */
using Assets.Model.Common.Events;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.Embassy.Emblem
{
    public class AllianceEmblemLogoContext: SimpleContext
    {
        public readonly StringProperty LogoImageName = new StringProperty();

        public int Id;
        public EventNoExcept<int> OnClick = new EventNoExcept<int>();
        public readonly BoolProperty IsSelected = new BoolProperty();

        public AllianceEmblemLogoContext()
        {
        }

        /// <summary>
        /// Unlike AllianceEmblemData.LogoId, there is no range check here; any id produces an image
        /// name.
        /// </summary>
        public AllianceEmblemLogoContext Set(int logoId)
        {
            LogoImageName.Set(AllianceEmblemData.GenerateLogoImageName(logoId));
            Id = logoId;
            return this;
        }

        /// <summary>
        /// Sets the picture and Id together, so clicks report the new id.
        /// </summary>
        public int LogoId { set
        {
            LogoImageName.Set(AllianceEmblemData.GenerateLogoImageName(value));
            Id = value;
        }}

        public void OnClickSelect()
        {
            // OnClick is a public field, so it may have been reassigned to null.
            if (OnClick != null)
                OnClick.Enqueue(Id);
        }
    }
}
