/*
 * Automatically opens the news form at priority 5 when the user has a message to show, putting
 * that message and its index into the form state.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Forms.News;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public class AutoOpenNewsFormQuery : AutoOpenFormQuery
  {
    public AutoOpenNewsFormQuery()
      : base(FormType.NewsForm, priority: 5)
    {
    }

    [UsedImplicitly]
    protected override bool TryOpenImpl(UserReadContext user)
    {
      // The treasure box and aggressive pack queries make the same call at construction to
      // suppress themselves while such a message exists.
      var m = user.Messages.GetShowingMessage();
      if(m == null)
        return false;

      AppViewModel.Forms.Open(FormType.NewsForm, new NewsContext.State
      {
        Message = m.Message,
        Index = m.Index,
      });
      return true;
    }
  }
}
