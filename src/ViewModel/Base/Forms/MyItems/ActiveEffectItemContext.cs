/*
 * Shows one effect's type, remaining time and expiry. Set stores the effect and resubscribes.
 * While the effect is active, Subscribe enables normalization updates, so RefreshOnNormalized
 * recomputes the remaining time on each one. When the expiry flag changes the context
 * resubscribes, and for an expired effect that drops the update subscription.
 */
using System;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.MyItems
{
    /// <summary>
    /// One effect in the active-items tab: its type, the time it has left and whether it has run
    /// out; the time counts down while the effect lasts.
    /// </summary>
    public class ActiveEffectItemContext : RefreshableContext, ISettableContext<EffectItem>
    {
        public readonly IntProperty TypeId = new IntProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly BoolProperty IsExpired = new BoolProperty();

        private EffectItem _effect;

        public void Set(EffectItem effect)
        {
            _effect = effect;
            TypeId.Set((int)effect.TypeId);
            MarkAsDirtyAndResubscribe();
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Only an active effect needs the periodic updates; a null or inactive effect
            // subscribes to nothing.
            if (_effect != null && EffectWrapperReadonly.IsActive(_effect))
                Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            RefreshOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_effect == null)
                return;

            // Remaining time is the active state's end minus the user's normalized time; for
            // example, an end 90 seconds past the normalized time gives 90 seconds. An effect with
            // no active state has zero time left.
            var left = _effect.ActiveState == null ? TimeSpan.Zero : _effect.ActiveState.Until - user.Normalization.Time;
            // Zero or negative remaining time shows as empty text rather than as a negative count.
            TimeLeft.Set(left.TotalSeconds > 0 ? FormatHelper.GetDateTimeString(left, DateFormatModes.Full) : string.Empty);
            // Set returns true only when the value changes, so the resubscribe happens once, when
            // the effect runs out, and not on every update.
            if (IsExpired.Set(!EffectWrapperReadonly.IsActive(_effect)))
                MarkAsDirtyAndResubscribe();
        }
    }
}
