/*
 * Shows a single knowledge-base article from the Kayako support service. Refresh shows the subject
 * at once, blocks input with the waiting view and requests the article body. The callback unblocks
 * input and fills in the text.
 */
using KayakoRestApi.Core.Knowledgebase;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;

namespace Assets.ViewModel.Base.Forms.Faq
{
    public class FaqArticleFormContext : FormContext<FaqArticleFormContext.State>
    {
        public readonly StringProperty ArticleTitle = new StringProperty();
        public readonly StringProperty ArticleText = new StringProperty();

        public FaqArticleFormContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-faqArticleForm-title");
        }

        protected override void Refresh(UserReadContext user)
        {
            ArticleTitle.Set(CurrentState.Article.Subject);
            // Clears any text from an earlier article, so stale content is not shown while the
            // request is pending.
            ArticleText.Set(null);
            // Blocks the user while the request runs. Only the content callback unblocks it.
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
            AppViewModel.KayakoSupport.GetArticleContent(CurrentState.Article, s =>
            {
                AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                ArticleText.Set(s);
                // The subject is set again from the current state when the callback runs.
                ArticleTitle.Set(CurrentState.Article.Subject);
            });
        }

        public class State
        {
            public KnowledgebaseArticle Article;
        }
    }
}
