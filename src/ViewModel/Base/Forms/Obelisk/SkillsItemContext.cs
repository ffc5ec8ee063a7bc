/*
 * Backs one cell of the skill tree. It binds a tree element to the user's skill of the same type
 * id and turns that skill's level, research progress, boost options and discard availability into
 * bindable properties. The owning form, passed in through State, supplies the pending discard
 * count and the dependency check, and the cell reports back to it when its skill data changes. Set
 * must run before the other members, since they use the element and form it stores. Shown levels
 * subtract pending discards, so marking a level lowers what the cell displays.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Forms.Obelisk;

namespace Assets.ViewModel.Base.Forms.Obelisk
{
    public class SkillsItemContext : ThreeElementContext, ISettableContext2<SkillsItemContext.State>
    {
        public readonly IntProperty SkillIconIndex = new IntProperty();
        public readonly BoolProperty IsMovementSpeed = new BoolProperty();
        public readonly IntProperty TypeIconIndex = new IntProperty();
        public readonly BoolProperty AvailableToDiscard = new BoolProperty();
        public readonly BoolProperty AvailableToBoost = new BoolProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly BoolProperty ForceBoost = new BoolProperty();

        private UserRef<Skill> _skillRef;
        private int _pointsToDiscard;
        private ObeliskContext _obelisk;
        private Assets.Model.Base.Gameplay.Skills.SkillType _type;

        /// <summary>
        /// Assigning null or the current type is ignored; a new type updates the skill icon, name,
        /// effect icon and movement-speed flag, then resubscribes.
        /// </summary>
        public SkillType Type
        {
            get { return _type; }
            private set
            {
                if (value == _type || value == null)
                {
                    return;
                }
                _type = value;
                SkillIconIndex.Set(_type.GetSkillIconIndex());
                Name.Set(_type.Name);
                TypeIconIndex.Set((int)Type.EffectTypeId);
                IsMovementSpeed.Set(Type.EffectTypeId == SkillEffectTypeId.TroopsMovementSpeed);
                MarkAsDirtyAndResubscribe();
            }
        }

        public void Set(UserReadContext user, State state)
        {
            DataElement = state.DataElement;
            _obelisk = state.Obelisk;
            // Marks the form already holds are picked up, so a rebuilt cell shows them.
            _pointsToDiscard = _obelisk.GetPointsToDiscard(DataElement.TypeId);

            var skill = user.Skills[DataElement.TypeId];
            _skillRef.Set(user, skill);

            Type = StaticData.Current.SkillData.GetSkillType(DataElement.TypeId);

            SetData(user);

            RefreshRoutes();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Skills.OnChanged);
            Subscriber.EnableOnNormalized(user);
        }

        /// <summary>
        /// Runs when the user's skills change: the cell redraws, then the form forgets pending
        /// marks for this type and rebuilds its caption.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            SetActualData(user);
            if (Type == null)
            {
                return;
            }

            _obelisk.ClearDiscardPoints(Type.Id);
            _obelisk.RefreshSkillPoints(user);
        }

        /// <summary>
        /// On each normalization tick, updates the research timer and, when a paid instant boost is
        /// offered, its gold cost.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var skill = GetSkill(user);
            if (skill == null)
            {
                return;
            }

            if (skill.ConstructionInfo.LeftTime != null)
            {
                SetTime(skill.ConstructionInfo.LeftTime.Value);
            }
            if (IsInProgress.Value && ForceBoost.Value)
            {
                BoostCost.Set(user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skill.TypeId).GoldMoney);
            }
        }

        /// <summary>
        /// A value of -1 keeps the current pending count; 0 or more replaces it, as the form does
        /// when it pushes counts to all cells.
        /// </summary>
        public void SetActualData(UserReadContext user, int pointsToDiscard = -1)
        {
            if (pointsToDiscard > -1)
            {
                _pointsToDiscard = pointsToDiscard;
            }
            SetData(user);
        }

        /// <summary>
        /// values[0] is the shown level and values[1] the maximum; virtual so that subclasses can
        /// change the text.
        /// </summary>
        protected virtual string GetLevelString(params int[] values)
        {
            return Assets.Model.Base.Common.Localization.Localizer.Instance.Localize("forms-techInfo-level", values[0], values[1]);
        }

        #region methods - private

        private void SetData(UserReadContext user)
        {
            // The type is re-read from static data each time; the setter ignores it when it is
            // unchanged.
            if (DataElement != null)
            {
                Type = StaticData.Current.SkillData.GetSkillType(DataElement.TypeId);
            }

            if (_type == null)
            {
                return;
            }

            var skill = GetSkill(user);

            // For example, level 4 with 1 pending shows as 3 of max, where max is the number of
            // level entries of the type; a missing skill shows as 0.
            var level = skill == null ? 0 : skill.ConstructionInfo.Level - _pointsToDiscard;
            var max = _type.LevelInfos.Length;
            var inProgress = skill != null && skill.ConstructionInfo.IsInProgress;

            Level.Set(GetLevelString(level, max));
            SetTextColor(level, max);
            IsDeveloped.Set(level > 0);
            IsInProgress.Set(inProgress);
            // IsInProgress, set on the line above, is read by IsSkillAvailable and
            // RefreshDiscardPossibility, so it must be set first.
            IsAvailable.Set(IsSkillAvailable(user, skill));
            IsDataExists.Set(Type != null);
            ShowTime.Set(inProgress);

            AvailableToBoost.Set(inProgress);
            RefreshDiscardPossibility(user);

            // ForceBoost is on when BoostsHelper finds no time-boost items among the bought ones
            // at the normalized time; a boost click then pays gold instead of opening the boost
            // form.
            ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems, user.Normalization.Time));
            if (skill != null)
            {
                if (inProgress && ForceBoost.Value)
                {
                    BoostCost.Set(user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skill.TypeId).GoldMoney);
                }
            }
        }

        protected virtual bool IsSkillAvailable(UserReadContext user, Skill skill)
        {
            // Available only when the helper allows it and the skill is either absent, at level 0,
            // or being researched.
            return SkillsHelper.IsAvailable(user, _type, skill) && (skill == null || skill.ConstructionInfo.Level == 0 || IsInProgress.Value);
        }

        private void RefreshDiscardPossibility(UserReadContext user)
        {
            var skill = GetSkill(user);
            var level = skill == null ? 0 : skill.ConstructionInfo.Level - _pointsToDiscard;
            // Discard needs an existing skill with a level left after pending marks that is not in
            // research. It is also blocked by any dependency entry that is researched or in
            // progress on the form and whose Level is at least this remaining level. E.g.
            // remaining level 3 with such an entry at Level 3 blocks it, while remaining 4 allows
            // it.
            var available = skill != null
                            && _type != null
                            && level > 0
                            && !IsInProgress.Value
                            && !StaticData.Current.SkillsDependencies[_type.Id].Any(dependency =>
                                _obelisk.IsResearchedOrInProgress(user, dependency.Id) && dependency.Level >= level);
            AvailableToDiscard.Set(available);
        }

        #endregion

        #region methods - public

        /// <summary>
        /// Binds the skill reference from the tree element on first use; returns null when the cell
        /// has no element.
        /// </summary>
        public Skill GetSkill(UserReadContext user)
        {
            if (_skillRef.IsNull)
            {
                if (DataElement == null)
                {
                    return null;
                }
                var skill = user.Skills[DataElement.TypeId];
                _skillRef.Set(user, skill);
                return skill;
            }
            return _skillRef.Get(user);
        }

        #endregion

        #region events

        public void OnOpenCallback()
        {
            // The info popup opens only for types whose id is not -1, and not while the form is in
            // edit mode.
            if (_type.Id != -1 && !_obelisk.ChangeModeEnabled.Value)
            {
                AppViewModel.Popups.Open(PopupType.SkillInfoPopup, DataElement);
            }
        }

        public void OnDiscard()
        {
            using var user = AppModel.ReadUserOrUseCurrent();
            _obelisk.DiscardPoint(user, this);
        }

        /// <summary>
        /// With ForceBoost, the instant-boost price goes through the mini bank, which runs the buy
        /// command on OK; otherwise a skill in research opens the boost form.
        /// </summary>
        public void OnBoostClick()
        {
            if (ForceBoost.Value)
            {
                Resources price;
                using (var user = AppModel.ReadUser())
                {
                    price = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, DataElement.TypeId);
                }
                MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = price,
                    OnOkCallback = new BuySkillBoostCmd(_skillRef).Execute
                });
            }
            else if (IsInProgress.Value && _type.Id != -1)
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_skillRef));
            }
        }

        #endregion

        /// <summary>
        /// Arguments for Set: the tree element and the owning form.
        /// </summary>
        public class State
        {
            public TreeElement DataElement;
            public ObeliskContext Obelisk;
        }
    }
}
