/*
 * Builds the dragon ability tree as a grid of rows with three cells each, laid out from the static
 * tree data. Layout happens once in Initialize. Each Refresh, which is wired to dragon changes,
 * updates the point count and the second-tree flag and has every filled cell recompute its state
 * from the user's data. Cells with no ability type are still created but are skipped when the tree
 * refreshes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.TechTreeControl;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonAbilitiesTreeContext : RefreshableContext
    {
        public readonly IntProperty DragonPoints = new IntProperty();
        public readonly Collection<TreeRowContext<DragonAbilitiesTreeItemContext>> AbilitiesTreeRows = new Collection<TreeRowContext<DragonAbilitiesTreeItemContext>>();
        public readonly IntProperty ScrollIndex = new IntProperty();
        /// <summary>
        /// True as soon as the dragon owns any ability that belongs to the second tree; false when
        /// it has no ability list at all.
        /// </summary>
        public readonly BoolProperty IsSecondTreeResearched = new BoolProperty();

        protected override void Initialize(UserReadContext user)
        {
            InitializeTree();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Dragon.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            DragonPoints.Set((int)user.Dragon.Points);
            RefreshAllTechnologies(user);            
            IsSecondTreeResearched.Set(user.Dragon.Abilities != null && user.Dragon.Abilities.Any(ability => ability.AbilityType.TreeId == AbilityTreeId.Tree2));
        }

        protected void InitializeTree()
        {
            var rows = new List<TreeRowContext<DragonAbilitiesTreeItemContext>>();
            foreach (var treeElement in StaticData.Current.DragonAbilitiesData.TreeData)
                InitTreeItem(treeElement, rows);

            AbilitiesTreeRows.Set(rows);
        }

        protected void InitTreeItem(TreeElement treeElement, List<TreeRowContext<DragonAbilitiesTreeItemContext>> rows)
        {
            // Tree coordinates are 1-based. An element at X=2, Y=4 lands in row index 3, column
            // index 1.
            int treeColumn = treeElement.X - 1;
            int treeRow = treeElement.Y - 1;
            // Missing rows are added as three empty cells each, so gaps in the data stay as blank
            // cells and rows can arrive in any order.
            while (rows.Count <= treeRow)
                rows.Add(new TreeRowContext<DragonAbilitiesTreeItemContext>(new DragonAbilitiesTreeItemContext(), new DragonAbilitiesTreeItemContext(), new DragonAbilitiesTreeItemContext()));

            var treeContext = rows[treeRow][treeColumn];
            // The null check skips positions where the row gives back no cell.
            treeContext?.Set(treeElement);
        }

        private void RefreshAllTechnologies(UserReadContext user)
        {
            foreach (var row in AbilitiesTreeRows)
            {
                foreach (var context in row)
                {
                    RefreshTechnology(user, context);
                }
            }
        }

        private void RefreshTechnology(UserReadContext user, DragonAbilitiesTreeItemContext context)
        {
            // Empty cells have no type and are left as they are.
            if (context.Type == null) return;

            // The cell's ability type id is used to look up the user's technology entry; without a
            // match the cell is not refreshed.
            var tech = user.Technologies[context.Type.Id];
            if (tech == null) return;

            // Looks the cell up again by the entry's type id, which yields the first cell in row
            // order whose type has that id, then recomputes it.
            var ctx = FindTechTreeElementContext(tech.TypeId);
            ctx?.SetValues(user);
        }

        /// <summary>
        /// Linear scan over all rows and cells; returns null when no cell holds the given type id.
        /// </summary>
        private DragonAbilitiesTreeItemContext FindTechTreeElementContext(int typeId)
        {
            foreach (var row in AbilitiesTreeRows)
            {
                foreach (var context in row)
                {
                    if (context.Type != null && context.Type.Id == typeId)
                        return context;
                }
            }

            return null;
        }
    }
}
