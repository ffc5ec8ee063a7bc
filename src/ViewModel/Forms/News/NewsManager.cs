using Assets.Model;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.News
{
	/// <summary>
	/// On entering the main scene, opens the news form on the newest global message the user has
	/// not read, if any.
	/// </summary>
	public class NewsManager
	{
		public void Init()
		{
			if (!AppModel.IsActive) return;

			NewsContext.State state = null;
			using (var user = AppModel.ReadUser())
			{
				var messages = user.Messages.GlobalMessages;
				for (var i = 0; messages != null && i < messages.Count; i++)
				{
					GlobalMessage message = messages[i];
					if (user.Messages.IsRead(message)) continue;
					if (state == null || message.Id > state.Message.Id)
						state = new NewsContext.State { Message = message, Index = i };
				}
			}
			if (state != null)
				AppViewModel.Forms.Open(FormType.NewsForm, state);
		}
	}
}
