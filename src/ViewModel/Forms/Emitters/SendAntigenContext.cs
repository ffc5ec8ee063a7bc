/*
 * Builds a form that moves antigen from one occupied tower to another occupied tower of the user's
 * alliance. Refresh lists every other occupied tower that has tower data as a clickable item,
 * selects the first one, and sets the quantity bounds from the source tower's antigen. While the
 * form is enabled, the text input and the slider mirror each other. Each slider change recomputes
 * how much antigen arrives at the selected destination after the transfer penalty. OnSend issues
 * the transfer command with the input value and marks the form dirty if the command succeeds.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Towers.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.Emitters
{
    public class SendAntigenContext : FormContext<SendAntigenContext.State>
    {
        public class State
        {
            /// <summary>
            /// Source tower that the antigen leaves. Refresh uses it to leave this tower out of the
            /// list and to read MaxQuantity, and each list item uses it to measure distance.
            /// </summary>
            public UserRef<Location> LocationRef;
        }
        
        public readonly Collection<SmallEmittersListItemContext> Emitters = new Collection<SmallEmittersListItemContext>();
        public readonly StringProperty TargetName = new StringProperty();
        public readonly IntProperty MaxQuantity = new IntProperty();
        public readonly IntProperty MinQuantity = new IntProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly IntProperty TotalAntigen = new IntProperty();
        public readonly BoolProperty EnableSend = new BoolProperty();
        /// <summary>
        /// Destination item that is highlighted now. It is null until Refresh finds at least one
        /// other tower. While it is null, OnSend does nothing and SliderValueChanged only mirrors
        /// the value into the input.
        /// </summary>
        private SmallEmittersListItemContext _selected;
        
        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-sendAntigen-title"));
        }
        
        protected override void OnEnabled()
        {
            // The mirroring handlers are attached only while the form is enabled. OnDisabled
            // detaches the same delegates, so enabling the form again does not attach them twice.
            InputSelectorValue.OnChange += InputValueChanged;
            SliderSelectorValue.OnChange += SliderValueChanged;
        }

        protected override void OnDisabled()
        {
            InputSelectorValue.OnChange -= InputValueChanged;
            SliderSelectorValue.OnChange -= SliderValueChanged;
        }

        protected override void Refresh(UserReadContext user)
        {
            var loc = CurrentState.LocationRef.Get(user);
            // Keeps ids other than the source tower that match a cached location with non-null
            // TowerData, because the list item reads TowerData.Level from both ends.
            var emitters = user.Alliance.Towers.OccupiedTowerIds
                .Where(l => loc.Id != l && user.Locations.CachedLocations.Where(location => location.Id == l && location.GameData.TowerData != null).AotAny())
                .Select(id =>
                {
                    var emitter = new SmallEmittersListItemContext();
                    emitter.Set(
                        user,
                        CurrentState.LocationRef,
                        new UserRef<Location>(user, user.Locations.CachedLocations.Find(location => location.Id == id)));
                    // Every item routes its click to the same handler, which moves the highlight
                    // and retargets the transfer.
                    emitter.OnItemClick += SelectedEmitterChanged;
                    
                    return emitter;
                }
            );
            Emitters.Set(emitters);

            if (Emitters.AotAny())
            {
                // This runs before MaxQuantity and InputSelectorValue are set below, so the first
                // TotalAntigen is computed from the slider value left over from before. Setting
                // the input afterwards recomputes it if the handlers are attached.
                SelectedEmitterChanged(Emitters.First());
            }
            // The cast truncates the antigen amount, so 12.7 allows at most 12 units.
            MaxQuantity.Set((int)loc.GameData.TowerData.Antigen);
            EnableSend.Set(MaxQuantity > 0);
            MinQuantity.Set(EnableSend ? 1 : 0);
            // The selector starts at the full amount. A negative maximum is clamped to 0.
            InputSelectorValue.Set(MaxQuantity > 0 ? MaxQuantity : 0);
        }
        
        public void OnSend()
        {
            if(_selected == null)
                return;

            // Sends the integer input value. Any slider change writes its rounded value back into
            // the input, so the two agree.
            new SendAntigenCmd(CurrentState.LocationRef, _selected.Id, InputSelectorValue.Value)
                .IfOk(cmd => MarkAsDirty())
                .Execute();
        }
        
        public void IncreaseSelectedQuantity()
        {
            // Rounds before comparing. With max 5, a slider at 4.6 rounds to 5 and stays put,
            // while a slider at 3.4 rounds to 3 and becomes 4.
            var count = Math.Round(SliderSelectorValue.Value);
            if (count >= MaxQuantity.Value)
            {
                return;
            }

            SliderSelectorValue.Set(++count);
        }
        
        public void DecreaseSelectedQuantity()
        {
            var count = (int)Math.Round(SliderSelectorValue.Value);
            // Stops at the minimum. It also stops when the maximum is 0 or 1, so a tower with a
            // single unit stays at 1.
            if (count <= MinQuantity.Value || MaxQuantity.Value == 0 || MaxQuantity.Value == 1)
            {
                return;
            }

            SliderSelectorValue.Set(--count);
        }
        
        private void InputValueChanged()
        {
            // Pushes the typed value to the slider. The slider handler then writes the rounded
            // value back to the input and recomputes the total.
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }
        
        private void SliderValueChanged()
        {
            // Math.Round rounds halves to the even number, so 6.5 sends 6 and 7.5 sends 8.
            var totalSend = (int) Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(totalSend);

            if (_selected == null)
            {
                return;
            }

            // Opens a read context only to read both locations and the penalty. The using block
            // disposes it.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var dest = _selected.LocationRef.Get(user);
                // Distance here is measured from the source tower's position, as in the list item.
                var range = UnitWrapperReadOnly.GetDistance(CurrentState.LocationRef.Get(user).GameData.MapPos, dest.GameData.MapPos);
                var sourceTowerLevel = CurrentState.LocationRef.Get(user).GameData.TowerData.Level;
                var destTowerLevel = dest.GameData.TowerData.Level;
                // Shows the amount that arrives, truncated toward zero. Sending 100 with a penalty
                // of 12.5 shows 87.
                TotalAntigen.Set((int)(totalSend - user.Locations.GetAntigenTransferPenalty(totalSend, range, sourceTowerLevel, destTowerLevel)));
            }
        }

        /// <summary>
        /// Expects a non-null item. It clears the previous highlight first so that only one item is
        /// shown as selected, then recomputes the arriving amount for the new destination.
        /// </summary>
        private void SelectedEmitterChanged(SmallEmittersListItemContext emitter)
        {
            if (_selected != null)
            {
                _selected.Selected.Set(false);
            }
            
            _selected = emitter;
            _selected.Selected.Set(true);
            TargetName.Set(_selected.Name);
            SliderValueChanged();
        }
        
        protected override void EnableChildren() { }
        protected override void DisableChildren() { }
    }
    
    /// <summary>
    /// One destination row. It keeps the destination reference and id for sending, plus formatted
    /// texts for the name, distance and loss.
    /// </summary>
    public class SmallEmittersListItemContext : SimpleContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Range = new StringProperty();
        public readonly StringProperty Loses = new StringProperty();
        public readonly BoolProperty Selected = new BoolProperty(); 
        public UserRef<Location> LocationRef { get; private set; }
        public long Id { get; private set; }
        /// <summary>
        /// Public delegate that OnClick invokes only when something is assigned.
        /// </summary>
        public Action<SmallEmittersListItemContext> OnItemClick;
        
        public void Set(UserReadContext user, UserRef<Location> sourceLocRef, UserRef<Location> destLocRef)
        {
            LocationRef = destLocRef;
            var destLoc = destLocRef.Get(user);
            var sourceLoc = sourceLocRef.Get(user);
            Id = destLoc.Id;
            
            var localizer = Localizer.Instance;
            var levelText = localizer.Localize("forms-techInfo-level");
            var rangeText = localizer.Localize("forms-radar-rangeValue");

            var range = UnitWrapperReadOnly.GetDistance(sourceLoc.GameData.MapPos, destLoc.GameData.MapPos);

            // levelText is a localized format that receives the tower level and the maximum level.
            // The result is appended in brackets after the tower name.
            Name.Set(string.Format("{0} ({1})", destLoc.GameData.Name, string.Format(levelText, destLoc.GameData.TowerData.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
            Range.Set(string.Format(rangeText, Math.Round(range, 2)));
            // The penalty rate is scaled and truncated, so 0.237 shows as 23%.
            Loses.Set(string.Format("{0}%", (int)(user.Locations.GetAntigenTransferPenaltyRate(range, sourceLoc.GameData.TowerData.Level, destLoc.GameData.TowerData.Level) * 100)));
        }
        
        public void OnClick()
        {
            if (OnItemClick != null)
            {
                OnItemClick(this);
            }
        }
    }
}
