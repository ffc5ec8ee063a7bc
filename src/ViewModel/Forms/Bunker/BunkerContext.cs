/*
 * Drives the bunker form, whose two tabs show the building info and the troops stationed in the
 * bunker. Initialize requires a state with an object reference; it sets the title from the
 * building type, hooks the tab index and fills the troop-kind filter. Refresh picks the tab,
 * forcing building info when a quest targets the bunker building. It then rebuilds the troop list
 * with the selected kind filter and updates the empty flag. Only the current tab is enabled or
 * disabled along with the form. The two buttons open the troop sending form with the bunker or
 * return order.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;


namespace Assets.ViewModel.Forms.Bunker
{
	public class BunkerContext : FormContext<BunkerContext.State>
	{
		public class State
		{
			public Tab TabToOpen;
			public UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> ObjectRef;
			public int? SlotId;

			public State()
			{

			}

			public State(UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> sceneObjectRef)
			{
				ObjectRef = sceneObjectRef;
			}
		}

		/// <summary>
		/// Dropdown entry 0 means no filter. In Refresh each later entry n is cast to TroopsKindId
		/// n - 1, so the order of these keys decides which kind each entry filters.
		/// </summary>
		private static readonly string[] TypeFilterStr = new[] {"forms-troopsInfo-filterAll", "forms-troopsInfo-filterAttack", "forms-troopsInfo-filterDefense", "forms-troopsInfo-filterIntelligence"};

		// Tabs
		public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();
		public readonly TroopsInfoControlContext TroopsInfo = new TroopsInfoControlContext();
		public readonly DropDownContext KindIdDropDown = new DropDownContext();

		public readonly BoolProperty IsBunkerEmpty = new BoolProperty();
		public readonly Property<int> TabIndex = new Property<int>();

		private IContext _currentTab;
		/// <summary>
		/// Each flag is true while that tab may be set up on the next switch. Selecting a tab
		/// clears its own flag and sets the other one, so a tab is rebuilt only after the other tab
		/// has been shown.
		/// </summary>
		private bool _inBuildingInfo = true;
		private bool _inTroopsInfo = true;
		private TroopsKindId? _kindIdFilter;
		/// <summary>
		/// The id of the user whose bunker is shown, captured in Initialize and used as the target
		/// when sending troops.
		/// </summary>
		private long _userId;

		public BunkerContext()
		{
		}

		protected override void Initialize(UserReadContext user)
		{
			// A missing state or null object reference throws, because the title and the building
			// tab both read the object.
			if (CurrentState == null || CurrentState.ObjectRef.IsNull)
			{
				throw new NullReferenceException("BunkerForm has uninitialized state");
			}

			TitleText.Set(CurrentState.ObjectRef.Get(user).Type.Name);

			TabIndex.OnChange += TabIndexOnChange;

			_userId = user.Id;

			KindIdDropDown.Set(TypeFilterStr);
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(h => KindIdDropDown.OnItemSelected += h, h => KindIdDropDown.OnItemSelected -= h);
			Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (QuestsUtils.CheckTargetBuilding(BuildingTypeId.BuildingIdBunker))
			{
				// When the index already holds the wanted tab, the change handler is called
				// directly instead of setting the same value again.
				if (TabIndex != (int)Tab.BuildingInfo)
				{
					TabIndex.Set((int)Tab.BuildingInfo);
				}
				else
				{
					TabIndexOnChange();
				}
			}
			else
			{
				var indexToSet = (int)CurrentState.TabToOpen;
				if (indexToSet != TabIndex)
				{
					TabIndex.Set(indexToSet);
				}
				else
				{
					TabIndexOnChange();
				}
			}

			// Example: index 0 gives null, meaning all kinds; index 2 gives TroopsKindId 1. The
			// cast of -1 for index 0 is overwritten just below.
			_kindIdFilter = (TroopsKindId)(KindIdDropDown.Index - 1);
			if (KindIdDropDown.Index == 0)
			{
				_kindIdFilter = null;
			}

			TroopsInfo.Set(new TroopsInfoControlContext.Data()
				{
					FilterSettings = new TroopsFilterHelper.FilterSettings() {OwnerId = user.Id},
					Filter = new TroopsFilterHelper.Filter() {CategoryFilter = TroopsFilterCategories.ThisUserInBunker, KindIdfilter = _kindIdFilter}
				});

			// The helper's result is stored inverted in IsBunkerEmpty.
			var isNotEmpty = TroopsInfoHelper.CheckIfBunkerIsEmpty(user, TroopsFilterCategories.ThisUserInBunker);
			IsBunkerEmpty.Set(!isNotEmpty);
		}

		protected override void EnableChildren()
		{
			if (_currentTab != null)
				_currentTab.Enable();
		}

		protected override void DisableChildren()
		{
			if (_currentTab != null)
				_currentTab.Disable();
		}

		private void TabIndexOnChange()
		{
			if (_currentTab != null)
				_currentTab.Disable();

			var tab = (Tab)TabIndex.Value;
			// Writing the tab back into the state makes a later Refresh reopen this tab rather
			// than the one requested when the form was opened.
			CurrentState.TabToOpen = tab;
			switch (tab)
			{
				case Tab.BuildingInfo:
				{
					if (_inBuildingInfo)
					{
						BuildingInfo.Set(CurrentState.ObjectRef, TitleText, CurrentState.SlotId);
						_currentTab = BuildingInfo;
						_inBuildingInfo = false;
						_inTroopsInfo = true;
					}
					break;
				}
				case Tab.TroopsInfo:
				{
					if (_inTroopsInfo)
					{
						TroopsInfo.Set(new TroopsFilterHelper.Filter() {CategoryFilter = TroopsFilterCategories.ThisUserInBunker});
						_currentTab = TroopsInfo;
						_inTroopsInfo = false;
						_inBuildingInfo = true;
					}
					break;
				}
			}
			// The wizard is told about every tab change, even when the tab was not set up again.
			AppViewModel.MainScene.Context.Wizard.Utils.CheckBunkerTab(tab);
			if (_currentTab != null)
				_currentTab.Enable();
		}

		public void OnClickSendToBunker()
		{
			// The source is all of the current user's troops and the target is the bunker owner,
			// sent with the bunker order.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State() { FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = _userId }, Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll }, OrderId = TroopsOrderId.Bunker });
		}

		public void OnClickReturnFromBunker()
		{
			// The source is limited to this user's troops already in the bunker, sent with the
			// return order.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State() { FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = _userId }, Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserInBunker }, OrderId = TroopsOrderId.Return });
		}

		public enum Tab
		{
			BuildingInfo,
			TroopsInfo
		}
	}
}
