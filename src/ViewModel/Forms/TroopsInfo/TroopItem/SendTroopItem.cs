/*
 * Drives one troop row of the sending form, keeping a selected count in step between a fractional
 * slider value and an integer input value. Set must run first, because the listeners and the
 * public selection methods stop early while no troop type is stored. When the input changes, the
 * slider is set to it. When the slider changes, ChangeSelectedValue rounds it, writes it back to
 * the input and, if the rounded count is new, raises both events and recalculates antigen, stats
 * and power. RestictMaxToopsAmount limits the row against a shared antigen budget through
 * CustomCount and IsLocked.
 */
using System;
using System.Globalization;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using UnityEngine;

namespace Assets.ViewModel.Forms.TroopsInfo.TroopItem
{
	public class SendTroopItem : SimpleContext
	{
		#region Events

		/// <summary>
		/// Raised only when the rounded selection differs from the last handled count, after
		/// antigen and stats are recalculated; it passes the open user context and the troop type
		/// id.
		/// </summary>
		public event Action<UserReadContext, int> OnSelectedCountChange;
		/// <summary>
		/// Raised under the same condition as OnSelectedCountChange, but before any recalculation
		/// and before the user context is opened.
		/// </summary>
		public event Action OnSupportGroupChange;

		#endregion

		#region Context properties

		public readonly BoolProperty TroopsHeaderVisibility = new BoolProperty();
		public readonly BoolProperty GroupTitleVisibility = new BoolProperty();
		public readonly BoolProperty StrikeVisibility = new BoolProperty();
		public readonly BoolProperty IsEmpty = new BoolProperty();

		public readonly StringProperty TroopsHeaderText = new StringProperty();
		public readonly StringProperty GropTitleText = new StringProperty();
		public readonly StringProperty EmptyText = new StringProperty();
		public readonly StringProperty Power = new StringProperty();

		public readonly IntProperty MinCount = new IntProperty();
		public readonly IntProperty FringeCount = new IntProperty();
		public readonly IntProperty Count = new IntProperty();
		/// <summary>
		/// Highest count the antigen budget allows, written only by RestictMaxToopsAmount.
		/// </summary>
		public readonly IntProperty CustomCount = new IntProperty();

		public readonly DoubleProperty SelectedTroopsAntigen = new DoubleProperty();
		public readonly StringProperty SingleTroopAntigen = new StringProperty();

		public readonly DoubleProperty TroopSpeed = new DoubleProperty();
		public readonly DoubleProperty TroopAttack = new DoubleProperty();
		public readonly DoubleProperty TroopDefense = new DoubleProperty();
		public readonly DoubleProperty TroopIntelligence = new DoubleProperty();

		/// <summary>
		/// Holds a fractional value, so the listeners round it before using it as a count.
		/// </summary>
		public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
		public readonly IntProperty InputSelectorValue = new IntProperty();

		public readonly BoolProperty IsLocked = new BoolProperty();

		#endregion

		/// <summary>
		/// True when every unit of the row is selected.
		/// </summary>
		public bool EntirelySelected
		{
			get { return InputSelectorValue.Value >= Count.Value; }
		}

		/// <summary>
		/// Units of the row not yet selected.
		/// </summary>
		public long SpareCountForSelection
		{
			get { return Count.Value - InputSelectorValue.Value; }
		}

		#region Members

		/// <summary>
		/// Last rounded count that was handled. It starts at 0, so a first slider change that still
		/// rounds to 0 triggers no recalculation.
		/// </summary>
		private int _prevQuantity;
		private SceneObjectType _sceneObjectType;
		private double _speed;
		/// <summary>
		/// Upper bound for the increase and custom-amount methods, taken from the count given to
		/// Set and truncated to int.
		/// </summary>
		private int _maxCount;
		private bool _isUnavailableForMutation;

		#endregion

		#region Main methods

