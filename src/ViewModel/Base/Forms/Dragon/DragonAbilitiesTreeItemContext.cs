/*
 * Holds one cell of the dragon ability tree. Set links it to a static tree element and resolves
 * the ability type, and Refresh then pulls the dragon's progress into the shared level,
 * availability, development and timer properties. SetValues does the main computation and is also
 * called straight from the tree. While research runs, the cell subscribes to normalized updates,
 * and RefreshOnNormalized keeps the countdown current.
 */
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonAbilitiesTreeItemContext : ThreeElementContext, ISettableContext<TreeElement>
    {
        /// <summary>
        /// Also reassigned directly in Refresh, without the setter, so AbilityId and Name keep the
        /// values from the last setter call.
        /// </summary>
        private AbilityType _type;

        public readonly IntProperty AbilityId = new IntProperty();
        public readonly BoolProperty IsVip = new BoolProperty();
        public readonly IntProperty TreeNumber = new IntProperty();
        public readonly BoolProperty IsWizardTarget = new BoolProperty();

        public AbilityType Type
        {
            get { return _type; }
            set
            {
                // Null or unchanged values are ignored, so a cell never loses a type once it has
                // one.
                if (_type == value || value == null) return;

                _type = value;
                AbilityId.Set(_type.Id);
                Name.Set(_type.Name);
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Empty cells get no dragon updates; normalized updates are added only while research
            // is running.
            if (Type != null)
                Subscriber.Enable(user.Dragon.OnChanged);
            if (IsInProgress)
                Subscriber.EnableOnNormalized(user);
        }

        public void Set(TreeElement dataElement)
        {
            DataElement = dataElement;

            // The static ability type is looked up from the element's type id; a null result
            // leaves any earlier type in place.
            Type = StaticData.Current.DragonAbilitiesData.GetAbilityType(DataElement.TypeId);
            // Marks the cell targeted by the current quest, if the quest utilities hold a tech
            // type id.
            IsWizardTarget.Set(QuestsUtils.QuestTechTypeId.HasValue && DataElement.TypeId == QuestsUtils.QuestTechTypeId.Value);

            MarkAsDirty();
        }

        protected override void Refresh(UserReadContext user)
        {
            if (DataElement == null) return;

            RefreshRoutes();

            // A type id of -1 counts as no data even when a type was found.
            IsDataExists.Set(Type != null && DataElement.TypeId != -1);

            if (IsDataExists)
            {
                var ability = user.Dragon.GetAbility(DataElement.TypeId);
                // Prefers the type held by the dragon's own ability and falls back to static data
                // when the dragon lacks it.
                _type = ability == null ? StaticData.Current.DragonAbilitiesData.GetAbilityType(DataElement.TypeId) : ability.AbilityType;
                if (_type != null)
                    SetValues(user);
            }

            RefreshOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (user.Dragon.Abilities == null) return;

            // Only the remaining time of research in progress is pushed to the timer; without an
            // ability list nothing changes.
            var ability = user.Dragon.Abilities.FirstOrDefault(ab => ab.TypeId == DataElement.TypeId);
            if (ability != null && ability.ConstructionInfo.LeftTime != null)
                SetTime(ability.ConstructionInfo.LeftTime.Value);
        }

        /// <summary>
        /// Needs DataElement and a non-null type to be set before it is called, because it reads
        /// both without checking.
        /// </summary>
        public virtual void SetValues(UserReadContext user)
        {
            var ability = user.Dragon.GetAbility(DataElement.TypeId);
            var required = _type.RequiredAbilities == null || !user.Dragon.HasRequired(_type.Id);
            var developed = ability != null && ability.ConstructionInfo.Level > 0;
            var researching = ability != null && ability.ConstructionInfo.IsInProgress;
            // An undeveloped ability shows level 0. With a developed ability at level 2 and five
            // level entries, the text is built from 2 and 5.
            var currentLevel = !developed ? 0 : ability.ConstructionInfo.Level;
            var maxLevel = _type.LevelInfos.Count;
            SetTextColor(currentLevel, maxLevel);
            IsVip.Set(_type.GroupId == AbilityGroupId.Vip);
            TreeNumber.Set((int)_type.TreeId);
            Level.Set(Localizer.Instance.Localize("forms-techInfo-level", currentLevel, maxLevel));
            // An ability is available when `required` holds and it is not yet developed; otherwise
            // it counts as available only while it is being researched.
            IsAvailable.Set(required && !developed ? true : researching);
            IsDeveloped.Set(developed);
            ShowTime.Set(researching);
            // When setting IsInProgress returns true, the cell is marked dirty and resubscribes,
            // so Subscribe adds or drops normalized updates to match.
            if (IsInProgress.Set(researching))
                MarkAsDirtyAndResubscribe();
        }

        #region UI Callbacks

        public void OnOpenCallback()
        {
            // Opens the ability info form for this cell's type, asking it to return to the
            // previous form after research starts.
            AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm,
                new DragonAbilityInfoContext.State {TypeId = _type.Id, OpenPreviousAfterResearch = true});
        }

        #endregion
    }
}
