/*
 * Shows the VIP level-up popup when the VIP level changes between refreshes, or when the model
 * flags a level-up on sign-in. Whether the feature is on is decided once in Initialize, and every
 * later step does nothing when it is off.
 */
namespace Assets.ViewModel.Base.Controls.MainScene
{
	using Assets.Model.Base;
	using Assets.Model;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.Model.Gameplay.Static;
	using Assets.Model.Gameplay.Vip;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;

	/// <summary>
	/// The main scene vip context.
	/// </summary>
	public class MainSceneVipContext : RefreshableContext
	{
		/// <summary>
		/// The last VIP level seen. Initialize sets it and each enabled Refresh overwrites it, so a
		/// change is detected by comparing against it.
		/// </summary>
		private int _currentLevel;
		private bool _openedVipLevelPopupAfterSignIn;
		/// <summary>
		/// This is read only in Initialize, so Subscribe and Refresh keep the value from that
		/// moment.
		/// </summary>
		private bool _enabled;

		#region context overrides and methods

		protected override void Initialize(UserReadContext user)
		{
			_enabled = VipWrapper.VipFeatureEnabled(user);
			_currentLevel = user.Vip.VipLevel;
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (_enabled)
			{
				Subscriber.Enable(user.Vip.VipLevelChanged);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			if (!_enabled)
			{
				return;
			}

			// The level is saved before the CanShowVipLevelUp check. A suppressed change is
			// therefore not reported again: prev 2 now 3 with the check false means the next
			// refresh compares 3 to 3.
			var prevLevel = _currentLevel;
			_currentLevel = user.Vip.VipLevel;

			if (!this.CanShowVipLevelUp(user))
			{
				return;
			}

			if (!user.Vip.LevelUpOnSignIn && prevLevel == _currentLevel)
			{
				return;
			}

			// Clearing the flag makes the sign-in popup fire once. Later refreshes need a real
			// level change.
			if (user.Vip.LevelUpOnSignIn)
			{
				user.Vip.LevelUpOnSignIn = false;
			}

			AppViewModel.Alerts.OpenSync(PopupType.VipLevelUpPopup, StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel));
		}

		/// <summary>
		/// Can show vip level up
		/// </summary>
		protected virtual bool CanShowVipLevelUp(UserReadContext user)
		{
			// Virtual hook that lets subclasses suppress the popup. The base version always allows
			// it.
			return true;
		}

		#endregion
	}
}
