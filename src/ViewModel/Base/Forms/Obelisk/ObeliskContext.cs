/*
 * Drives the skill tree form: it lays the static tree elements out into rows of three cell
 * contexts, keeps every cell refreshed from the user's skills, and runs an edit mode where the
 * player marks skill levels to give back. Pending marks live in PointsToDiscardList, keyed by
 * skill type id. Cells read them through GetPointsToDiscard and GetDiscardedLevel, and the points
 * caption adds their sum. OnChange enters edit mode, cell discards go through DiscardPoint and
 * OnCancel leaves it. OnApply copies the pending counts to the user model, then confirms or
 * charges before a discard command runs; when that command finishes, edit mode ends and the form
 * is marked dirty.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.TechTreeControl;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Popups.BuyAndUseItemPopup;

#pragma warning disable 109

namespace Assets.ViewModel.Base.Forms.Obelisk
{
    public class ObeliskContext : FormContext<ObeliskContext>
    {
        /// <summary>
        /// One row per tree depth, each holding three cells; rows exist for every Y up to the
        /// deepest element, so cells that no tree element names keep a null Type.
        /// </summary>
        public readonly Collection<TreeRowContext<SkillsItemContext>> SkillTreeRows = new Collection<TreeRowContext<SkillsItemContext>>();
        public readonly BoolProperty ShowHelp = new BoolProperty();
        public readonly BoolProperty ChangeModeEnabled = new BoolProperty();
        public readonly StringProperty SkillPoints = new StringProperty();
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly BoolProperty EnableChangeButton = new BoolProperty();
        public readonly BoolProperty EnableFormSound = new BoolProperty();

        /// <summary>
        /// Sum of the pending marks, recomputed only while edit mode is on.
        /// </summary>
        public readonly IntProperty DiscardPointsCount = new IntProperty();

        /// <summary>
        /// Row to scroll to, set once when the tree is built.
        /// </summary>
        public readonly IntProperty ScrollIndex = new IntProperty();
        /// <summary>
        /// Flipped rather than set by OnUp, so every press changes its value.
        /// </summary>
        public readonly BoolProperty ScrollReset = new BoolProperty();

        private int _skillPoints;
        /// <summary>
        /// Skill type id to the number of levels marked for discard; an absent key means zero.
        /// DiscardPoint fills it, and CancelEditMode empties it.
        /// </summary>
        protected readonly Dictionary<int, int> PointsToDiscardList = new Dictionary<int, int>();

        /// <summary>
        /// Set by OnApply so that the next Refresh leaves edit mode; cleared again by
        /// CancelEditMode.
        /// </summary>
        private bool _cancelOnRefresh;

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-obelisk-title");

            // Without loaded static data there is no tree to build, so only the title is set.
            if (StaticData.Current == null)
            {
                return;
            }

            InitializeTree(user);

            if (AppModel.Triggers.Enabled)
            {
                AppModel.Triggers.SkillTreeOpened();
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Skills.OnChanged);
            Subscriber.Enable(user.Skills.OnDiscard);
        }

        protected override void Refresh(UserReadContext user)
        {
            // After an apply, the following refresh drops the pending marks and edit mode before
            // the cells are redrawn.
            if (_cancelOnRefresh)
            {
                CancelEditMode();
            }

            RefreshAllSkills(user);

            // While the app is active, the sound flag comes from the main scene; otherwise it
            // comes from the local setting, where any state but Disabled counts as on.
            EnableFormSound.Set(AppModel.IsActive ? (AppViewModel.MainScene.Context.IsSoundEnabled.Value) : (AppModel.Settings.SoundEnabledLocal != SettingState.Disabled));

            RefreshSkillPoints(user);

            // Edit mode can only be entered when the user has some skills.
            EnableChangeButton.Set(user.Skills.HasSkills);
        }

        protected override void OnEnabled()
        {
            // Each time the form is shown, help is hidden and any unfinished edit is dropped.
            ShowHelp.Set(false);
            CancelEditMode();
        }

        public void RefreshSkillPoints(UserReadContext user)
        {
            _skillPoints = user.Skills.Points;
            var text = Localizer.Instance.Localize("forms-obelisk-points", _skillPoints);

            // In edit mode the caption gets the pending total appended, e.g. two marked levels add
            // " (+2)" after the localized points text.
            if (ChangeModeEnabled.Value)
            {
                DiscardPointsCount.Set(PointsToDiscardList.Sum(pair => pair.Value));
                text = string.Format("{0} (+{1})", text, DiscardPointsCount.Value);
            }

            SkillPoints.Set(text);
        }

        public int GetPointsToDiscard(int typeId)
        {
            // TryGetValue leaves result at 0 for a type id with no marks.
            PointsToDiscardList.TryGetValue(typeId, out var result);
            return result;
        }

        public void DiscardPoint(UserReadContext user, SkillsItemContext item)
        {
            // Cells decide their own discard availability; a press on a blocked cell changes
            // nothing.
            if (!item.AvailableToDiscard.Value)
            {
                return;
            }

            var typeId = item.Type.Id;

            if (PointsToDiscardList.ContainsKey(typeId))
            {
                PointsToDiscardList[typeId]++;
            }
            else
            {
                PointsToDiscardList[typeId] = 1;
            }

            // Every cell is refreshed, not just this one, because lowering one skill's level can
            // change whether other cells may still be discarded.
            RefreshDiscardForAll(user);
        }

        /// <summary>
        /// Called by a cell when its skill data changes, dropping that type's pending marks.
        /// </summary>
        public void ClearDiscardPoints(int typeId)
        {
            PointsToDiscardList.Remove(typeId);
        }

        private void InitializeTree(UserReadContext user)
        {
            var rows = new List<TreeRowContext<SkillsItemContext>>();
            var maxY = 0;

            var elements = StaticData.Current.SkillTreeData;
            foreach (var item in elements)
            {
                // Tree coordinates are 1-based; rows and cells are 0-based.
                var x = item.X - 1;
                var y = item.Y - 1;
                if (y > maxY)
                {
                    maxY = y;
                }

                // Rows are appended up to the deepest Y seen so far. For example, with no rows and
                // a first element at Y = 3, y is 2 and GetRows(0, 2) adds rows 0..2, so the loop
                // ends with Count 3. A later element at Y = 2 then adds no rows.
                while (rows.Count <= maxY)
                {
                    rows.AddRange(GetRows(rows.Count, maxY));
                }

                var row = rows[y];
                var cellContext = row[x];

                // Only cells named by a tree element get a state.
                cellContext.Set(user, GetState(item));
            }

            SkillTreeRows.Set(rows);
            ScrollIndex.Set(CalculateLastActiveElement(user));
        }

        /// <summary>
        /// Redraws every cell and keeps each cell's current pending count, since SetActualData's
        /// default of -1 leaves it unchanged.
        /// </summary>
        protected virtual void RefreshAllSkills(UserReadContext user)
        {
            foreach (var row in SkillTreeRows)
            {
                row.First.Value.SetActualData(user);
                row.Second.Value.SetActualData(user);
                row.Third.Value.SetActualData(user);
            }
        }

        /// <summary>
        /// Pushes the current pending counts into every cell, empty cells getting 0, then rebuilds
        /// the points caption.
        /// </summary>
        private void RefreshDiscardForAll(UserReadContext user)
        {
            foreach (var row in SkillTreeRows)
            {
                foreach (var cell in row)
                {
                    RefreshDiscard(user, cell);
                }
            }

            RefreshSkillPoints(user);
        }

        private void RefreshDiscard(UserReadContext user, SkillsItemContext item)
        {
            item.SetActualData(user, item.Type != null ? GetPointsToDiscard(item.Type.Id) : 0);
        }

        /// <summary>
        /// Gives the level the skill would have after pending discards; e.g. level 4 with 1 mark
        /// gives 3. A null skill counts as level 0.
        /// </summary>
        protected int GetDiscardedLevel(Skill skill)
        {
            if (skill == null)
            {
                return 0;
            }

            PointsToDiscardList.TryGetValue(skill.TypeId, out var discard);
            return skill.ConstructionInfo.Level - discard;
        }

        /// <summary>
        /// Used by cells for their dependency check. A type counts when it has a level left after
        /// pending marks or is being researched; a type with no cell in the tree, or no skill,
        /// counts as not researched.
        /// </summary>
        public bool IsResearchedOrInProgress(UserReadContext user, int typeId)
        {
            var item = FindSkillTreeElementContext(typeId);
            if (item == null)
            {
                return false;
            }

            var skill = item.GetSkill(user);
            if (skill == null)
            {
                return false;
            }

            return GetDiscardedLevel(skill) > 0 || skill.ConstructionInfo.IsInProgress;
        }

        /// <summary>
        /// Linear search over all cells; returns the first cell whose type matches, or null.
        /// </summary>
        protected SkillsItemContext FindSkillTreeElementContext(int typeId)
        {
            foreach (var row in SkillTreeRows)
            {
                foreach (var cell in row)
                {
                    if (cell.Type != null && cell.Type.Id == typeId)
                    {
                        return cell;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the deepest researched skill (level at least 1) that appears in the tree and
        /// returns its Y minus 2, floored at 0. For example, a deepest Y of 5 gives 3, and a Y of 1
        /// gives -1, floored to 0. With nothing researched the result is 0. On equal Y the first
        /// one found is kept, because only a strictly larger Y replaces it.
        /// </summary>
        protected static int CalculateLastActiveElement(UserReadContext user)
        {
            var skills = user.Skills.Get()
                .Where(t => t.ConstructionInfo.Level >= 1)
                .Select(t => StaticData.Current.SkillTreeData.Find(tt => tt.TypeId == t.TypeId))
                .Where(tt => tt != null);
            TreeElement maxElement = null;
            foreach (var element in skills)
            {
                if (maxElement == null)
                {
                    maxElement = element;
                }
                else
                {
                    if (maxElement.Y < element.Y)
                    {
                        maxElement = element;
                    }
                }
            }

            if (maxElement == null)
            {
                return 0;
            }
            var lastActiveElement = maxElement.Y - 2;
            if (lastActiveElement < 0)
            {
                lastActiveElement = 0;
            }
            return lastActiveElement;
        }

        /// <summary>
        /// Each cell gets its tree element and a back reference to this form, which it uses for
        /// pending counts and dependency checks.
        /// </summary>
        protected SkillsItemContext.State GetState(TreeElement item)
        {
            return new SkillsItemContext.State
            {
                DataElement = item,
                Obelisk = this
            };
        }

        /// <summary>
        /// Lazily yields height - count + 1 new rows with three fresh cells each; nothing is built
        /// until AddRange enumerates it.
        /// </summary>
        protected IEnumerable<TreeRowContext<SkillsItemContext>> GetRows(int count, int height)
        {
            while (count <= height)
            {
                yield return new TreeRowContext<SkillsItemContext>(GetItemContext(), GetItemContext(), GetItemContext());
                count++;
            }
        }

        /// <summary>
        /// Virtual so that a subclass can supply its own cell type.
        /// </summary>
        protected virtual SkillsItemContext GetItemContext()
        {
            return new SkillsItemContext();
        }

        #region Events

        private void ClearAllDiscardPoints()
        {
            PointsToDiscardList.Clear();
        }

        private void ApplyDiscard()
        {
            // The counts are copied so the command gets its own dictionary, separate from the list
            // that CancelEditMode clears when the command finishes.
            var points = PointsToDiscardList.ToDictionary(x => x.Key, x => x.Value);
            // The command chosen depends on whether the black-market discard item is enabled; both
            // branches end the same way, leaving edit mode and marking the form dirty.
            if (BlackMarketItemHelper.IsSkillsDiscardItemEnabled())
            {
                var cmd = new DiscardPointsByItemCmd(points);
                cmd.IfFinished(cmd1 =>
                {
                    CancelEditMode();
                    MarkAsDirty();
                }).Execute();
            }
            else
            {
                var cmd = new DiscardPointsCmd(points);
                cmd.IfFinished(cmd1 =>
                {
                    CancelEditMode();
                    MarkAsDirty();
                }).Execute();
            }
        }

        #endregion

        private void SaveSelectedSkillsToModel()
        {
            // Writes each pending count into the user's SkillsToDiscard, overwriting existing
            // keys; OnChange clears that map on entry, so it starts empty.
            using var user = AppModel.EditUserOrUseCurrent();

            foreach (var pair in PointsToDiscardList)
            {
                user.Skills.SkillsToDiscard[pair.Key] = pair.Value;
            }
        }

        private void CancelEditMode()
        {
            // Turned off first so that the RefreshSkillPoints call inside RefreshDiscardForAll
            // builds the caption without the pending total.
            ChangeModeEnabled.Set(false);

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // The list is cleared before the refresh so that every cell gets a count of 0.
                ClearAllDiscardPoints();
                RefreshDiscardForAll(user);
            }

            _cancelOnRefresh = false;
        }

        #region Buttons

        public void OnHelp()
        {
            ShowHelp.Set(!ShowHelp.Value);
        }

        public void OnUp()
        {
            ScrollReset.Set(!ScrollReset.Value);
        }

        public void OnChange()
        {
            // Ignored when the user has no skills.
            if (!EnableChangeButton.Value)
            {
                return;
            }

            using (var user = AppModel.EditUserOrUseCurrent())
            {
                // Edit mode starts from an empty model map.
                user.Skills.SkillsToDiscard.Clear();
            }

            ChangeModeEnabled.Set(true);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                RefreshSkillPoints(user);
                RefreshDiscardForAll(user);
            }
        }

        public void OnCancel()
        {
            CancelEditMode();
            MarkAsDirty();
        }

        public virtual void OnApply()
        {
            SaveSelectedSkillsToModel();
            // Whatever the outcome below, the next Refresh of this form leaves edit mode.
            _cancelOnRefresh = true;

            var localizer = Localizer.Instance;
            bool discardPointsCountEqualsZero;
            Resources price;
            using (var user = AppModel.ReadUser())
            {
                // A user who has never discarded gets a Yes/No confirmation and no price check,
                // and ApplyDiscard runs only on Yes.
                discardPointsCountEqualsZero = user.Skills.PointDiscardsCount == 0;
                price = user.Skills.GetDiscardPrice();
            }
            if (discardPointsCountEqualsZero)
            {
                AppViewModel.Dialogs.OpenMessageBox(localizer.Localize("forms-obelisk-firstDiscardConfirmation")
                    , DialogResult.Yes | DialogResult.No, false, result =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            ApplyDiscard();
                        }
                    }, null, null, false, ButtonColor.Red);
            }
            else
            {
                if (BlackMarketItemHelper.IsSkillsDiscardItemEnabled())
                {
                    // With the discard item enabled, a buy-and-use popup opens and ApplyDiscard is
                    // not called here; the pending counts were already saved to the model above.
                    AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup,
                        BuyAndUseItemParamsBuilder.BuildForDiscardSkills());
                }
                else
                {
                    // Otherwise the mini bank checks the discard price and calls ApplyDiscard on
                    // OK.
                    MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                    {
                        Price = price, OnOkCallback = ApplyDiscard,
                        DescriptionText = localizer.Localize("popup-skillPointsDiscard-description"),
                        ButtonText = localizer.Localize("popup-skillPointsDiscard-apply")
                    });
                }
            }
        }

        #endregion
    }
}
