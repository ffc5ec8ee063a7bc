/*
 * Drives a form for sending one resource type by caravan to another user. The chosen type and the
 * caravan capacity set the quantity range. A slider and a numeric input stay in step, and each
 * slider change rebuilds the trading payload and its delivery time. Initialize wires the property
 * handlers, Subscribe flags the slider for a reset, and Refresh reads caravan capacity before
 * recomputing the range. OnSendResources sends whatever payload the last slider change built, and
 * CheckAndOpenSendResources is the entry point, gated on a technology check.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.SendResources
{
    internal class SendResourcesContext : FormContext<SendResourcesContext.State>
    {
        public class State
        {
            /// <summary>
            /// Id of the receiving user: it is the command target and the key for that user's note,
            /// which supplies map position and alliance.
            /// </summary>
            public long TargetUserId;
        }

        public readonly StringProperty CaravansCapacity = new StringProperty();
        public readonly IntProperty ResourceType = new IntProperty((int)ResourceTypeId.Money);
        public readonly StringProperty DeliveryTime = new StringProperty();
        public readonly IntProperty MaxQuantity = new IntProperty();
        public readonly IntProperty MinQuantity = new IntProperty();
        /// <summary>
        /// Copied from the user's caravan capacity in Refresh and used as the upper bound for
        /// MaxQuantity; it is 0 until the first Refresh.
        /// </summary>
        protected long Capacity;
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly BoolProperty CanSend = new BoolProperty();
        /// <summary>
        /// Built in SliderValueChanged and sent unchanged by OnSendResources, so it reflects the
        /// last slider value; it is null until the slider first changes.
        /// </summary>
        private TradingPayload _payload;
        /// <summary>
        /// Asks the next Refresh to move the slider to the new maximum; set on subscribe and on
        /// every resource selection.
        /// </summary>
        private bool _isDirty;

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-sendResources-title"));
            InputSelectorValue.OnChange += InputValueChanged;
            SliderSelectorValue.OnChange += SliderValueChanged;
            ResourceType.OnChange += OnResourceChanged;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(user.Technologies.OnChanged);
            _isDirty = true;
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetCurrentResourceData(user);
        }
        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState == null)
            {
                // Refresh needs the target user from the state passed when the form was opened.
                throw new NullReferenceException("SendResources state is empty");
            }
            Capacity = user.Units.CaravanCapacity;
            CaravansCapacity.Set($"{Capacity} {Localizer.Instance.Localize("forms-sendResources-count")}");
            SetCurrentResourceData(user);
            ResourceType.Set(ResourceType.Value);
            if (_isDirty)
            {
                // Defaults the selection to the full allowed amount. The slider handler then syncs
                // the input and builds the payload. Clearing the flag keeps later refreshes from
                // overwriting the user's choice.
                SliderSelectorValue.Set(MaxQuantity);
                _isDirty = false;
            }
        }

        protected void SetCurrentResourceData(UserReadContext user)
        {
            double maxValue;
            switch ((ResourceTypeId)ResourceType.Value)
            {
                case ResourceTypeId.Money:
                    maxValue = user.Resources.Raw.Money;
                    break;
                case ResourceTypeId.Uranium:
                    maxValue = user.Resources.Raw.Uranium;
                    break;
                case ResourceTypeId.Titanite:
                    maxValue = user.Resources.Raw.Titanite;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Takes the smaller of capacity and stock, truncated to int. For example, capacity 500
            // with 320 uranium gives 320, and capacity 500 with 1200 money gives 500.
            MaxQuantity.Set(Capacity < maxValue ? (int)Capacity : (int)maxValue);
            // The minimum is 1 whenever anything can be sent; otherwise both bounds are 0.
            MinQuantity.Set(MaxQuantity > 0
                ? 1
                : 0);
        }

        public void OnSendResources()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                long id = user.Id;
                user.Dispose();
                // Sends one caravan with the last built payload; only on success is the form
                // marked dirty, closed and the map opened.
                new UnitSendCmd(id, CurrentState.TargetUserId, _payload, null).IfOk(cmd =>
                {
                    MarkAsDirty();
                    AppViewModel.Forms.Close();
                    AppViewModel.MainScene.OpenMap();
                }).Execute();
            }
        }

        public void SelectMoney()
        {
            ResourceType.Set((int)ResourceTypeId.Money);
            _isDirty = true;
            MarkAsDirty();
        }

        public void SelectUranium()
        {
            ResourceType.Set((int)ResourceTypeId.Uranium);
            _isDirty = true;
            MarkAsDirty();
        }

        public void SelectTitanite()
        {
            ResourceType.Set((int)ResourceTypeId.Titanite);
            _isDirty = true;
            MarkAsDirty();
        }

        public void IncreaseSelectedQuantity()
        {
            // Compares the rounded slider value. For example, 4.6 rounds to 5, and with
            // MaxQuantity 5 nothing changes.
            var value = Math.Round(SliderSelectorValue.Value);
            if (value >= MaxQuantity.Value)
            {
                return;
            }            
            SliderSelectorValue.Set(++value);
        }

        public void DecreaseSelectedQuantity()
        {
            var value = (int)Math.Round(SliderSelectorValue.Value);
            // Stops at the minimum, and also when the range is empty (max 0) or holds a single
            // value (max 1).
            if (value <= MinQuantity.Value || MaxQuantity.Value == 0 || MaxQuantity.Value == 1)
            {
                return;
            }     
            SliderSelectorValue.Set(--value);
        }

        private void InputValueChanged()
        {
            // The slider is the single source of the quantity: the input writes into it, and
            // SliderValueChanged writes the rounded value back.
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        private void SliderValueChanged()
        {
            var rounded = (int)Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(rounded);
            // Only the slot of the selected type gets the quantity; the first argument and the
            // other slots are 0.
            var resources = new Resources(0,
                ResourceType == (int)ResourceTypeId.Money ? InputSelectorValue.Value : 0,
                ResourceType == (int)ResourceTypeId.Uranium ? InputSelectorValue.Value : 0,
                ResourceType == (int)ResourceTypeId.Titanite ? InputSelectorValue.Value : 0);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _payload = new TradingPayload
                {
                    CaravanSpeed = user.Units.CaravanSpeed,
                    NumberOfCaravans = 1,
                    Resources = resources
                };
                // The time estimate uses the current user's map position and the position stored
                // in the target user's note.
                var targetPos = user.MapPos;
                var allianceNote = AppModel.UserNotes[CurrentState.TargetUserId];
                var senderPos = allianceNote.MapPos;
                bool isAccelerated;
                // Acceleration applies only when the target has an alliance equal to the current
                // user's alliance.
                if (allianceNote.AllianceId.HasValue
                    && user.Alliance.UserInAlliance
                    && allianceNote.AllianceId == user.Alliance.UserAllianceId)
                {
                    isAccelerated = true;
                }
                else
                {
                    isAccelerated = false;
                }
                
                // Recomputed on every slider move, because the time depends on the payload.
                DeliveryTime.Set(user.Units.GetTimeSpan(_payload, targetPos, senderPos, isAccelerated, false).GetDateTimeString(DateFormatModes.Full, false, false));
            }
        }

        private void OnResourceChanged()
        {
            MarkAsDirty();
            // Resetting the input to 0 goes through InputValueChanged to the slider, which
            // rebuilds the payload for the new type.
            InputSelectorValue.Set(0);
        }

        public static void CheckAndOpenSendResources(long id)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Opens the form only with the required technology active. Otherwise it asks the
                // user, and Yes opens that technology's info form.
                if (user.Technologies.HasActiveTechnology(1052, 1))
                {
                    AppViewModel.Forms.Open(FormType.SendResourcesForm, new State()
                    {
                        TargetUserId = id
                    });
                }
                else
                {
                    AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
                    {
                        Buttons = DialogResult.Yes | DialogResult.No,
                        IsCancellable = true,
                        Message = Localizer.Instance.Localize("popup-sendResources-notDevelopedTechnology"),
                        OnDialogResult = result =>
                        {
                            if (result == DialogResult.Yes)
                            {
                                AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(1052));
                            }
                        }
                    });
                }
            }
        }
    }
}
