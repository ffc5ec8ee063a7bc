/*
 * A view-model for one row of the black market's proto-crystal offers, which can be a caravan
 * capacity boost, extra favourite users, skill points or a drawing part. Calling a typed setter,
 * or Set with a parameters row, records the kind and its data and marks the row dirty. Refresh
 * then reads static data and the user's drawings and pushes the display values through SetData.
 * OnClickCallback sends the purchase command for the current kind, and each command's callbacks
 * mark the row dirty so it redraws. For drawings, Refresh also computes _drawingTypeId and
 * _partNumber, which Subscribe and BuyDrawing read, so Refresh must have run before a drawing is
 * bought.
 */
using System;

using Assets.Model;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Popups;
using UnityEngine;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.BlackMarket;

namespace Assets.ViewModel.Forms.BlackMarket
{
	public class BlackMarketProtoCrystalsItemContext : RefreshableContext, ISettableContext<BlackMarketProtoCrystalsContext.ProtoCrystallsParameters>
	{
		/// <summary>
		/// The kind chosen here decides which fields Refresh and OnClickCallback read; a parameters
		/// row carries one of these values to pick its setter.
		/// </summary>
		public enum ItemType
		{
			CaravansBoost,
			ExtraFavouriteUsers,
			SkillPoints,
			Drawing,
			// The later list names the first two kinds so.
			Caravan = CaravansBoost,
			FavoriteUsers = ExtraFavouriteUsers,
		}


		public readonly StringProperty             Name = new StringProperty();
		public readonly StringProperty             CrystalsCount = new StringProperty();
		public readonly StringProperty             ButtonText = new StringProperty();
		public readonly StringProperty             Description = new StringProperty();
		public readonly IntProperty                ItemSpriteIndex = new IntProperty();
		public readonly BoolProperty               IsAvailable = new BoolProperty();
		public readonly StringProperty             CollectedCount = new StringProperty();
		public readonly BoolProperty               IsItem = new BoolProperty();
		public readonly IntProperty                TechId = new IntProperty();
		public readonly BoolProperty               Enable = new BoolProperty(); 
		public EventNoExcept                       OnChange = new EventNoExcept();

		/// <summary>
		/// This is set only in the Drawing branch of Refresh. Both the drawing subscription filter
		/// and BuyDrawing read it, so it keeps its default until the first drawing refresh.
		/// </summary>
		private int                                _drawingTypeId;
		/// <summary>
		/// A 1-based number for the first part the user has not collected. BuyDrawing sends it
		/// minus one as a zero-based index.
		/// </summary>
		private int                                _partNumber;
		private ItemType                           _itemType;
		private CaravansCapacityBoostType          _caravanBoostType;
		private ExtraFavoriteUsersBoostType        _extraFavouriteUsersType;
		private int                                _extraSkills;
		/// <summary>
		/// Only skill points use this price. The boost kinds read their price from their boost
		/// type, and drawings read it from the drawing type.
		/// </summary>
		private int                                _price;

		
		public BlackMarketProtoCrystalsItemContext()
		{
			
		}

		protected override void Subscribe(UserReadContext user)
		{
			// The filter reads _drawingTypeId when each event fires, so it follows whatever value
			// the latest Refresh stored.
			Subscriber.Enable(user.Drawings.OnAdded, o => o.TypeId == _drawingTypeId);
		}

		/// <summary>
		/// The setters return this so calls can be chained. Each setter writes only its own kind's
		/// fields, so data left from an earlier kind stays but is ignored.
		/// </summary>
		public BlackMarketProtoCrystalsItemContext SetCaravansBoost(CaravansCapacityBoostType type)
		{
			_caravanBoostType = type;
			_itemType = ItemType.CaravansBoost;
			MarkAsDirty();
			return this;
		}

		public BlackMarketProtoCrystalsItemContext SetExtraFavouriteUsers(ExtraFavoriteUsersBoostType type)
		{
			_extraFavouriteUsersType = type;
			_itemType = ItemType.ExtraFavouriteUsers;
			MarkAsDirty();
			return this;
		}

		public BlackMarketProtoCrystalsItemContext SetSkillPoints(int count, int price)
		{
			_extraSkills = count;
			_price = price;
			_itemType = ItemType.SkillPoints;
			MarkAsDirty();
			return this;
		}

