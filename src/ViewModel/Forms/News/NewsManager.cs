using Assets.Model;
using Assets.ViewModel.Base;
using Assets.ViewModel;

namespace Assets.ViewModel.Forms.News
{
	/// <summary>
	/// On entering the main scene, opens the news form on the global message the user is due to
	/// see, if any.
	/// </summary>
	public class NewsManager
	{
		public void Init()
		{
			if (!AppModel.IsActive) return;

			NewsContext.State state = null;
			using (var user = AppModel.ReadUser())
			{
				var pair = user.Messages.GetShowingMessage();
				if (pair != null)
					state = new NewsContext.State { Message = pair.Message, Index = pair.Index };
			}
			if (state != null)
				AppViewModel.Forms.Open(FormType.NewsForm, state);
		}
	}
}
