/*
 * Quest info form specialised to StormfallQuestInfoContext; all behavior comes from the generic
 * base.
 */
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.Views.Base.Forms
{
	public class StormfallQuestInfoForm : QuestInfoForm<StormfallQuestInfoContext>
	{
	}
}