		public BlackMarketProtoCrystalsItemContext SetDrawing(int techTypeId)
		{
			// The tech id goes into the bindable TechId and not a private field, because OnClick
			// also reads it to open the tech info form.
			TechId.Set(techTypeId);
			_itemType = ItemType.Drawing;
			MarkAsDirty();
			return this;
		}

		/// <summary>
		/// One offer row of the later list: the kind picks which Set runs.
		/// </summary>
		public void Set(BlackMarketProtoCrystalsContext.ProtoCrystallsParameters parameters)
		{
			// Any Type value outside the four cases leaves the row unchanged.
			switch (parameters.Type)
			{
			case ItemType.CaravansBoost:
				SetCaravansBoost(parameters.CaravanBoost);
				break;
			case ItemType.ExtraFavouriteUsers:
				SetExtraFavouriteUsers(parameters.FavoriteUsersBoost);
				break;
			case ItemType.SkillPoints:
				SetSkillPoints(parameters.Count, parameters.Price);
				break;
			case ItemType.Drawing:
				SetDrawing(parameters.TechId);
				break;
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			string name;
			long crystalsCount;
			string description;
			int itemSpriteIndex;
			string buttonText;
			bool isAvailable;
			// Only the Drawing branch changes these defaults, so every other kind shows as an
			// enabled item.
			bool isEnable = true;
			bool isItem = true;
			string additionalDescription = string.Empty;
			ILocalizator localizator = Localizer.Instance;

			switch (_itemType)
			{
			case ItemType.CaravansBoost:
				name = localizator.Localize("forms-blackMarket-protoCrystals-caravanBoost");
				crystalsCount = (long)_caravanBoostType.Price.BlackCrystals;
				// A BoostValue of 15 shows as "+15%".
				description = string.Format("+{0}%", _caravanBoostType.BoostValue);
				itemSpriteIndex = 0;
				buttonText = localizator.Localize("forms-blackMarket-items-buttonBuyAndUse");
				isAvailable = true;
				break;
			case ItemType.ExtraFavouriteUsers:
				name = localizator.Localize("forms-blackMarket-protoCrystals-extraFavouriteUsers", StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit);
				crystalsCount = (long)_extraFavouriteUsersType.Price.BlackCrystals;
				description = string.Format("+{0}", _extraFavouriteUsersType.BoostValue);
				itemSpriteIndex = 1;
				buttonText = localizator.Localize("forms-blackMarket-items-buttonBuyAndUse");
				isAvailable = true;
				break;
			case ItemType.SkillPoints:
				name = localizator.Localize("forms-blackMarket-protoCrystals-skillPoint");
				crystalsCount = _price;
				// The skill point row always shows "+1", whatever count was passed to
				// SetSkillPoints.
				description = string.Format("+{0}", 1);
				itemSpriteIndex = 2;
				buttonText = localizator.Localize("forms-blackMarket-items-buttonBuy");
				isAvailable = true;
				break;
			case ItemType.Drawing:
			{
				if (TechId.Value == -1)
				{
					throw new InvalidOperationException("Not setted typeId");
				}

				SceneObjectType techType = StaticData.GetObjectType(TechId);
				SceneObjectType drawingType = StaticData.GetDrawingForTechnology(TechId);

				// This may be null when the user owns no drawing for the technology. The null
				// checks below then leave the part number at 1 and the collected count at 0.
				SceneObject drawing = user.Drawings.GetDrawingForTechnology(TechId);

				_drawingTypeId = drawingType.Id;
				_partNumber = 1;

				int collectedCount = 0;
				int partsCount = 0;

				if (drawing != null && drawing.DrawingInfo != null && drawing.DrawingInfo.DrawingParts != null)
				{
					// The first zero entry marks the first missing part. For example, parts
					// [1,1,0,0] give _partNumber 3, and with no zero entry the number stays 1.
					for (int i = 0; i < drawing.DrawingInfo.DrawingParts.Length; ++i)
					{
						if (drawing.DrawingInfo.DrawingParts[i] == 0)
						{
							_partNumber = i + 1;
							break;
						}
					}

					collectedCount = drawing.DrawingInfo.PartsCollected;
				}

				// The button is disabled only when the collected count equals the part number. For
				// example, 2 collected with part 3 next leaves it enabled.
				isEnable = collectedCount != _partNumber;

				partsCount = drawingType.DrawingInfo.PartsCount;

				name = techType.Name;
				crystalsCount = (long)drawingType.DrawingInfo.PricePerPart.BlackCrystals;
				description = localizator.Localize("forms-blackMarket-protoCrystals-part", _partNumber);
				itemSpriteIndex = 0;
				buttonText = localizator.Localize("forms-blackMarket-items-buttonBuy");
				isAvailable = true;
				// The "collected of total" text is built only when the drawing type has parts. It
				// is shown through CollectedCount.
				additionalDescription = partsCount == 0 ? String.Empty : Localizer.Instance.Localize("forms-blackMarket-protoCrystals-partsCollected", new object[] { collectedCount, partsCount });
				isItem = false;
			}
			break;
			default:
				throw new ArgumentOutOfRangeException();
			}

			SetData(name, crystalsCount, description, itemSpriteIndex, buttonText, isAvailable, additionalDescription, isItem, isEnable);
		}

		/// <summary>
		/// Every display property is written in one place. Note that additionalDescription lands in
		/// CollectedCount.
		/// </summary>
		private void SetData(string name, long crystalsCount, string description, int itemSpriteIndex, string buttonText, bool isAvailable, string additionalDescription, bool isItem, bool isEnable)
		{
			Name.Set(name);
			CrystalsCount.Set(crystalsCount);
			Description.Set(description);
			ItemSpriteIndex.Set(itemSpriteIndex);
			ButtonText.Set(buttonText);
			IsAvailable.Set(isAvailable);
			CollectedCount.Set(additionalDescription);
			IsItem.Set(isItem);
			Enable.Set(isEnable);
		}

		public void OnClick()
		{
			// This opens the tech info form for TechId whatever the row's kind is.
			AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(TechId));
		}

