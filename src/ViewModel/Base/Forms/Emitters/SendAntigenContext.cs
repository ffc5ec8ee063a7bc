/*
 * Runs the send-antigen form for the location held in its state, which is both the source of the
 * antigen and the upper bound on the amount. Refresh lists the alliance's other occupied towers
 * that are cached with tower data, then selects the first one. The input field and the slider
 * mirror each other through their change handlers, which are attached only while the form is
 * enabled. Every time the slider changes, the amount that arrives is recalculated after the
 * transfer penalty, and that result decides whether sending is enabled.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Gameplay.Locations.Towers.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class SendAntigenContext : FormContext<SendAntigenContext.State>
    {
        public class State
        {
            public UserRef<Location> LocationRef;
        }

        /// <summary>
        /// The list item that is highlighted at the moment. It stays null while the list is empty,
        /// and in that case OnSend does nothing.
        /// </summary>
        private SmallEmittersListItemContext _selected;

        public readonly Collection<SmallEmittersListItemContext> Emitters = new Collection<SmallEmittersListItemContext>();
        public readonly StringProperty TargetName = new StringProperty();
        public readonly IntProperty MaxQuantity = new IntProperty();
        public readonly IntProperty MinQuantity = new IntProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly IntProperty TotalAntigen = new IntProperty();
        public readonly BoolProperty EnableSend = new BoolProperty();

        public SendAntigenContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-sendAntigen-title");
        }

        protected override void OnEnabled()
        {
            InputSelectorValue.OnChange += InputValueChanged;
            SliderSelectorValue.OnChange += SliderValueChanged;
        }

        protected override void OnDisabled()
        {
            InputSelectorValue.OnChange -= InputValueChanged;
            SliderSelectorValue.OnChange -= SliderValueChanged;
        }

        /// <summary>
        /// Rebuilds the target list from scratch on every refresh. It leaves out the form's own
        /// location and any id that has no cached location with tower data.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var loc = CurrentState.LocationRef.Get(user);

            var enitersIds = user.Alliance.Towers.OccupiedTowerIds;
            if (enitersIds == null || enitersIds.Count() == 0)
                Emitters.Set(null);
            else
                Emitters.Set(enitersIds.Where(l => (loc.Id != l) && user.Locations.CachedLocations.Any(location => location.Id == l && location.GameData.TowerData != null))
                                       .Select(id =>
                                       {
                                           var anasha =
                                               new SmallEmittersListItemContext();
                                           // Each item receives the form's location as the source
                                           // and the listed tower as the destination, and clicking
                                           // it changes the selection.
                                           anasha.Set(user,
                                               CurrentState.LocationRef,
                                               new UserRef<Location>(user,
                                                   user.Locations.CachedLocations.Find(
                                                       location => location.Id == id)));

                                           anasha.OnItemClick += SelectedEmitterChanged;
                                           return anasha;
                                       }));

            if (Emitters.Count > 0)
                SelectedEmitterChanged(Emitters.First());

            // The maximum is the form location's antigen amount, truncated to an int.
            MaxQuantity.Set((int)loc.GameData.TowerData.Antigen);
            EnableSend.Set(TotalAntigen > 0);
            // For example, 0 antigen gives min 0 and input 0, while 50 antigen gives min 1 and
            // input 50. Setting the input goes through InputValueChanged to the slider, which
            // recomputes TotalAntigen and EnableSend.
            MinQuantity.Set(MaxQuantity <= 0 ? 0 :  1);

            InputSelectorValue.Set(MaxQuantity <= 0 ? 0 :  MaxQuantity);
        }

        public void OnSend()
        {
            if (_selected == null)
                return;
           
            if (MaxQuantity <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-noAntigen"), DialogResult.Ok);
                return;
            }

            // Sends the amount from the input field to the selected tower's id, then refreshes the
            // form once the command succeeds.
            var cmd = new SendAntigenCmd(CurrentState.LocationRef, _selected.Id, InputSelectorValue.Value);
            cmd.IfOk(_ => MarkAsDirty()).Execute();
        }

        public void IncreaseSelectedQuantity()
        {
            // The slider value is rounded before the comparison, so 4.6 becomes 5 and then goes up
            // to 6. Nothing happens once the rounded value reaches the maximum.
            var selectedValue = System.Math.Round(SliderSelectorValue.Value);
            if (selectedValue >= MaxQuantity.Value)
                return;

            SliderSelectorValue.Set(++selectedValue);
        }

        public void DecreaseSelectedQuantity()
        {
            int selectedValue = (int) System.Math.Round(SliderSelectorValue.Value);
            // Stops at the minimum, and also whenever the maximum is 0 or 1, because then there is
            // no range to step through.
            if (selectedValue <= MinQuantity || MaxQuantity == 0 || MaxQuantity == 1)
                return;

            SliderSelectorValue.Set(--selectedValue);
        }

        #region Events

        private void InputValueChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue);
        }

        private void SliderValueChanged()
        {
            // Rounds the slider value to the whole amount shown in the input field.
            var value = (int)System.Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(value);
            if (_selected == null)
            {
                TotalAntigen.Set(0);
                EnableSend.Set(false);
                return;
            }
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var sourceLoc = _selected.LocationRef.Get(user);
                var destLoc = CurrentState.LocationRef.Get(user);
                var dist = MapHelper.GetDistance(destLoc.GameData.MapPos, sourceLoc.GameData.MapPos);
                var sourceLvl = destLoc.GameData.TowerData.Level;
                var destLvl = sourceLoc.GameData.TowerData.Level;

                // The penalty is subtracted and the result is truncated. For example, sending 100
                // with a penalty of 12.5 shows 87 arriving.
                double lossesFactor = user.Locations.GetAntigenTransferPenalty(value, dist, sourceLvl, destLvl);
                TotalAntigen.Set((int)(value - lossesFactor));
            }
            EnableSend.Set(TotalAntigen > 0);
        }

        private void SelectedEmitterChanged(SmallEmittersListItemContext emitter)
        {
            // Clears the highlight on the item selected before, so only one item shows as
            // selected.
            if (_selected != null)
                _selected.Selected.Set(false);

            _selected = emitter;
            _selected.Selected.Set(true);

            TargetName.Set(_selected.Name);

            // Recomputes the total, because the distance and the levels depend on the selected
            // tower.
            SliderValueChanged();
        }

        #endregion

        protected override void EnableChildren()
        {
        }

        protected override void DisableChildren()
        {
        }
    }
}
