/*
 * View form for PvpQuestContext; its Type property reports FormType.PvpQuestForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.PVPQuest;
using Assets.ViewModel.Forms.PVPQuest;

namespace Assets.Views.Forms
{
    public class PvpQuestForm : Base.Common.Form<PvpQuestContext>
    {
        public override FormType Type
        {
            get { return FormType.PvpQuestForm; }
        }
    }
}
