/*
 * Holds the display data for one troop type row and owns its send and strategy sub-contexts. Set
 * copies the Params into name, count, kind, colour and type properties. Unless the usage type is
 * TroopsInfo, it also passes the total count and the mutation permission to SendTroop.
 * SetStrategyInfo and OnOpenUnitInfo rely on the type stored by Set, and OnOpenUnitInfo picks
 * which form to open from the type id and the owner type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.UnitInfo;
using TroopType = Assets.Model.Common.Misc.TroopsItemHelper.TroopType;

namespace Assets.ViewModel.Forms.TroopsInfo.TroopItem
{
	/// <summary>
	/// Данные для отображения юнита(группы юнитов) в троопцс
	/// </summary>
	public class TroopItemContext : SimpleContext
	{
		/// <summary>
		/// Input for Set, kept as TroopParams so the caller can read it back later.
		/// </summary>
		public struct Params
		{
			public SceneObjectType Sot;
			public TroopsCount Count;
			public TroopsOwnerType TroopsOwnerType;
			public TroopMutationType MutationType;
			public double MaxAntigen;
			public TroopType TroopType;
			public TroopsUsageType UsageType;
			public bool IsRefresh;
		}

		#region Events

		public event Action<SceneObjectType> OnOpen;

		#endregion

		#region Context properties

		public readonly StrategyTroopItemContext StrategyTroop = new StrategyTroopItemContext();
		public readonly SendTroopItem SendTroop = new SendTroopItem();

		public readonly BoolProperty IsSupportGroupMember = new BoolProperty();
		public readonly IntProperty ColorIndex = new IntProperty();
		public readonly IntProperty TroopTypeIndex = new IntProperty();
		public readonly Property<SceneObjectType> UnitType = new Property<SceneObjectType>();

		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty CountAndLooses = new StringProperty();
		public readonly FloatProperty CountLoosesRation = new FloatProperty();
		public readonly IntProperty KindId = new IntProperty();

		#endregion

		#region Members

		public int Id { get; private set; }
		public SceneObjectType SceneObjType { get; private set; }
		public bool MarkedAsBunker { get; private set; }

		public TroopItemContext.Params TroopParams;

		private TroopsOwnerType _troopsOwnerType;
		#endregion

		public void Set(UserReadContext user, TroopItemContext.Params data)
		{
			if(data.Sot == null)
				return;
			// ColorIndex and KindId both come from the troop kind.
			ColorIndex.Set((int)data.Sot.TroopsInfo.KindId);
			TroopParams = data;
			_troopsOwnerType = data.TroopsOwnerType;
			SceneObjType = data.Sot;
			Id = SceneObjType.Id;
			TroopTypeIndex.Set((int)data.TroopType);
			Name.Set(SceneObjType.Name);
			SetCountAndLooses(data.Count);
			SetTexture(SceneObjType);
			KindId.Set((int)SceneObjType.TroopsInfo.KindId);

			// Rows used in the TroopsInfo view stop here, so SendTroop keeps its earlier state.
			if(data.UsageType == TroopsUsageType.TroopsInfo)
				return;
			// A missing total count is passed to SendTroop as 0 units.
			var count = !data.Count.TotalCount.HasValue ? 0 : data.Count.TotalCount.Value;
			var isUnavailableForMutation = data.MutationType == TroopMutationType.Forbidden;
			SendTroop.Set(user, data.Sot, count, isUnavailableForMutation, data.IsRefresh);
		}

		public void SetStrategyInfo(UserReadContext user, TroopsCount strategyCount, Dictionary<int, long> supportGroup)
		{
			if(SceneObjType == null)
				return;
			StrategyTroop.Set(user, SceneObjType, strategyCount, supportGroup);
		}

		/// <summary>
		/// When a loss count exists, the helper formats the text. Otherwise only the total is
		/// shown, or an empty string if neither count exists.
		/// </summary>
		private void SetCountAndLooses(TroopsCount count)
		{
			var countText = string.Empty;
			if(count.LooseCount.HasValue)
				countText = TroopsItemHelper.GetCountString(count);
			else if(count.TotalCount.HasValue)
				countText = count.TotalCount.Value.ToString(CultureInfo.InvariantCulture);

			// For example, 5 lost out of 20 gives a ratio of 0.25. If either count is missing, the
			// ratio is 0.
			if(count.TotalCount.HasValue && count.LooseCount.HasValue)
				CountLoosesRation.Set((float)count.LooseCount.Value / count.TotalCount.Value);
			else
				CountLoosesRation.Set(0);

			CountAndLooses.Set(countText);
		}

		private void SetTexture(SceneObjectType sot)
		{
			UnitType.Set(sot);
		}

		public void OnOpenUnitInfo()
		{
			// Type id 9006 opens a building form instead of the unit form, and does nothing for
			// Foreigh owners.
			if(SceneObjType.Id == 9006)
			{
				if(_troopsOwnerType == TroopsOwnerType.Foreigh)
					return;

				UserRef<SceneObject> rallyPoint;
				// Looks up the sector's functioning building of type 800 with the highest level.
				// The building form opens only if the lookup returns a non-null reference.
				using(var user = AppModel.ReadUser())
					rallyPoint =
						UserRef.Make(user,
							user.Sector.GetBuildingWithMaxLevel(800, BuildingStatus.Functioning));
				if(!rallyPoint.IsNull)
					AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(rallyPoint));
			}
			else
				AppViewModel.Forms.Open(FormType.UnitInfoForm,
					new UnitInfoContext.State(SceneObjType, UnitInfoContext.UnitSource.NonBuyingSource,
						null, _troopsOwnerType));
		}

		public void MarkAsBunkerTroops()
		{
			MarkedAsBunker = true;
		}

		/// <summary>
		/// Raises OnOpen with the current type, which is null if Set has not stored one.
		/// </summary>
		public void OnOpenCallback()
		{
			if(OnOpen != null)
				OnOpen.Invoke(SceneObjType);
		}
	}
}
