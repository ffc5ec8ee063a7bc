/*
 * Builds a grid of three-column rows from the static technology tree data, placing each element by
 * its 1-based X and Y, and does this only once. After that, every Refresh asks each filled cell
 * whose technology the user holds to recompute its values. The context subscribes to the user's
 * technology changes, so those changes lead to a Refresh. ScrollIndex is taken from the active
 * wizard when the context is enabled during either of two wizards, and it is reset to 0 on
 * disable.
 */
using System;
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.Forms.ScientificCenter
{
    public class TechTreeContext : RefreshableContext
    {
        public readonly Collection<TechTreeRowContext> TechTreeRows = new Collection<TechTreeRowContext>();
        public BoolProperty IsScrollTop = new BoolProperty();
        public readonly IntProperty ScrollIndex = new IntProperty();

        /// <summary>
        /// Stays true until the grid is built, so a Refresh that runs before static data is loaded
        /// builds nothing and a later Refresh tries again.
        /// </summary>
        private bool _isInitialize = true;

        public void Set(int index)
        {
            ScrollIndex.Set(index);
        }

        protected override void OnEnabled()
        {
            if (AppViewModel.MainScene.Context.Wizard.Utils.ScientificWizardActive || AppViewModel.MainScene.Context.Wizard.Utils.BuyDrawingWizardActive)
            {
                ScrollIndex.Set(AppViewModel.MainScene.Context.Wizard.ActiveWizard.ScrollIndex);
            }
        }

        protected override void OnDisabled()
        {
            ScrollIndex.Set(0);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_isInitialize && StaticData.Current != null)
            {
                var rows = new List<TechTreeRowContext>();
                // Holds the highest zero-based row seen so far; the while loop below pads rows so
                // that row can be indexed even when elements arrive out of order. For example, a
                // first element at Y=3 gives r=2 and grows rows to 3 entries, and rows 0 and 1
                // stay empty until later elements fill them.
                int maxRow = 0;
                foreach (TreeElement treeElement in StaticData.Current.TechnologyTreeData)
                {
                    int c = treeElement.X - 1;
                    int r = treeElement.Y - 1;
                    if (r > maxRow)
                    {
                        maxRow = r;
                    }
                    while (rows.Count <= maxRow)
                    {
                        rows.Add(new TechTreeRowContext());
                    }
                    TechTreeRowContext row = rows[r];
                    // Only X values 1 to 3 land in a cell and any other X is dropped; a second
                    // element at the same X and Y goes through Set again and overwrites the cell's
                    // data element.
                    if (c == 0)
                    {
                        row.First.Set(treeElement);
                    }
                    else if (c == 1)
                    {
                        row.Second.Set(treeElement);
                    }
                    else if (c == 2)
                    {
                        row.Third.Set(treeElement);
                    }
                }
                TechTreeRows.Set(rows);
                _isInitialize = false;
            }
            // Runs on every Refresh, including the first one that builds the grid.
            RefreshAllTechnologies(user);
        }

        private void RefreshTechnology(UserReadContext user, SceneObject so) 
        {
            TechTreeElementContext techTreeElementContext = FindTechTreeElementContext(so.TypeId);
            if (techTreeElementContext != null)
            {
                techTreeElementContext.SetValues(user);
            }
        }

        private void RefreshAllTechnologies(UserReadContext user) 
        {
            foreach (TechTreeRowContext row in TechTreeRows)
            {
                TestAndRefresh(user, row.First);
                TestAndRefresh(user, row.Second);
                TestAndRefresh(user, row.Third);
            }
        }

        /// <summary>
        /// Scans the rows in order and returns the first cell whose type id matches, or null when
        /// no cell holds that type.
        /// </summary>
        private TechTreeElementContext FindTechTreeElementContext(int typeId)
        {
            foreach (TechTreeRowContext row in TechTreeRows)
            {
                if (row.First.Type != null && row.First.Type.Id == typeId)
                {
                    return row.First;
                }
                if (row.Second.Type != null && row.Second.Type.Id == typeId)
                {
                    return row.Second;
                }
                if (row.Third.Type != null && row.Third.Type.Id == typeId)
                {
                    return row.Third;
                }
            }
            return null;
        }

        private void TestAndRefresh(UserReadContext user, TechTreeElementContext context)
        {
            // Empty cells, and those whose technology the user doesn't hold, are skipped.
            if (context.Type != null && user.Technologies[context.Type.Id] != null)
                RefreshTechnology(user, user.Technologies[context.Type.Id]);
        }
    }
}
