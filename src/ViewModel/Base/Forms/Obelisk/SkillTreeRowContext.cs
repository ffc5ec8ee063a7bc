/*
 * Groups three skill item contexts into one row of the skill tree, built either from items the
 * caller passes or, through the parameterless constructor, from three new empty ones.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Forms.Obelisk
{
    public class SkillTreeRowContext : RefreshableContext
    {
        public readonly SkillsItemContext First = new SkillsItemContext();
        public readonly SkillsItemContext Second = new SkillsItemContext();
        public readonly SkillsItemContext Third = new SkillsItemContext();

        /// <summary>
        /// Delegates to the three-item constructor, which assigns the items.
        /// </summary>
        public SkillTreeRowContext() : this(new SkillsItemContext(), new SkillsItemContext(), new SkillsItemContext())
        {
        }

        public SkillTreeRowContext(SkillsItemContext first, SkillsItemContext second, SkillsItemContext third)
        {
            First = first;
            Second = second;
            Third = third;
        }
    }
}
