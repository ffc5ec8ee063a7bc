using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Effects
{
    /// <summary>
    /// Read-only view of the user's effects. An effect counts while its state is Active and its end
    /// time is still ahead of the server clock.
    /// </summary>
    public abstract class EffectWrapperReadonly
    {
        /// <summary>
        /// Effects that speed up troops training; the troops each one affects come with the dragon
        /// abilities' static data.
        /// </summary>
        public static readonly EffectTypeId[] TroopsTrainingBoostEffects = { EffectTypeId.TroopsTrainingSpeed };

        public readonly UserEvent OnEffectsChanged = new UserEvent("EffectWrapper.OnEffectsChanged");

        protected readonly UserGameData GameData;

        protected EffectWrapperReadonly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected EffectData Data
        {
            get { return GameData.EffectData; }
            set { GameData.EffectData = value; }
        }

        public bool HasData
        {
            get { return Data != null; }
        }

        public List<EffectItem> EffectItems
        {
            get { return HasData && Data.EffectItems != null ? Data.EffectItems : new List<EffectItem>(); }
        }

        public static bool IsActive(EffectItem effect)
        {
            return effect.ActiveState != null && effect.ActiveState.StateOrderId == StateEffectOrderId.Active
                   && effect.ActiveState.Until > AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// With includeFinished false, only the effects that are active now.
        /// </summary>
        public IEnumerable<EffectItem> GetAllEffects(bool includeFinished)
        {
            return EffectItems.Where(e => includeFinished || IsActive(e));
        }

        public IEnumerable<EffectItem> GetAllActiveEffects(bool includeFinished)
        {
            return GetAllEffects(includeFinished).Where(e => e.ActiveState != null && e.ActiveState.StateOrderId == StateEffectOrderId.Active);
        }

        public EffectItem GetActiveEffect(EffectTypeId typeId, long ownerUserId)
        {
            return EffectItems.FirstOrDefault(e => e.TypeId == typeId && e.OwnerUserId == ownerUserId && IsActive(e));
        }

        /// <summary>
        /// The summed power of the active effects of one type, 0 when there is none.
        /// </summary>
        public double GetPowerEffect(EffectTypeId typeId)
        {
            return EffectItems.Where(e => e.TypeId == typeId && IsActive(e)).Sum(e => e.ActiveState.Power ?? 0);
        }

        /// <summary>
        /// The power of each given type that has an active effect, by type id.
        /// </summary>
        public Dictionary<int, double> GetPowerEffectsByTypes(IEnumerable<EffectTypeId> typeIds)
        {
            var result = new Dictionary<int, double>();
            foreach (var typeId in typeIds)
            {
                if (EffectItems.Any(e => e.TypeId == typeId && IsActive(e)))
                    result[(int)typeId] = GetPowerEffect(typeId);
            }
            return result;
        }

        public double GetAttackPowerBonus()
        {
            return GetPowerEffect(EffectTypeId.UserAttackPowerBonus);
        }

        public double GetDefensePowerBonus()
        {
            return GetPowerEffect(EffectTypeId.UserDefensePowerBonus);
        }

        public double GetSpeedBonus()
        {
            return GetPowerEffect(EffectTypeId.TroopsMovementSpeed);
        }
    }

    public class EffectWrapper : EffectWrapperReadonly
    {
        public EffectWrapper(User user) : base(user)
        {
        }

        /// <summary>
        /// An effect of the same type and owner takes the new state; any other is added.
        /// </summary>
        public void AddOrMergeEffect(EffectItem effect)
        {
            if (Data == null)
                Data = new EffectData();
            if (Data.EffectItems == null)
                Data.EffectItems = new List<EffectItem>();

            var current = Data.EffectItems.FirstOrDefault(e => e.TypeId == effect.TypeId && e.OwnerUserId == effect.OwnerUserId);
            if (current == null)
                Data.EffectItems.Add(effect);
            else
                current.ActiveState = effect.ActiveState;
        }

        /// <summary>
        /// Takes out the effects that are no longer active and returns them.
        /// </summary>
        public List<EffectItem> RemoveFinishedStates()
        {
            var finished = EffectItems.Where(e => !IsActive(e)).ToList();
            if (HasData && Data.EffectItems != null)
                Data.EffectItems.RemoveAll(finished.Contains);
            return finished;
        }

        public void RestoreEffects(IEnumerable<EffectItem> effects)
        {
            foreach (var effect in effects)
                AddOrMergeEffect(effect);
        }
    }
}
