/*
 * View model for a popup shown when a teleport cannot be used right now, driven by a State that
 * holds the info type plus either a user note or an alliance city callback. Set fills the texts
 * from TeleportHelper by type. For the item and alliance city types it loads the black market
 * price, and for the two time-limit types it shows a countdown that Subscribe keeps updated on
 * normalization ticks. Click routes to the black market or the map. BuyAndUse checks its
 * preconditions, closes the popup and opens a purchase confirmation; its OK handler buys one
 * teleport item and uses it on success.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class TeleportationUnavailablePopupContext : PopupContextRefreshable<TeleportationUnavailablePopupContext.State>
    {
        /// <summary>
        /// Black market item type ids that OnOkAction buys: the first for every info type except
        /// alliance city, the second for alliance city.
        /// </summary>
        private const int SectorTeleportItemTypeId = 1700;
        private const int AllianceCityTeleportItemTypeId = 13000;

        /// <summary>
        /// Numeric value of CurrentState.InfoType, written in Set.
        /// </summary>
        public readonly IntProperty TeleportInfoTypeId = new IntProperty();
        public readonly StringProperty NewMapPos = new StringProperty();

        public readonly StringProperty InfoText = new StringProperty();
        public readonly StringProperty Timer = new StringProperty();

        public readonly StringProperty ButtonText = new StringProperty();

        public readonly StringProperty Caption = new StringProperty();

        /// <summary>
        /// Price of the item loaded by SetInfoByItem; BuyAndUse passes its Resources to the
        /// confirmation popup.
        /// </summary>
        public readonly ResourcesContext Resources = new ResourcesContext();

        public readonly StringProperty Name = new StringProperty();

        /// <summary>
        /// False when the item is missing from static data, otherwise the item's HasPrice.
        /// </summary>
        public readonly BoolProperty AvailablePurchasing = new BoolProperty();

        public class State
        {
            public TeleportInfoType InfoType;
            public UserNote Note;

            public Action OnUseACTeleportAction;

            /// <summary>
            /// Constructor for the note-based types; the note is what UseTeleport teleports with.
            /// </summary>
            public State(TeleportInfoType type, UserNote note = null)
            {
                InfoType = type;
                Note = note;
            }

            /// <summary>
            /// Alliance city constructor: the type is fixed, Note stays null and the callback
            /// replaces the TeleportCmd in UseTeleport.
            /// </summary>
            public State(Action onUseACTeleportAction)
            {
                OnUseACTeleportAction = onUseACTeleportAction;
                InfoType = TeleportInfoType.AllianceCityTeleport;
            }
        }

        public TeleportationUnavailablePopupContext() {}

        protected override void Set()
        {
            base.Set();

            // With no state, the properties keep whatever they held after base.Set.
            if (CurrentState == null)
            {
                return;
            }

            TeleportInfoTypeId.Set((int)CurrentState.InfoType);
            InfoText.Set(TeleportHelper.GetTeleportItemPopupInfoText(CurrentState.InfoType));
            ButtonText.Set(TeleportHelper.GetTeleportItemPopupButtonText(CurrentState.InfoType));
            Caption.Set(TeleportHelper.GetTeleportItemPopupCaptionText(CurrentState.InfoType));

            // Types not listed here, such as RandomTeleportResultInfo, only get the texts set
            // above.
            switch (CurrentState.InfoType)
            {
                case TeleportInfoType.ItemInfo:
                    SetInfoByItem(BlackMarketItemId.SectorTeleport);
                    break;
                case TeleportInfoType.AllianceCityTeleport:
                    SetInfoByItem(BlackMarketItemId.AllianceCityTeleport);
                    break;
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    // Set has no user argument, so a user is read here and disposed once the timer
                    // is written.
                    using (var user = AppModel.ReadUser())
                    {
                        SetTeleportationAvailabilityTimer(user);
                    }
                    break;
            }
        }

       
        private void SetInfoByItem(BlackMarketItemId itemId)
        {
            // If the item is not found, purchasing is disabled and Name and Resources keep their
            // previous values.
            var item = StaticData.Current.BlackMarketData.GetType((int) itemId);
            if (item == null)
            {
                AvailablePurchasing.Set(false);
                return;
            }

            AvailablePurchasing.Set(item.HasPrice);
            Name.Set(item.Name);
            Resources.Set(item.GetPrice());
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (CurrentState == null)
            {
                return;
            }

            // Only the two time-limit types enable normalization updates, which drive
            // RefreshOnNormalized and its timer.
            if (CurrentState.InfoType == TeleportInfoType.RandomTeleportTimeLimit ||
                CurrentState.InfoType == TeleportInfoType.DirectedTeleportTimeLimit)
            {
                Subscriber.EnableOnNormalized();
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetTeleportationAvailabilityTimer(user);
        }

        private void SetTeleportationAvailabilityTimer(UserReadContext user)
        {
            // A null or negative remaining time closes the popup instead of showing a timer;
            // exactly 0 seconds is still displayed.
            var diffTime = TeleportHelper.GetTimeToNextTeleportation(user, CurrentState.InfoType);
            if (diffTime == null || diffTime.Value.TotalSeconds < 0)
            {
                ClosePopup();
                return;
            }

            Timer.Set(diffTime.Value.GetDateTimeString());
        }

        public void Click()
        {
            // Click does nothing, and does not close the popup, while there is no state.
            if(CurrentState == null)
            {
                return;
            }

            // ItemInfo opens the black market on the Teleports category and
            // RandomTeleportResultInfo closes the forms and opens the map. Every other type only
            // closes the popup below.
            switch (CurrentState.InfoType)
            {
                case TeleportInfoType.ItemInfo:
                    AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Teleports));
                    break;
                case TeleportInfoType.RandomTeleportResultInfo:
                    AppViewModel.Forms.Close();
                    AppViewModel.MainScene.OpenMap();
                    break;
            }

            ClosePopup();
        }

#region BuyAndUseElements
        /// <summary>
        /// Runs as the IfOk handler of the purchase command; the cmd argument is not used. For
        /// alliance city it calls the stored callback if there is one; for the other types it
        /// teleports with the note's id and map position.
        /// </summary>
        private void UseTeleport(IGameCmd cmd)
        {
            if (CurrentState.InfoType == TeleportInfoType.AllianceCityTeleport)
            {
                if (CurrentState.OnUseACTeleportAction != null)
                {
                    CurrentState.OnUseACTeleportAction();
                }
            }
            else
            {
                new TeleportCmd(CurrentState.Note.Id, CurrentState.Note.MapPos).Execute();
            }
        }

        public void BuyAndUse()
        {
            // The alliance city type needs no note, since its use goes through the callback.
            var isACTeleport = CurrentState.InfoType == TeleportInfoType.AllianceCityTeleport;

            // The other types need a note with a map position for TeleportCmd; without one nothing
            // happens and the popup stays open.
            if (!isACTeleport && (CurrentState.Note == null || CurrentState.Note.MapPos == null))
            {
                return;
            }

            if (CurrentState.InfoType == TeleportInfoType.AllianceCityTeleport)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    // Without city permissions a localized alert is shown and the popup closes
                    // before any purchase is offered.
                    if (!user.Alliance.City.HasCityPermissions())
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-allianceCityTeleportPopupContext-permissionsAlert"), DialogResult.Ok, true, null,
                        null, null, false, ButtonColor.Red);
                        ClosePopup();
                        return;
                    }
                }
                
            }

            // The popup closes before the confirmation opens.
            ClosePopup();

            // The confirmation gets the price from Resources and calls OnOkAction when accepted.
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(Resources.Resources, OnOkAction));
        }

        private void OnOkAction()
        {
            // Quantity is 1; the item id is replaced below for alliance city.
            var buyCommand = new BuyBlackMarketItemCmd(SectorTeleportItemTypeId, false, 1);
                if (CurrentState.InfoType == TeleportInfoType.AllianceCityTeleport)
                {
                    buyCommand = new BuyBlackMarketItemCmd(AllianceCityTeleportItemTypeId, false, 1);
                }

            // UseTeleport runs only if the purchase reports OK.
            buyCommand.IfOk(UseTeleport).Execute();
        }
#endregion BuyAndUseElements


        /// <summary>
        /// Used by Click, BuyAndUse and the timer expiry path, so every one of them closes with
        /// Close(true).
        /// </summary>
        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
