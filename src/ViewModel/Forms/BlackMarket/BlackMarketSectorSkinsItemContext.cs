/*
 * One sector skin offer row. Set stores the skin type, and Refresh derives the display values plus
 * a three-way button state from the user's sector skin data. The current skin gives Discard, a
 * purchased skin gives Apply, and any other skin gives Get. That state picks both the localized
 * button text and what OnClickCallback does. Buying goes through a confirmation popup into
 * BuySkin, which switches the row to Apply and calls OnClickCallback again so the skin is selected
 * straight away.
 */
using System.Collections.Generic;

using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.BlackMarket
{
	public class BlackMarketSectorSkinsItemContext : RefreshableContext
	{
		public readonly StringProperty                     Name = new StringProperty();
		public readonly StringProperty                     DefenceBonus = new StringProperty();
		public readonly StringProperty                     GoldMoneyCount = new StringProperty();
		public readonly StringProperty                     ButtonText = new StringProperty();
		public readonly BoolProperty                       IsAlreadyBought = new BoolProperty();
		public readonly IntProperty                        TypeId = new IntProperty();
		public readonly IntProperty                        State = new IntProperty();
		public readonly Property<SectorSkinType>           Type = new Property<SectorSkinType>();

		public BlackMarketSectorSkinsItemContext()
		{
			
		}

		public BlackMarketSectorSkinsItemContext Set(UserReadContext user, SectorSkinType type)
		{
			Type.Set(type);
			MarkAsDirty();
			return this;
		}

		public void RefreshData()
		{
			MarkAsDirty();
		}

		protected override void Refresh(UserReadContext user)
		{
			// TypeId is not the static skin id but what GlobalMapSectorsHelper.GetCustomSectorSkin
			// returns for it, cast to int.
			TypeId.Set((int)GlobalMapSectorsHelper.GetCustomSectorSkin(Type.Value.Id));

			Name.Set(Type.Value.NameLocalized);
			// When the type has no bonus points, DefenceBonus is not written and keeps its earlier
			// value.
			if (Type.Value.DefenceBonusPoints != null)
			{
				DefenceBonus.Set(string.Format("+{0}", Type.Value.DefenceBonusPoints.Value));
			}
			GoldMoneyCount.Set(Type.Value.Price.GoldMoney);

			// Without SkinData, -1 and null match no skin, so the row falls through to Get.
			int currentSkinTypeId = -1;
			List<int> purchasedTypeIds = null;
			if (user.Sector.SkinData != null)
			{
				currentSkinTypeId = user.Sector.SkinData.CurrentSkinTypeId;
				purchasedTypeIds = user.Sector.SkinData.PurchasedSkinTypeIds;
			}

			if (currentSkinTypeId == Type.Value.Id)
			{
				State.Set((int)ButtonState.Discard);
				IsAlreadyBought.Set(true);
			}
			else if (purchasedTypeIds != null && purchasedTypeIds.Contains(Type.Value.Id))
			{
				State.Set((int)ButtonState.Apply);
				IsAlreadyBought.Set(true);
			}
			else
			{
				State.Set((int)ButtonState.Get);
				IsAlreadyBought.Set(false);
			}

			// The key is built from the lowercased state name. For example, Apply becomes
			// "forms-blackMarket-sectorSkins-apply".
			ButtonText.SetLocalizedValue(string.Format("forms-blackMarket-sectorSkins-{0}", ((ButtonState)State.Value).ToString().ToLower()));
		}

		/// <summary>
		/// State stores these values as ints, so their order is part of what State means.
		/// </summary>
		private enum ButtonState
		{
			Get,
			Apply,
			Discard
		}

		public void OnClickCallback()
		{
			switch ((ButtonState)((int)State))
			{
			case ButtonState.Get:
				// The purchase confirmation opens only when CheckAndOpen returns true for this
				// skin's price.
				bool isMiniBankOpened = MiniBankHelper.CheckAndOpen(Type.Value.Price);
				if (isMiniBankOpened)
				{
					ConfirmSectorSkinBuying();
				}
				break;
			case ButtonState.Apply:
				new SelectSectorSkinCmd(Type.Value.Id).Execute();
				break;
			default:
				// Discard sends -1 to select no skin.
				new SelectSectorSkinCmd(-1).Execute();
				break;
			}
		}

		private void ConfirmSectorSkinBuying()
		{
			if (Type == null) return;
			
			AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
			{
				Resources = Type.Value.Price,
				OnOkClick = BuySkin
			});
		}

		private void BuySkin()
		{
			// When the purchase starts, the row is set to Apply and OnClickCallback runs again,
			// which sends SelectSectorSkinCmd for this skin.
			new BuySectorSkinCmd(Type)
				.IfStarting(cmd =>
					            {
									MarkAsDirty();
									State.Set((int)ButtonState.Apply);
									OnClickCallback();
					            })
				.Execute();
		}
	}
}
