/*
 * Holds the selection state for one troop type: how many of the available troops are picked, and
 * the attack, defense, speed and antigen that follow from that count. A slider and a numeric input
 * are kept in step through change handlers wired in OnEnabled. Only a slider change that alters
 * the rounded count recalculates the stats and raises the count and support group events. Set must
 * run first, because it stores the troop type and the upper limit that the other methods use.
 */
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Controls;
using System;
using Assets.Model;
using UnityEngine;

namespace Assets.ViewModel.Forms.TroopsInfo.TroopItem
{
	public class RegularTroopItemContext : SimpleContext
	{
		public event Action<int> OnSelectedCountChange;
		public event Action OnSupportGroupChange;

		public readonly IntProperty MinCount = new IntProperty();
		public readonly IntProperty FringeCount = new IntProperty();
		public readonly IntProperty Count = new IntProperty();
		public readonly DoubleProperty SelectedTroopsAntigen = new DoubleProperty();
		public readonly DoubleProperty SingleTroopAntigen = new DoubleProperty();
		public readonly DoubleProperty TroopSpeed = new DoubleProperty();
		public readonly DoubleProperty TroopAttack = new DoubleProperty();
		public readonly DoubleProperty TroopDefense = new DoubleProperty();

		public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
		public readonly IntProperty InputSelectorValue = new IntProperty();

		private int _prevQuantity;
		private SceneObjectType _sceneObjectType;
		private double _speed;
		private int _maxCount;

		public void Set(SceneObjectType sceneObjectType, TroopsCount count)
		{
			if (sceneObjectType == null)
			{
				return;
			}

			_sceneObjectType = sceneObjectType;
			
			// A missing total counts as zero, which caps every selection at zero.
			_maxCount = count.TotalCount.HasValue ? (int)count.TotalCount.Value : 0;

			Count.Set(_maxCount);
			FringeCount.Set(_maxCount);
			MinCount.Set(0);
			SliderSelectorValue.Set(0);

			// Speed comes from the first entry of the level infos, while antigen uses
			// GetLevelInfo(1); speed is stored once here.
			_speed = _sceneObjectType.TroopsInfo.LevelInfos[0].Speed;

			var antigen = _sceneObjectType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1).Antigen;
			// The antigen is cast to int before its absolute value is taken, so any fraction is
			// dropped.
			SingleTroopAntigen.Set(Mathf.Abs((int) antigen));
		}

		protected override void OnEnabled()
		{
			InputSelectorValue.OnChange += SelectionInputChanged;
			SliderSelectorValue.OnChange += ChangeSelectedValue;
		}

		protected override void OnDisabled()
		{
			// Removes the same handlers, so a disabled item no longer reacts to its slider or
			// input.
			InputSelectorValue.OnChange -= SelectionInputChanged;
			SliderSelectorValue.OnChange -= ChangeSelectedValue;
		}

		protected void SelectionInputChanged()
		{
			SliderSelectorValue.Set(InputSelectorValue.Value);
		}

		protected void ChangeSelectedValue()
		{
			// The slider value is rounded to a whole count. For example, 2.4 becomes 2, and if the
			// last handled count was already 2, nothing is recalculated or raised.
			var newValue = (int)Math.Round(SliderSelectorValue.Value);
			InputSelectorValue.Set(newValue);
			if (newValue == _prevQuantity)
			{
				return;
			}
			_prevQuantity = newValue;
			CalculateTroopInfo();
			CalculateAntigenInfo();
			
			if (OnSelectedCountChange != null)
			{
				OnSelectedCountChange(_sceneObjectType.Id);
			}
			if (OnSupportGroupChange != null)
			{
				OnSupportGroupChange();
			}
		}

		public void CalculateTroopInfo()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				TroopAttack.Set(user.Troops.GetAttackPower(user, _sceneObjectType) * InputSelectorValue.Value);
				TroopDefense.Set(user.Troops.GetDefenderPower(user, _sceneObjectType) * InputSelectorValue.Value);
                // Speed is shown as zero when no troops are picked.
                TroopSpeed.Set(InputSelectorValue.Value == 0 ? 0 : _speed);
			}
		}

		public void CalculateAntigenInfo()
		{
			var antigen = Mathf.Abs((int) _sceneObjectType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1).Antigen);
			SelectedTroopsAntigen.Set(antigen * InputSelectorValue.Value);
		}

		public void SelectCustomTroopsAmount(int amount)
		{
			// Amounts above the available total are cut to it, so 80 with a total of 50 selects
			// 50.
			var newValue = amount > _maxCount ? _maxCount : amount;
			InputSelectorValue.Set(newValue);
		}

		public void SelectTroopsAmount(int val)
		{
			var newValue = val > _maxCount ? _maxCount : val;
			InputSelectorValue.Set(newValue);
		}

		public void UnselectMaxTroopsAmount()
		{
			InputSelectorValue.Set(0);
			// OnSelectedCountChange is raised here even if the count was already zero.
			if (OnSelectedCountChange != null)
			{
				OnSelectedCountChange(_sceneObjectType.Id);
			}
		}

		public void IncreaseSelectedQuantity()
		{
			var currValue = SliderSelectorValue.Value;
			// Stops at the available total, so this method never moves the slider past it.
			if (currValue >= _maxCount)
			{
				return;
			}

			SliderSelectorValue.Set(++currValue);
		}

		public void DecreaseSelectedQuantity()
		{
			var currValue = SliderSelectorValue.Value;
			if (_maxCount == 0 || currValue <= 0)
			{
				return;
			}

			SliderSelectorValue.Set(--currValue);
		}
	}
}
