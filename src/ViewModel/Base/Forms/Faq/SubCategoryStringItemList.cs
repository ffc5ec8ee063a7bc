/*
 * Holds a titled text entry and joins the two into one "Title: Text" string.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Faq
{
    public class SubCategoryStringItemList : SimpleContext, ISettableContext<string>
    {
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Text = new StringProperty();

        public SubCategoryStringItemList()
        {
        }

        /// <summary>
        /// Only the title is set here, and Text keeps its current value.
        /// </summary>
        public void Set(string title)
        {
            Title.Set(title);
        }

        public string GetInputText()
        {
            // For example, a title of "Device" and a text of "Phone" give "Device: Phone".
            return string.Format("{0}: {1}", Title.Value, Text.Value);
        }
    }
}
