/*
 * Defines a row of three skill cells and the per-cell view model. Set binds a cell to a tree
 * element and its owning ObeliskContext. Refresh then resolves the skill type from static data,
 * sets connector flags from the element's parts, links the user's skill, and computes level text,
 * colour, availability, boost and discard flags. The shown level is the real level minus discards
 * the obelisk has queued, and discard availability asks the obelisk about dependent skills. While
 * the skill is in progress the cell also subscribes to normalized updates to tick its remaining
 * time.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using static Assets.Model.Gameplay.Static.StaticData;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Boost;

namespace Assets.ViewModel.Forms.Obelisk
{
	public class SkillTreeRowContext : SimpleContext
	{
		public readonly SkillsItemContext First = new SkillsItemContext();
		public readonly SkillsItemContext Second = new SkillsItemContext();
		public readonly SkillsItemContext Third = new SkillsItemContext();
	}

	public class SkillsItemContext : RefreshableContext
	{
		public readonly IntProperty SkillIconIndex = new IntProperty();
		public readonly BoolProperty IsMovementSpeed = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Level = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		
		public readonly BoolProperty ShowTime = new BoolProperty();
		public readonly BoolProperty IsInProgress = new BoolProperty();
		public readonly BoolProperty IsDataExists = new BoolProperty();
		public readonly BoolProperty IsDeveloped = new BoolProperty();
		public readonly IntProperty TextColorIndex = new IntProperty();
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly BoolProperty ShowTypeIcon = new BoolProperty();
		public readonly IntProperty TypeIconIndex = new IntProperty();
		public readonly BoolProperty AvailableToDiscard = new BoolProperty();
		
		public readonly BoolProperty AvailableToBoost = new BoolProperty();
		public readonly StringProperty BoostCost = new StringProperty();
		public readonly BoolProperty ForceBoost = new BoolProperty();

		public readonly BoolProperty Left = new BoolProperty();
		public readonly BoolProperty Right = new BoolProperty();
		public readonly BoolProperty Top = new BoolProperty();
		public readonly BoolProperty Bottom = new BoolProperty();
		public readonly BoolProperty Square = new BoolProperty();
		public readonly BoolProperty ShortSimple = new BoolProperty();
		public readonly BoolProperty ShortExtended = new BoolProperty();
		public readonly BoolProperty Long = new BoolProperty();
		public readonly BoolProperty IsLongExtended = new BoolProperty();
		
		/// <summary>
		/// Reset to default when the user has no skill of this type.
		/// </summary>
		public UserRef<Skill> SkillRef = default(UserRef<Skill>);
		
		/// <summary>
		/// Level as shown, after queued discards are subtracted.
		/// </summary>
		private int _level;
		/// <summary>
		/// Last pending count pushed by the obelisk; kept when SetActualData gets -1.
		/// </summary>
		private int _pointsToDiscard;
		
		private ObeliskContext _obelisk;
		private TreeElement _dataElement;
		private Resources _boostResources;
		private SkillType _type;

		public SkillsItemContext()
		{}

		public SkillType Type
		{
			get { return _type; }
			set
			{
				// Null and the same instance are ignored, so once set the type cannot be cleared
				// and SetTypeParams runs only on a real change.
				if (ReferenceEquals(_type, value) || value == null)
					return;
				
				_type = value;
				SetTypeParams();
			}
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (Type != null)
				Subscriber.Enable(user.Skills.OnChanged);
			
			// Time ticking is wanted only while researching; SetActualData resubscribes whenever
			// this flag flips.
			if (IsInProgress)
				Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			// A cell never bound by Set stays blank.
			if (_dataElement == null)
				return;
			
			StaticSkillData staticData = StaticData.Current.SkillData;
			int typeId = _dataElement.TypeId;
			
			Type = staticData.GetSkillType(typeId);
			
			Left.Set(PartUtils.IsExists(_dataElement.Elements, Part.Left));
			Right.Set(PartUtils.IsExists(_dataElement.Elements, Part.Right));
			Top.Set(PartUtils.IsExists(_dataElement.Elements, Part.Top));
			Bottom.Set(PartUtils.IsExists(_dataElement.Elements, Part.Bottom));
			Square.Set(PartUtils.IsExists(_dataElement.Elements, Part.Square));
			ShortSimple.Set(PartUtils.IsExists(_dataElement.Elements, Part.ShortSimple));
			ShortExtended.Set(PartUtils.IsExists(_dataElement.Elements, Part.ShortExtended));
			Long.Set(PartUtils.IsExists(_dataElement.Elements, Part.Long));
			IsLongExtended.Set(PartUtils.IsExists(_dataElement.Elements, Part.IsLongExtended));
			
			IsDataExists.Set(Type != null);
			
			if (IsDataExists && Type != null)
			{
				Skill skill = user.Skills[typeId];

				if (skill != null)
					SkillRef.Set(user, skill);
				else
					SkillRef = default(UserRef<Skill>);
				
				SetActualData(user);

				// Every cell refresh also rewrites the obelisk's points text.
				_obelisk.RefreshSkillPoints(user);
			}

			if (IsInProgress)
				RefreshOnNormalized(user);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			Skill skill = SkillRef.Get(user);
			
			if (skill == null)
				return;
			
			if (skill.ConstructionInfo.LeftTime != null)
			{
				// Shows only the hours component of TimeSpan, so 1 day 2h 3m 4s displays as
				// 02:03:04.
				TimeSpan time = skill.ConstructionInfo.LeftTime.Value;
				ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));
				
				Time.Set(string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds));
			}
		}

		public SkillsItemContext Set(TreeElement dataElement, ObeliskContext obelisk)
		{
			_obelisk = obelisk;
			_dataElement = dataElement;
			// Picks up any queued discards for this type, so a rebound cell shows the same reduced
			// level.
			_pointsToDiscard = _obelisk.GetPointsToDiscard(dataElement.TypeId);
			
			MarkAsDirty();
			return this;
		}

		private void SetTypeParams()
	    {
			int icon;
			// The icon index is parsed from IconUrl; a non-numeric value leaves the previous
			// index.
			if (Int32.TryParse(_type.IconUrl, out icon))
				SkillIconIndex.Set(icon);

			Name.Set(_type.Name);
			
			// Always set to true, so the branch below always runs.
			ShowTypeIcon.Set(true);
			
			if (ShowTypeIcon)
				TypeIconIndex.Set((int) Type.EffectTypeId);

			IsMovementSpeed.Set(Type.EffectTypeId == SkillEffectTypeId.TroopsMovementSpeed);

			MarkAsDirtyAndResubscribe();
		}
		
		public void SetActualData(UserReadContext user, int pointsToDiscard = -1)
        {
            // Pass for it really need to set
            if (pointsToDiscard > -1)
                _pointsToDiscard = pointsToDiscard;

			// Without a resolved type there is no level data to show.
			if (_type == null)
				return;

			Skill skill = SkillRef.Get(user);

			// Level 4 with 1 point queued gives 3; no skill at all gives 0.
			_level = skill != null ? skill.ConstructionInfo.Level - _pointsToDiscard : 0;
			var totalLevels = _type.LevelInfos.Length;

			Level.Set(Localizer.Instance.Localize("forms-techInfo-level", _level, totalLevels));
			IsDeveloped.Set(_level > 0);

			// Colour 1 means maxed, 2 means none and 0 means partial; 3 of 3 levels gives 1.
			if (totalLevels == _level)
				TextColorIndex.Set(1);
			else if (_level == 0)
				TextColorIndex.Set(2);
			else
				TextColorIndex.Set(0);

			// IsInProgress
			var prevIsInProgress = IsInProgress.Value;
			IsInProgress.Set(skill != null && skill.ConstructionInfo.IsInProgress);

			// Besides the helper's check, the cell is available only for a skill not yet started
			// (absent or level 0) or one in progress.
			IsAvailable.Set(SkillsHelper.IsAvailable(user, _type, skill) && (skill == null || skill.ConstructionInfo.Level == 0 || IsInProgress));
            ShowTime.Set(IsInProgress.Value);
            AvailableToBoost.Set(IsInProgress);
            
			// AvailableToDiscard
			RefreshDiscardPossibility(user);
			
			// Resubscribing lets Subscribe turn normalized ticking on or off to match the new
			// in-progress state.
			if (prevIsInProgress != IsInProgress.Value)
				MarkAsDirtyAndResubscribe();

			// Boost
			ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));

			// The instant price is fetched only for a skill in progress when the user owns no
			// time-boost items.
			if (IsInProgress && ForceBoost.Value)
			{
				_boostResources = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, SkillRef.Get(user).TypeId);
				BoostCost.Set(_boostResources.GoldMoney);
			}
		}

		public void RefreshDiscardPossibility(UserReadContext user)
		{
			// Blocked if any dependency entry for this type is researched or in progress with a
			// level of at least the shown level. At shown level 2, a researched entry at 2 blocks;
			// once that entry's own queued discards bring it to 0, it no longer does.
			bool canShowDiscardButton = SkillRef.Get(user) != null && Type != null && _level > 0
			    && !IsInProgress && !AotFixes.AotAny(StaticData.Current.SkillsDependencies[Type.Id].Where(i => _obelisk.IsResearchedOrInProgress(user, i.Id) && i.Level >= _level));
			
			AvailableToDiscard.Set(canShowDiscardButton);
		}

		public void OnOpenCallback()
		{
			// The info popup is suppressed in change mode, where taps are for discarding.
			if (Type.Id != -1 && !_obelisk.ChangeModeEnabled)
				AppViewModel.Popups.Open(PopupType.SkillInfoPopup, new SkillInfoPopupContext.State {Skill = _dataElement});
		}

		public void OnDiscard()
		{
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
				_obelisk.DiscardPoint(user, this);
		}

		public void OnBoostClick()
		{
			// Without time-boost items, boosting is a direct instant purchase; otherwise the boost
			// form opens.
			if (ForceBoost.Value)
			{
				// Stops here when CheckAndOpen returns false.
				var canShow = MiniBankHelper.CheckAndOpen(_boostResources);

				if (!canShow)
					return;

				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State {
					Resources = _boostResources,
					OnOkClick = () =>
					{
						new Model.Gameplay.Shop.Commands.BuyBoostCmd(BoostTypeId.InstantSkill, SkillRef).Execute();
					}
				});

				return;
			}
            
			if (IsInProgress && Type.Id != -1)
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(SkillRef));
		}

		protected override void EnableChildren()
		{}

		protected override void DisableChildren()
		{}
	}
}
