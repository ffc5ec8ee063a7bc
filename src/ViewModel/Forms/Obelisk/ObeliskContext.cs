/*
 * Shows a three-column skill tree and lets the player queue skill points to give back, then pay to
 * apply them. Refresh builds the rows once from static tree data. Each cell (SkillsItemContext)
 * calls back here to read its pending discard count and to ask whether other skills block a
 * discard. Pending discards build up in a per-type dictionary while change mode is on, and
 * OnCancel clears them. OnApply picks a free confirmation, a direct apply or a purchase popup from
 * the price, and ApplyDiscard sends the dictionary in a command.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Skills.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using static Assets.Model.Gameplay.Static.StaticData;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Obelisk
{
	public class ObeliskContext : FormContext<ObeliskContext.State>
	{
		public class State
		{ }

		public readonly Collection<SkillTreeRowContext> SkillTreeRows = new Collection<SkillTreeRowContext>();
		public readonly BoolProperty ShowHelp = new BoolProperty();
		public readonly BoolProperty ChangeModeEnabled = new BoolProperty();
		public readonly StringProperty SkillPoints = new StringProperty();
		public readonly IntProperty TabIndex = new IntProperty(0);
		public readonly BoolProperty EnableChangeButton = new BoolProperty();
		public readonly BoolProperty EnableFormSound = new BoolProperty();
        /// <summary>
        /// Pending discards keyed by skill type id, with the points to give back for that type as
        /// the value; a missing key means zero.
        /// </summary>
        private readonly Dictionary<int, int> _pointsToDiscardList = new Dictionary<int, int>();
        private int _skillPoints;
		/// <summary>
		/// Total of pending discards, recomputed only when RefreshSkillPoints runs with change mode
		/// on; OnApply reads this cached value.
		/// </summary>
		private int _discardPoints;
		/// <summary>
		/// Stays true until the rows are built, so the tree is built from static data only once.
		/// </summary>
		private bool _isInitialize = true;

		public ObeliskContext()
		{}

		protected override void Subscribe(UserReadContext user)
		{
			// Paired with the Unsubscribe in OnDisabled; each user skill change refreshes only the
			// matching cell.
			user.Skills.OnChanged.Subscribe(OnSkillChange);
			
			// Each time the form subscribes, change mode turns off and any pending discards left
			// from the last visit are dropped.
			OnCancel();

			ShowHelp.Set(false);
		}

		protected override void OnDisabled()
		{
			// The handler is removed only while the app model is active.
			if (AppModel.IsActive)
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
					user.Skills.OnChanged.Unsubscribe(OnSkillChange);
			}
		}

		protected void OnSkillChange(UserReadContext user, Skill skill)
        {
			RefreshSkill(user, skill);
			MarkAsDirty();
		}

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-obelisk-title");
		}

		protected override void Refresh(UserReadContext user)
        {
            // If static data is not loaded yet the flag stays true, so the build is tried again on
            // the next Refresh.
            if (_isInitialize && StaticData.Current != null)
            {
                var list = new List<SkillTreeRowContext>();
                var maxRowIndex = 0;
                var skillTreeData = StaticData.Current.SkillTreeData;

                foreach (TreeElement element in skillTreeData)
                {
                    // Tree coordinates are 1-based; an element with X=3, Y=2 goes to
                    // list[1].Third.
                    var columnIndex = element.X - 1;
                    var rowIndex = element.Y - 1;

                    if (rowIndex > maxRowIndex)
                        maxRowIndex = rowIndex;

                    // Pads the list with empty rows so that any Y has a row object; a first
                    // element with Y=4 creates four rows at once.
                    while (list.Count <= maxRowIndex)
                        list.Add(new SkillTreeRowContext());

                    SkillTreeRowContext row = list[rowIndex];
                    // Elements whose column is outside 0–2 are silently skipped.
                    if (columnIndex == 0)
                        row.First.Set(element, this);
                    else if (columnIndex == 1)
                        row.Second.Set(element, this);
                    else if (columnIndex == 2)
                        row.Third.Set(element, this);
                }

                SkillTreeRows.Set(list);
                _isInitialize = false;
            }

            // Uses the scene's sound state while the app model is active, otherwise the local
            // setting.
            EnableFormSound.Set(AppModel.IsActive ? AppViewModel.MainScene.Context.IsSoundEnabled : AppModel.Settings.SoundEnabledLocal != SettingState.Disabled);

			RefreshSkillPoints(user);

			// Disable change-button if player has no skills
			EnableChangeButton.Set(user.Skills.HasSkills);
		}

		private void RefreshSkill(UserReadContext user, Skill skill)
        {
			if (skill == null)
				return;
			
			// Passing -1 keeps the cell's stored pending-discard count, so a live skill change
			// does not wipe queued discards.
			var ctx = FindSkillTreeElementContext(skill.TypeId);
			if (ctx != null)
				ctx.SetActualData(user, -1);
		}

		private void RefreshAllSkills(UserReadContext user)
        {
			foreach (var row in SkillTreeRows)
            {
				RefreshSkill(user, row.First.SkillRef.Get(user));
				RefreshSkill(user, row.Second.SkillRef.Get(user));
				RefreshSkill(user, row.Third.SkillRef.Get(user));
			}
		}

		private void RefreshDiscardForAll(UserReadContext user)
        {
			foreach (var row in SkillTreeRows)
            {
				RefreshDiscard(user, row.First);
				RefreshDiscard(user, row.Second);
				RefreshDiscard(user, row.Third);
			}

			RefreshSkillPoints(user);
		}

		public void RefreshDiscard(UserReadContext user, SkillsItemContext ctx)
        {
			// Pushes this cell's pending count, or 0 when none is queued, so its shown level is
			// the real level minus the queued points.
			ctx.SetActualData(user, ctx.Type != null && _pointsToDiscardList.ContainsKey(ctx.Type.Id) ? _pointsToDiscardList[ctx.Type.Id] : 0);
		}

		public int GetPointsToDiscard(int typeId)
		{
            int pointsToDiscard;
            return _pointsToDiscardList.TryGetValue(typeId, out pointsToDiscard) ? pointsToDiscard : 0;
        }

		/// <summary>
		/// Returns 0 when the type has no cell or the user has no such skill; otherwise defers to
		/// the Skill overload.
		/// </summary>
		public int GetDiscardedLevel(UserReadContext user, int typeId)
		{
			int pointsToDiscard;
			_pointsToDiscardList.TryGetValue(typeId, out pointsToDiscard);

			SkillsItemContext ctx = FindSkillTreeElementContext(typeId);

			if (ctx == null || ctx.SkillRef.IsNull)
				return 0;

			return GetDiscardedLevel(user, ctx.SkillRef.Get(user));
		}

		public int GetDiscardedLevel(UserReadContext user, Skill skill)
		{
			if (skill == null)
				return 0;
			
			int pointsToDiscard;
			_pointsToDiscardList.TryGetValue(skill.TypeId, out pointsToDiscard);
			
			// A skill at level 5 with 2 points queued gives 3.
			return skill.ConstructionInfo.Level - pointsToDiscard;
		}

		/// <summary>
		/// Cells use this to decide whether another skill still needs them, so queued discards
		/// count as if already applied.
		/// </summary>
		public bool IsResearchedOrInProgress(UserReadContext user, int typeId)
		{
			SkillsItemContext ctx = FindSkillTreeElementContext(typeId);

			if (ctx == null || ctx.SkillRef.IsNull)
				return false;

			Skill skill = ctx.SkillRef.Get(user);

			// Variant 1: Researched or will be researched
			var isResearchedOrWillBeResearched = GetDiscardedLevel(user, skill) > 0;

			// Variant 2: Is being researched
			var isBeingResearched = skill.ConstructionInfo.IsInProgress;

			return isResearchedOrWillBeResearched || isBeingResearched;
		}

		/// <summary>
		/// Linear scan of rows in order, checking First, Second, then Third; the first match wins.
		/// </summary>
		private SkillsItemContext FindSkillTreeElementContext(int typeId)
		{
			foreach (SkillTreeRowContext row in SkillTreeRows)
			{
				if (row.First.Type != null && row.First.Type.Id == typeId)
					return row.First;
				
				if (row.Second.Type != null && row.Second.Type.Id == typeId)
					return row.Second;
				
				if (row.Third.Type != null && row.Third.Type.Id == typeId)
					return row.Third;
			}

			return null;
		}

		public void RefreshSkillPoints(UserReadContext user)
		{
            _skillPoints = user.Skills.Points;
            string points = Localizer.Instance.Localize("forms-obelisk-points", _skillPoints);

            if (ChangeModeEnabled)
            {
                // Pending {7:2, 9:1} gives a total of 3, shown as "... (+3)".
                _discardPoints = _pointsToDiscardList.Sum(pair => pair.Value);
                points = string.Format("{0} (+{1})", points, _discardPoints);
            }

            SkillPoints.Set(points);
		}

		public void DiscardPoint(UserReadContext user, SkillsItemContext ctx)
        {
		    var typeId = ctx.Type.Id;

            // Each call queues one more point and does nothing when the cell reports that
            // discarding is not allowed.
            if (!ctx.AvailableToDiscard)
				return;

			if (_pointsToDiscardList.ContainsKey(typeId))
				_pointsToDiscardList[typeId]++;
			else
				_pointsToDiscardList[typeId] = 1;

            // Every cell is refreshed, not just this one, because a lower level here can change
            // whether other cells may discard.
            RefreshDiscardForAll(user);
			MarkAsDirty();
		}

		public void ClearAllDiscardPoints()
		{
			_pointsToDiscardList.Clear();
		}

		public void ClearDiscardPoints(int typeId)
		{
			_pointsToDiscardList.Remove(typeId);
		}

		public void OnHelp()
		{
			ShowHelp.Set(!ShowHelp);
		}
        
		public void OnChange()
        {
			if (!EnableChangeButton)
				return;

			// The flag is set before refreshing so that RefreshSkillPoints appends the pending
			// total.
			ChangeModeEnabled.Set(true);

			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
				RefreshSkillPoints(user);
				RefreshDiscardForAll(user);
			}
		}

		public void OnCancel()
        {
			ChangeModeEnabled.Set(false);

			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				ClearAllDiscardPoints();
				RefreshDiscardForAll(user);
			}

			MarkAsDirty();
		}

		public void OnApply()
        {
            // Nothing to discard
            if (_discardPoints <= 0)
            {
                OnCancel();
                return;
            }
            
            var localizator = Localizer.Instance;

            // Check price
            Resources price;
			using (var user = AppModel.ReadUserOrUseCurrent())
				price = user.Skills.GetDiscardPrice();

			// First discard is free
			if (System.Math.Abs(price.GoldMoney) < double.Epsilon)
			{
				var text = localizator.Localize("forms-obelisk-firstDiscardConfirmation");
				AppViewModel.Dialogs.OpenMessageBox(text, DialogResult.Yes | DialogResult.No, true, result => 
				{
					if (result == DialogResult.Yes)
						ApplyDiscard();
				});
			}
			else if (System.Math.Abs(price.GetAny()) < double.Epsilon)
			{
				ApplyDiscard();
			}
			else
			{
				using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                {
                    // The purchase confirmation opens only when CheckAndOpen returns true.
                    bool showPopup = MiniBankHelper.CheckAndOpen(user, price);
                    if (showPopup)
                         AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State() {ButtonText = localizator.Localize("popup-skillPointsDiscard-apply"), Resources = price, OnOkClick = ApplyDiscard, Text = localizator.Localize("popup-skillPointsDiscard-description")});
				}
			}
		}

		private void ApplyDiscard()
		{
			// Sends the dictionary itself. On finish, OnCancel leaves change mode and clears it,
			// then every cell reloads from the updated skills.
			new DiscardPointsCmd(_pointsToDiscardList).IfFinished(cmd => 
			                                                      {
																		OnCancel();
																		using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
																			RefreshAllSkills(user); }).Execute();
		}
    }
}
