/*
 * Represents one row in the FAQ list, which is either a knowledge-base category or an article, as
 * chosen by which field of its State is set. Set picks the label, and a click opens either a
 * nested FAQ form for the category or the article form.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.ViewModel.Base.Forms.Faq
{
    public class FaqCategoryListItem : SimpleContext, ISettableContext<FaqCategoryListItem.State>
    {
        public class State
        {
            public KnowledgebaseCategory CategoryInfo;
            public KnowledgebaseArticle ArticleInfo;
        }

        public readonly StringProperty Name = new StringProperty();
        private State _currentInfo;

        public void Set(State info)
        {
            _currentInfo = info;
            // A non-null category wins. Otherwise the article is used, so State needs at least one
            // of the two set.
            Name.Set(_currentInfo.CategoryInfo != null ? _currentInfo.CategoryInfo.Title : _currentInfo.ArticleInfo.Subject);
        }

        public void OnCategoryClick()
        {
            if (_currentInfo.CategoryInfo != null)
            {
                // Opens another FAQ form with the category as its state, which lets the user drill
                // down through nested categories.
                AppViewModel.Forms.Open(FormType.FaqForm, _currentInfo.CategoryInfo);
                
            }
            else
            {
                AppViewModel.Forms.Open(FormType.FaqArticleForm,
                    new FaqArticleFormContext.State { Article = _currentInfo.ArticleInfo });
            }
        }
    }
}
