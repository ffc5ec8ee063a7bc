/*
 * View form for QuestsContext, typed FormType.QuestsForm, with three widget fields assigned from
 * the Unity scene.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Quests;

namespace Assets.Views.Forms
{
    public class QuestsForm : Base.Common.Form<QuestsContext>
    {
        public UIWidget QuestsContainer;

        public UIWidget CloseButton;

        public UIWidget RecommendedQuest;

        public override FormType Type
        {
            get { return FormType.QuestsForm; }
        }
    }
}
