/*
 * Form for sending one caravan carrying a single resource type to the alliance member named in
 * State.TargetUserId. Refresh reads caravan capacity and caps the quantity range by both capacity
 * and the user's holdings of the chosen type, then moves the slider to the maximum. The input
 * field and slider mirror each other. Each slider change rounds the value, writes it to the input,
 * rebuilds the TradingPayload and recomputes the delivery time. OnSendResources sends that payload
 * with UnitSendCmd, and _sent keeps repeated taps from sending twice. CheckAndOpenSendResources
 * opens the form only when technology 1052 is active.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Forms.SendResources
{
    class SendResourcesContext : FormContext<SendResourcesContext.State>
    {
        public readonly StringProperty CaravansCapacity = new StringProperty();
        public readonly IntProperty ResourceType = new IntProperty(0);
        public readonly StringProperty DeliveryTime = new StringProperty();
        public readonly IntProperty MaxQuantity = new IntProperty();
        public readonly IntProperty MinQuantity = new IntProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly BoolProperty CanSend = new BoolProperty();

        /// <summary>
        /// Rebuilt in SliderValueChanged and sent by OnSendResources, so it always carries the
        /// latest slider quantity and resource type.
        /// </summary>
        private TradingPayload _payload;
        /// <summary>
        /// Set when the command starts and cleared on error; while true, further taps on send are
        /// ignored.
        /// </summary>
        private bool _sent;

        /// <summary>
        /// Caravan capacity truncated to long; it is the upper bound for the quantity.
        /// </summary>
        protected long Capacity;

        public SendResourcesContext() {}
        
        #region Base

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-sendResources-title"));
            // The handlers are registered once, in Initialize, and chain input, slider and
            // resource type together.
            InputSelectorValue.OnChange += InputValueChanged;
            SliderSelectorValue.OnChange += SliderValueChanged;
            ResourceType.OnChange += OnResourceChanged;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Normalized refreshes only recompute the min and max; full Refresh also runs on
            // technology changes, which can alter capacity.
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetCurrentResourceData(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            // The form must be opened with a State, because TargetUserId feeds both the delivery
            // time and the send command.
            if (CurrentState == null)
                throw new NullReferenceException("SendResources state is empty");

            Capacity = (long)user.Units.CaravanCapacity;
            CaravansCapacity.Set(string.Format("{0} {1}", Capacity, Localizer.Instance.Localize("forms-sendResources-count")));

            SetCurrentResourceData(user);

            ResourceType.Set(ResourceType.Value);
            // Setting the slider triggers SliderValueChanged through its OnChange handler. When
            // the slider already equals MaxQuantity the handler is called directly, so the payload
            // and delivery time are rebuilt either way.
            if (Math.Abs(SliderSelectorValue.Value - (int)MaxQuantity) > 0)
            {
                SliderSelectorValue.Set(MaxQuantity);
            }
            else
            {
                SliderValueChanged();
            }
        }

        protected void SetCurrentResourceData(UserReadContext user)
        {
            var type = (ResourceTypeId)ResourceType.Value;
            double resourceValue;

            // Only Money, Uranium and Titanite can be sent; any other type value throws.
            switch (type)
            {
                case ResourceTypeId.Money:
                    resourceValue = user.Resources.Raw.Money;
                    break;

                case ResourceTypeId.Uranium:
                    resourceValue = user.Resources.Raw.Uranium;
                    break;

                case ResourceTypeId.Titanite:
                    resourceValue = user.Resources.Raw.Titanite;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The maximum is the smaller of capacity and holdings, truncated to int. For example,
            // capacity 500 with 320.7 uranium gives 320, and capacity 500 with 9000 money gives
            // 500.
            MaxQuantity.Set(Capacity < resourceValue ? (int)Capacity : (int)resourceValue);
            // Min is 1 when anything can be sent and 0 otherwise, giving an empty 0..0 range.
            MinQuantity.Set(MaxQuantity <= 0 ? 0 : 1);
        }

        #endregion

        public void OnSendResources()
        {
            if (_sent)
                return;

            // A zero quantity shows the empty-caravan alert instead of sending.
            if (InputSelectorValue > 0)
            {                                
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    // Only the sender's id is needed from the user context.
                    var userId = user.Id;
                    user.Dispose();
                    var cmd = new UnitSendCmd(userId, CurrentState.TargetUserId, _payload, null);
                    cmd.IfStarting(cmd1 =>
                    {
                        _sent = true;
                    }).IfOk(cmd1 =>
                    {                     
                        MarkAsDirty();                        
                        AppViewModel.Forms.Close();
                        AppViewModel.MainScene.OpenMap();

                        // After success the sent-caravan notification is recorded through an
                        // editable user context.
                        using (var u = AppModel.EditUserOrUseCurrent())
                        {
                            u.Notifications.TradingUnitSent();
                        }
                    }).IfError(cmd1 =>
                    {
                        // Clearing the guard on error lets the user try again.
                        _sent = false;
                    }).Execute();
                }
            }
            else
            {
                AppViewModel.Alerts.Open(PopupType.Alert, new AlertPopupContext.State
                {
                    Buttons = DialogResult.Ok,
                    IsCancellable = true,
                    Message = Localizer.Instance.Localize("forms-sendResourcesForm-emptyCaravan")
                });
            }
        }

        /// <summary>
        /// Setting the type fires OnResourceChanged, which resets the input to 0; the dirty mark
        /// then lets Refresh recompute the range and move the slider to the new maximum.
        /// </summary>
        public void SelectMoney()
        {
            ResourceType.Set((int)ResourceTypeId.Money);
            MarkAsDirty();
        }

        public void SelectUranium()
        {
            ResourceType.Set((int)ResourceTypeId.Uranium);
            MarkAsDirty();
        }

        public void SelectTitanite()
        {
            ResourceType.Set((int)ResourceTypeId.Titanite);
            MarkAsDirty();
        }

        public void IncreaseSelectedQuantity()
        {
            // Rounds first, so a slider at 4.6 becomes 5 and then 6, unless 5 is already
            // MaxQuantity.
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

            // Will not go below MinQuantity, and does nothing when the range holds at most one
            // value (max 0 or 1).
            if (value <= MinQuantity.Value || MaxQuantity.Value == 0 || MaxQuantity.Value == 1)
            {
                return;
            }

            SliderSelectorValue.Set(--value);
        }

        private void InputValueChanged()
        {
            // The slider handler then writes the rounded value back into the input, so both end up
            // equal.
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        private void SliderValueChanged()
        {
            // Math.Round uses banker's rounding here: 12.5 gives 12 and 13.5 gives 14.
            var selectedValue = (int)Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(selectedValue);

            // The quantity goes only into the slot of the selected resource type, and every other
            // slot is zero.
            var payloadResources = new Resources(
                0,
                ResourceType == (int) ResourceTypeId.Money ? InputSelectorValue.Value : 0,
                ResourceType == (int) ResourceTypeId.Uranium ? InputSelectorValue.Value : 0,
                ResourceType == (int) ResourceTypeId.Titanite ? InputSelectorValue.Value : 0);

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _payload = new TradingPayload()
                {
                    CaravanSpeed = user.Units.CaravanSpeed,
                    NumberOfCaravans = 1,
                    Resources = payloadResources
                };

                var mapPos = user.MapPos;
                var member = user.Alliance.Membership.Members.FirstOrDefault(m => m.UserId == CurrentState.TargetUserId);
                // If the target is not among the user's alliance members, the payload is still
                // updated but the delivery time keeps its old text.
                if (member == null)
                {
                    return;
                }
                var targetPos = member.MapPos;

                DeliveryTime.Set(FormatHelper.GetDateTimeString(
                                 user.Units.GetTimeSpan(_payload, mapPos, targetPos, false, false),
                                 DateFormatModes.Full));
            }
        }

        private void OnResourceChanged()
        {
            MarkAsDirty();
            // Resetting the input to 0 also moves the slider to 0 through InputValueChanged.
            InputSelectorValue.Set(0);
        }

        public class State
        {
            public long TargetUserId;
        }

        /// <summary>
        /// Static entry point, where id is the target user. Without technology 1052 at level 1, a
        /// Yes/No prompt is shown, and Yes opens the info form for that technology.
        /// </summary>
        public static void CheckAndOpenSendResources(long id)
        {
           using (var userContext = AppModel.ReadUserOrUseCurrent())
            {
                if (userContext.Technologies.HasActiveTechnology(1052, 1))
                {
                    AppViewModel.Forms.Open(FormType.SendResourcesForm, new SendResourcesContext.State { TargetUserId = id });
                }
                else
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                                Localizer.Instance.Localize("popup-sendResources-notDevelopedTechnology"),
                                DialogResult.Yes | DialogResult.No,
                                isCancellable: true,
                                callback: result =>
                                {
                                    if (result == DialogResult.Yes)
                                    {
                                        AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(1052));
                                    }
                                },
                                buttonColor: ButtonColor.Red);
                }
            }
        }
    }
}
