/*
 * Form page bound to DailyQuestsContext and registered under the DailyQuestsForm form type.
 */
using Assets.Model;
using Assets.ViewModel.Common.Contextes;
using Assets.Views.Common;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.Views.Base.Common;

namespace Assets.ViewModel.Forms.DailyQuests
{
	public class DailyQuestsForm : Page<DailyQuestsContext>
	{
		public override FormType Type { get { return FormType.DailyQuestsForm; } }
	}
}
