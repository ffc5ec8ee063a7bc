/*
 * Form showing another user's profile and character inventory as two tabs. The constructor and
 * Refresh both throw when the app model is active but static data is not loaded. Initialize picks
 * the starting tab, flag and title from the inventory feature setting, and Refresh passes the user
 * id from CurrentState to both child contexts.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using System;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class AnotherUserInfoContext : FormContext<AnotherUserInfoContext.State>
	{
		public class State
		{
			public long UserId;
		}

		private enum Tab
		{
			UserProfile,
			UserCharacter
		}

		public readonly TabsContext Tabs;

		public readonly AnotherUserProfileContext Profile = new AnotherUserProfileContext();

		public readonly CharacterInventoryContext CharacterInventory = new CharacterInventoryContext();

		public readonly BoolProperty UserGameDataEnabled = new BoolProperty();

		public AnotherUserInfoContext()
		{
			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init UserInfo without StaticData");
			}
			// Tab order is profile at index 0 and inventory at index 1, which Initialize relies
			// on.
			Tabs = new TabsContext(Profile, CharacterInventory);
		}

		protected override void Initialize(UserReadContext user)
		{
			base.Initialize(user);
			// Opens on the inventory tab when the inventory feature is enabled, otherwise on the
			// profile tab.
			Tabs.Index = ((!AppModel.Settings.Features.Inventory.Enabled) ? 0 : 1);
			UserGameDataEnabled.Set(AppModel.Settings.Features.Inventory.Enabled);
			TitleText.SetLocalizedValue((!AppModel.Settings.Features.Inventory.Enabled) ? "forms-userInfo-title" : "forms-anotherUserInfo-title");
		}

		protected override void Refresh(UserReadContext user)
		{
			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init UserInfo without StaticData");
			}
			// Refresh needs the form to have been opened with a State; without one it throws
			// rather than showing empty tabs.
			if (CurrentState == null)
			{
				throw new InvalidOperationException("CurrentState is null");
			}
			Profile.Set(CurrentState.UserId);
			CharacterInventory.Set(CurrentState.UserId);
		}
	}
}