		/// <summary>
		/// A null type leaves every field and property untouched. A refresh keeps the current
		/// slider selection, and any other call resets it to 0.
		/// </summary>
		public void Set(UserReadContext user, SceneObjectType sceneObjectType, long count,
			bool isUnavailableForMutation, bool isRefresh)
		{
			if(sceneObjectType == null)
				return;

			_sceneObjectType = sceneObjectType;
			_maxCount = (int)count;
			_isUnavailableForMutation = isUnavailableForMutation;
			IsLocked.Set(_isUnavailableForMutation);

			Count.Set(_maxCount);
			FringeCount.Set(_maxCount);
			MinCount.Set(0);
			if(!isRefresh)
				SliderSelectorValue.Set(0);
			_speed = user.Troops.GetPureSpeed(_sceneObjectType);

			// Compares the absolute level 1 antigen of the type with the user's current absolute
			// per-unit value. For example, a base of 10 and a current value of 7 give a delta of 3
			// and the text "7 (10 - 3)". A delta of zero or less shows only the current value.
			var singleTroopAntigen = Math.Abs((int)sceneObjectType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1).Antigen);
			var currentSingleTroopAntigen = Math.Abs((int)TroopsSendingHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id));
			var delta = singleTroopAntigen - currentSingleTroopAntigen;
			string singleTroopAntigenText = delta > 0
				? String.Format("{0} ({1} - {2})", currentSingleTroopAntigen, singleTroopAntigen, delta)
				: currentSingleTroopAntigen.ToString(CultureInfo.InvariantCulture);
			SingleTroopAntigen.Set(singleTroopAntigenText);

			// On a refresh the slider and input listeners are attached here as well.
			if(isRefresh)
				OnEnabled();