		public void OnClickCallback()
		{
			// Clicks are ignored while the app model is inactive.
			if (!AppModel.IsActive)  return;

			switch (_itemType)
			{
			case ItemType.CaravansBoost:
				// The row is marked dirty when the command starts, when it is cancelled or fails,
				// and when it succeeds, so it redraws at every stage. Success also queues OnChange
				// for listeners.
				new BuyCaravansCapacityBoostCmd(_caravanBoostType.TypeId)
					.IfCancelledOrError(cmd => MarkAsDirty())
					.IfStarting(cmd => MarkAsDirty())
					.IfOk(cmd =>
					{
						MarkAsDirty();
						if (OnChange != null)
						{
							OnChange.Enqueue();
						}
					})
					.Execute();
				break;
			case ItemType.ExtraFavouriteUsers:
				new BuyExtraFavoriteUsersCmd(_extraFavouriteUsersType.TypeId)
					.IfCancelledOrError(cmd => MarkAsDirty())
					.IfStarting(cmd => MarkAsDirty())
					.IfOk(cmd =>
					{
						MarkAsDirty();
						if (OnChange != null)
						{
							OnChange.Enqueue();
						}
					})
					.Execute();
				break;
			case ItemType.SkillPoints:
				// _extraSkills is sent as the amount. Success only marks the row dirty and does
				// not queue OnChange.
				new BuySkillPointsCmd(_extraSkills)
					.IfCancelledOrError(cmd => MarkAsDirty())
					.IfStarting(cmd => MarkAsDirty())
					.IfOk(cmd => MarkAsDirty())
					.Execute();
				break;
			case ItemType.Drawing:
				// The user context is disposed when this block ends. The dialog callback runs
				// later and does not use it.
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					var techObject = user.Technologies[TechId];
					// If the technology's Buyable reports MissingObjects, a Yes/No dialog asks
					// first and only Yes buys. Otherwise the part is bought at once.
					if (techObject.Buyable.MissingObjects != null)
					{
						AppViewModel.Dialogs.OpenMessageBox(
							Localizer.Instance.Localize("popup-blackMarket-drawings-areYouSure"),
							DialogResult.Yes | DialogResult.No,
							false,
							result =>
							{
								if (result == DialogResult.Yes)
								{
									BuyDrawing();
								}
							});
					}
					else
					{
						BuyDrawing();
					}
				}
				break;
			}
		}

		protected void BuyDrawing()
		{
			// The 1-based part number found in Refresh is converted to a zero-based index here.
			new BuyBlackMarketOfferCmd(_drawingTypeId, _partNumber - 1)
				.IfCancelledOrError(cmd => MarkAsDirty())
				.IfStarting(command => MarkAsDirty())
				.Execute();
		}
	}
}
