/*
 * Lets the player rename their sector using a black-market item. Refresh loads the item with id
 * 900 and stores its gold price, its name and how many the user owns. OnUseItem first checks the
 * typed name locally: it must differ from the current sector name and pass the profanity check. It
 * then runs the rename command, either directly or, when no item is owned, after MiniBankHelper
 * validates the purchase. The _isForm flag, set through Set, decides whether messages appear as
 * modal boxes or in AlertText; it is read during refresh, so Set should come first.
 */
using System;
using System.Globalization;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Misc;
using Assets.Model.Common.ProfanityFilter;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;
// ReSharper disable StringLiteralTypo

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class ChangeNameContext : RefreshableContext
	{
		public Action OnActionFinished;

		public readonly BoolProperty IsAlreadyUsed = new BoolProperty();
		public readonly BoolProperty ChangingInProgress = new BoolProperty();
		public readonly StringProperty NewName = new StringProperty();
		public readonly StringProperty AvailableVariants = new StringProperty();
		public readonly StringProperty AlertText = new StringProperty();
		public readonly BoolProperty IsBought = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty AmountInStock = new StringProperty();
		public readonly LongProperty Price = new LongProperty();

		BlackMarketItem _item;

		/// <summary>
		/// When true, errors open red message boxes and the stock shows as a localized phrase; when
		/// false, errors go to AlertText and the stock shows as a bare number.
		/// </summary>
		bool _isForm;

		public ChangeNameContext(){}

		public void Set(bool isForm)
		{
			_isForm = isForm;
		}

		/// <summary>
		/// Clears the previous attempt each time the context is enabled, so a stale name or "taken"
		/// flag does not carry over.
		/// </summary>
		protected override void OnEnabled()
		{
			IsAlreadyUsed.Set(false);
			NewName.Set(string.Empty);
		}

		protected override void Refresh(UserReadContext user)
		{
			AlertText.Set(string.Empty);
			SetRenameItemData(user);
		}

		void SetRenameItemData(UserReadContext user)
		{
			_item = StaticData.Current.BlackMarketData.GetType(900);
			// With no such item, _item stays null and both OnUseItem and OnBuyButtonClick return
			// without doing anything.
			if (_item == null) return;
			
			Price.Set((long) _item.GetPrice(user).GoldMoney);
			Name.Set(_item.Name);
			int temp = user.BlackMarket.GetItemsCount(_item.Id);
			// For example, with 3 owned, popup mode shows "3" and form mode shows the localized
			// in-stock text filled with 3.
			string amount = !_isForm ? temp.ToString(CultureInfo.InvariantCulture) : Localizer.Instance.Localize("forms-blackMarket-items-inStock", temp);
			AmountInStock.Set(amount);

			IsBought.Set(temp > 0);
		}

		bool ItemUsageValidation()
		{
			IsAlreadyUsed.Set(false);
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				// Rejects an unchanged name before any server call; the profanity check below runs
				// only after this passes.
				if (user.Sector.Name == NewName)
				{
					if (_isForm)
						AppViewModel.Dialogs.OpenMessageBox(
							Localizer.Instance.Localize("popup-changeName-sameName"),
							DialogResult.Ok, true, buttonColor: ButtonColor.Red);
					else AlertText.Set(Localizer.Instance.Localize("popup-changeName-sameName"));
					return false;
				}
			}

			if (ProfanityManager.CheckUserName(NewName))
				return true;
			ShowWrongNamePopup();
			return false;
		}

		void UseItem()
		{
			// The second argument is true exactly when the user owns none of the item.
			var c = new TrySetSectorNameCmd(NewName, !IsBought);
			c
				.IfStarting(cmd =>
				{
					ChangingInProgress.Set(true);
					// The input stays blocked until the IfFinished handler below unblocks it.
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
				})
				.IfOk(cmd =>
				{
					TrySetSectorNameCmd tc = (TrySetSectorNameCmd) cmd;
					ChangingInProgress.Set(false);
					// Server verdicts are checked in order: an invalid name first, then a taken
					// name with suggested alternatives, and only then success.
					if (tc.Dto.InvalidName)
					{
						ShowWrongNamePopup();
						return;
					}

					if (tc.Dto.Taken)
					{
						IsAlreadyUsed.Set(true);
						AlertText.Set(Localizer.Instance.Localize("forms-changeName-alreadyUsed"));
						AvailableVariants.Set(ComposeAvailableNames(tc.Dto.AlternativeNames));
						return;
					}
					else
					{
						IsAlreadyUsed.Set(false);
						AlertText.Set(string.Empty);
					}

					// Popup mode only closes the popup; form mode shows a confirmation alert and
					// then closes the form.
					if (!_isForm)
					{
						AppViewModel.Popups.Close(PopupType.ChangeNamePopup);
						return;
					}

					AppViewModel.Alerts.OpenSync(PopupType.AlertPopup, new AlertPopupContext.State
					{
						Buttons = DialogResult.Ok,
						Message = Localizer.Instance.Localize("popup-changeName-ok")
					});
					AppViewModel.Forms.CloseSync();
				})
				.IfError(cmd =>
				{
					// The error path marks the name as used but leaves AlertText unchanged.
					IsAlreadyUsed.Set(true);
					ChangingInProgress.Set(false);
				})
				.IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
				.Execute();
		}

		static void BuyItem(Resources price, int bmId, Action callback)
		{
			var miniBankParams = new MiniBankHelper.Params {Price = price};
			var buyCommand = new BuyBlackMarketItemCmd(bmId, false, 1);
			// The buy command, for one item, executes only from MiniBankHelper's OK callback, and
			// callback runs only if that command succeeds.
			miniBankParams.OnOkCallback = buyCommand.IfOk(cmd=>callback()).Execute;

			MiniBankHelper.ValidatePurchase(miniBankParams);
		}

		void ShowWrongNamePopup()
		{
			if (_isForm)
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("popups-changeName-wrongWords"),
						DialogResult.Ok, true, buttonColor: ButtonColor.Red);
			else AlertText.Set(Localizer.Instance.Localize("popups-changeName-wrongWords"));
		}

		static string ComposeAvailableNames(string[] names)
		{
			// Puts each suggestion on its own line; null or empty input gives an empty string.
			return names == null || names.Length == 0 ? string.Empty : string.Join(Environment.NewLine, names);
		}

		public void OnUseItem()
		{
			if (_item == null || !ItemUsageValidation()) return;
			// When nothing is owned, no buy command is sent here: MiniBankHelper validates the
			// price and calls UseItem on OK.
			if (!IsBought)
			{
				Assets.Model.Gameplay.Common.Resources price;
				using (var user = AppModel.ReadUserOrUseCurrent())
					price = _item.GetPrice(user);
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {Price = price, OnOkCallback = UseItem});
				return;
			}

			UseItem();
		}

		public void OnBuyButtonClick()
		{
			if (_item == null) return;
			Assets.Model.Gameplay.Common.Resources price;
			using (var user = AppModel.ReadUserOrUseCurrent())
				price = _item.GetPrice(user);
			// MarkAsDirty runs only after a successful purchase.
			BuyItem(price, _item.Id, MarkAsDirty);
		}
	}
}
