/*
 * Quests list form bound to QuestsContext. It exposes three widget references for assignment and
 * otherwise only reports its form type.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class QuestsForm : Form<Assets.ViewModel.Base.Forms.Quests.QuestsContext>
	{
		public UIWidget QuestsContainer;

		public UIWidget CloseButton;

		public UIWidget RecommendedQuest;

		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.QuestsForm;
			}
		}
	}
}
