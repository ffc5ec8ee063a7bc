/*
 * Fills the FAQ list for the knowledge-base category given as the form state. Refresh sets the
 * title, and GetItems builds a lazy sequence of subcategories followed by articles, which
 * CollectionUtils.Set turns into list items.
 */
using System.Collections.Generic;
using KayakoRestApi.Core.Knowledgebase;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Faq
{
    public class FaqFormContext : FormContext<KnowledgebaseCategory>
    {

        public readonly Collection<FaqCategoryListItem> ItemsCollection = new Collection<FaqCategoryListItem>();

        public FaqFormContext()
        {
        }
        #region Event Handlers

        protected override void Refresh(UserReadContext user)
        {
            // The generic FAQ title is always set first, so a root category or a missing category
            // still shows a title.
            TitleText.SetLocalizedValue("forms-faqForm-title");

            // With no category, the items from earlier stay in place.
            if (CurrentState == null)
                return;
            // A nested category, meaning one with a parent object and a non-zero parent id, shows
            // its own title instead of the generic one.
            if (CurrentState.ParentKnowledgebaseCategory != null && CurrentState.ParentKnowledgebaseCategoryId != 0)
            {
                TitleText.Set(CurrentState.Title);
                CollectionUtils.Set(ItemsCollection, GetItems());
            }
            else
            {
                CollectionUtils.Set(ItemsCollection, GetItems());
            }
        }
        
        #endregion

        /// <summary>
        /// A lazy iterator, so the support service is only asked for subcategories and articles
        /// once the collection enumerates it. Categories always come before articles.
        /// </summary>
        private IEnumerable<FaqCategoryListItem.State> GetItems()
        {
            var subCategories = AppViewModel.KayakoSupport.GetSubCategories(CurrentState);
            foreach (var knowledgebaseCategory in subCategories)
            {
                yield return new FaqCategoryListItem.State{ArticleInfo = null ,CategoryInfo = knowledgebaseCategory};
            }
            var articles = AppViewModel.KayakoSupport.GetArticles(CurrentState);
            foreach (var knowledgebaseArticle in articles)
            {
                yield return new FaqCategoryListItem.State { ArticleInfo = knowledgebaseArticle, CategoryInfo = null };
            }
        }
    }
}