			// Uses the slider value truncated to int, which is 0 after a first Set.
			Power.Set(GetPowerInfo(user, (int)SliderSelectorValue.Value));
		}

		protected override void OnEnabled()
		{
			InputSelectorValue.OnChange += SelectionInputChanged;
			SliderSelectorValue.OnChange += ChangeSelectedValue;
		}

		protected override void OnDisabled()
		{
			InputSelectorValue.OnChange -= SelectionInputChanged;
			SliderSelectorValue.OnChange -= ChangeSelectedValue;
		}

		private string GetPowerInfo(UserReadContext user, int count)
		{
			var powerText = string.Empty;
			// Multiplies the per-unit power for the kind by the count and rounds it after the
			// localized label. Any kind other than the three handled here gives an empty string.
			switch(_sceneObjectType.TroopsInfo.KindId)
			{
				case TroopsKindId.Attacking:
					powerText = string.Format("{0} {1}", Localizer.Instance.Localize("forms-unitInfo-attackLabel"),
						Math.Round(count * user.Troops.GetAttackPower(user, _sceneObjectType)));
					break;
				case TroopsKindId.Defensive:
					powerText = string.Format("{0} {1}", Localizer.Instance.Localize("forms-unitInfo-defenseLabel"),
						Math.Round(count * user.Troops.GetDefenderPower(user, _sceneObjectType)));
					break;
				case TroopsKindId.Recon:
					powerText = string.Format("{0} {1}", Localizer.Instance.Localize("forms-unitInfo-reconLabel"),
						Math.Round(count * user.Troops.GetReconPower(_sceneObjectType)));
					break;
			}
			return powerText;
		}

		#endregion

		#region Setter methods

		public void SetGroupTitle(bool groupTitleVisibility, string text, bool strikeVisibility)
		{
			GroupTitleVisibility.Set(groupTitleVisibility);
			if(groupTitleVisibility)
				GropTitleText.SetLocalizedValue(text);
		}

		public void SetStrikeVisibility(bool val)
		{
			StrikeVisibility.Set(true);
		}

		public void SetHeader(bool headerVisibility, string text)
		{
			TroopsHeaderVisibility.Set(headerVisibility);
			TroopsHeaderText.Set(text);
		}

		public void SetEmpty(bool isEmpty, string text)
		{
			IsEmpty.Set(isEmpty);
			EmptyText.Set(text);
		}

		#endregion

		#region Listeners

		protected void SelectionInputChanged()
		{
			SliderSelectorValue.Set(InputSelectorValue.Value);
		}

		protected void ChangeSelectedValue()
		{
			if(_sceneObjectType == null)
				return;

			// Writing the rounded value back keeps the integer input equal to the slider, even
			// when the count has not changed.
			int selectedCount = (int)Math.Round(SliderSelectorValue.Value);
			InputSelectorValue.Set(selectedCount);

			// Skips events and recalculation when rounding gives the same count, for example a
			// slider move from 3.2 to 3.4 while 3 is already handled.
			if(selectedCount == _prevQuantity)
				return;

			_prevQuantity = selectedCount;
			if(OnSupportGroupChange != null)
				OnSupportGroupChange.Invoke();
			using(var user = AppModel.ReadUserOrUseCurrent())
			{
				CalculateAntigenInfo(user);
				CalculateTroopInfo(user);
				if(OnSelectedCountChange != null)
					OnSelectedCountChange.Invoke(user, _sceneObjectType.Id);
				Power.Set(GetPowerInfo(user, selectedCount));
			}
		}

		public void CalculateTroopInfo(UserReadContext user)
		{
			TroopAttack.Set(user.Troops.GetAttackPower(user, _sceneObjectType) * InputSelectorValue.Value);
			TroopDefense.Set(user.Troops.GetDefenderPower(user, _sceneObjectType) * InputSelectorValue.Value);
			TroopIntelligence.Set(user.Troops.GetIntelligencePower(_sceneObjectType) * InputSelectorValue.Value);
			// Speed is shown only while at least one unit is selected; otherwise it is 0.
			TroopSpeed.Set(InputSelectorValue.Value == 0 ? 0 : _speed);
		}

		public void CalculateAntigenInfo(UserReadContext user)
		{
			// Antigen for the whole selected count, as an absolute value.
			var a = Mathf.Abs((int)TroopsSendingHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id, InputSelectorValue.Value));
			SelectedTroopsAntigen.Set(a);
		}

		public void SelectCustomTroopsAmount(int amount)
		{
			// Clamps only from above: an amount of 12 with a maximum of 10 selects 10.
			InputSelectorValue.Set(amount > _maxCount ? _maxCount : amount);
		}

		public void UnselectMaxTroopsAmount()
		{
			if(_sceneObjectType == null)
				return;
			InputSelectorValue.Set(0);
		}

		public void RestictMaxToopsAmount(UserReadContext user, double maxAntigen)
		{
			if(_sceneObjectType == null)
				return;
			var singleTroopAntigen = TroopsSendingHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id);
			var prevSelectedCount = InputSelectorValue.Value;
			// Adds the antigen of this row's current selection back to the budget, so that row's
			// own units are not counted against its limit.
			if(prevSelectedCount > 0)
				maxAntigen += Mathf.Abs((float)TroopsSendingHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id,
					prevSelectedCount));
			var maxCount = TroopsFilterHelper.GetAvailableForMutationTroopsAmount(singleTroopAntigen, maxAntigen, Count);
			// Without a computed maximum, both CustomCount and the lock state stay as they were.
			if(!maxCount.HasValue)
				return;

			CustomCount.Set((int)maxCount.Value);
			// A row already forbidden from mutation stays locked; any other row is locked only
			// when the budget allows 0 units.
			if(!_isUnavailableForMutation)
				IsLocked.Set(maxCount.Value == 0);
		}

		public void SelectMaxTroopsAmount()
		{
			if(_sceneObjectType == null)
				return;

			InputSelectorValue.Set(Count.Value);
		}

		public void IncreaseSelectedQuantity()
		{
			// Works on the slider, so the change then flows through ChangeSelectedValue. A
			// fractional value keeps its fraction: 2.6 becomes 3.6, which rounds to 4.
			double selectedCount = SliderSelectorValue.Value;
			if(selectedCount >= _maxCount)
				return;

			SliderSelectorValue.Set(++selectedCount);
		}

		/// <summary>
		/// A zero _maxCount or a selection already at 0 stops the decrement.
		/// </summary>
		public void DecreaseSelectedQuantity()
		{
			double selectedCount = SliderSelectorValue.Value;
			if(_maxCount == 0 || selectedCount <= 0)
				return;

			SliderSelectorValue.Set(--selectedCount);
		}

		#endregion
	}
}
