/*
 * Represents one selectable emblem background in a picker. Setting an id derives both the image
 * name and the mask name from it, and a click queues that id on OnClick for any listeners.
 */
using Assets.Model.Common.Events;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.Embassy.Emblem
{
    public class AllianceEmblemBackgroundContext: SimpleContext
    {
        public readonly StringProperty BackgroundImageName = new StringProperty();
        public readonly StringProperty BackgroundImageMaskName = new StringProperty();

        public int Id;
        public EventNoExcept<int> OnClick = new EventNoExcept<int>();

        public readonly BoolProperty IsSelected = new BoolProperty();

        public AllianceEmblemBackgroundContext()
        {
        }

        /// <summary>
        /// Returns this so creation and Set can be chained.
        /// </summary>
        public AllianceEmblemBackgroundContext Set(int backgroundId)
        {
            BackgroundId = backgroundId;
            return this;
        }

        /// <summary>
        /// Write-only setter that keeps Id and both image names in step, so a click always reports
        /// the background being shown.
        /// </summary>
        public int BackgroundId
        {
            set
            {
                Id = value;
                BackgroundImageName.Set(AllianceEmblemData.GenerateBackgroundImageName(value));
                BackgroundImageMaskName.Set(AllianceEmblemData.GenerateBackgroundImageMaskName(value));
            }
        }

        public void OnClickSelect()
        {
            // OnClick is a public field, so it may have been set to null.
            if (OnClick != null)
                OnClick.Enqueue(Id);
        }
    }
}
