/*
 * Dragon ability tree panel. On initialization it builds a grid from the static tree data, with
 * three cells per row. Each refresh shows the dragon's points and updates each cell whose type has
 * a matching entry in the user's technologies. It also flags whether any owned ability belongs to
 * the second tree. Subscribing to dragon changes drives these refreshes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.TechTreeControl;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Stormfall.Common;
using Assets.ViewModel.Base.Forms.Dragon;

namespace Assets.ViewModel.Stormfall.Forms.Dragon
{
   public class DragonAbilitiesTreeContext : RefreshableContext
   {
      public readonly IntProperty DragonPoints = new IntProperty();

      public readonly Collection<TreeRowContext<DragonAbilitiesTreeItemContext>> AbilitiesTreeRows = new Collection<TreeRowContext<DragonAbilitiesTreeItemContext>>();

      public readonly IntProperty ScrollIndex = new IntProperty();

      public readonly BoolProperty IsSecondTreeResearched = new BoolProperty();

      /// <summary>
      /// Инициализация разовыми данными
      /// </summary>
      protected override void Initialize(Model.Gameplay.UserReadContext user)
      {
         InitializeTree();
      }

      protected override void Subscribe(Model.Gameplay.UserReadContext user)
      {
         Subscriber.Enable(user.Dragon.OnChanged);
      }

      protected override void Refresh(Model.Gameplay.UserReadContext user)
      {
         // The cast truncates any fractional point value.
         DragonPoints.Set((int)user.Dragon.Points);
         RefreshAllTechnologies(user);
         // False when the ability list is null; true as soon as any owned ability's type is in
         // Tree2.
         IsSecondTreeResearched.Set(user.Dragon.Abilities != null &&
                                    user.Dragon.Abilities.Any(ability => ability.AbilityType.TreeId == AbilityTreeId.Tree2));
      }

      protected void InitializeTree()
      {
         var rows = new List<TreeRowContext<DragonAbilitiesTreeItemContext>>();

         foreach (TreeElement treeData in StaticData.Current.DragonAbilitiesData.TreeData)
         {
            InitTreeItem(treeData, rows);
         }

         AbilitiesTreeRows.Set(rows);
      }

      /// <summary>
      /// Places an element at its 1-based X and Y. Rows of three empty cells are appended until row
      /// Y-1 exists. Example: with two rows, an element at X=2, Y=4 adds two rows and fills
      /// rows[3][1].
      /// </summary>
      protected void InitTreeItem(TreeElement treeElement, List<TreeRowContext<DragonAbilitiesTreeItemContext>> rows)
      {
         int xCoord = treeElement.X - 1;
         int yCoord = treeElement.Y - 1;

         while (rows.Count <= yCoord)
         {
            rows.Add(new TreeRowContext<DragonAbilitiesTreeItemContext>(
               new DragonAbilitiesTreeItemContext(),
               new DragonAbilitiesTreeItemContext(),
               new DragonAbilitiesTreeItemContext()
               ));
         }

         DragonAbilitiesTreeItemContext elementContext = rows[yCoord][xCoord];
         // The element is set only when the indexer returns a cell.
         if (elementContext != null)
            elementContext.Set(treeElement);
      }

      private void RefreshAllTechnologies(Model.Gameplay.UserReadContext user)
      {
         foreach (var row in AbilitiesTreeRows)
         {
            foreach (DragonAbilitiesTreeItemContext context in row)
            {
               RefreshTechnology(user, context);
            }
         }
      }
      
      /// <summary>
      /// Skips empty cells and types with no technology entry for the user. The cell to update is
      /// found again by the technology's TypeId.
      /// </summary>
      private void RefreshTechnology(Model.Gameplay.UserReadContext user, DragonAbilitiesTreeItemContext context)
      {
         if (context.Type == null)
            return;

         SceneObject technology = user.Technologies[context.Type.Id];
         if (technology == null)
            return;

         DragonAbilitiesTreeItemContext elementContext = FindTechTreeElementContext(technology.TypeId);

         if (elementContext != null)
            elementContext.SetValues(user);
      }

      /// <summary>
      /// Scans row by row and returns the first cell whose type id matches, or null when none does.
      /// </summary>
      private DragonAbilitiesTreeItemContext FindTechTreeElementContext(int typeId)
      {
         foreach (var row in AbilitiesTreeRows)
         {
            foreach (DragonAbilitiesTreeItemContext context in row)
            {
               if (context.Type != null && context.Type.Id == typeId)
                  return context;
            }
         }

         return null;
      }
   }
}
