/*
 * One selectable character entry in the choose-character list. Set copies the character's id,
 * avatar, gender and race title, and marks the entry selected when it matches the given current
 * id. OnSelect marks the entry selected and reports its Id through the stored callback.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.ChooseHeroForm
{
    public class SelectCharacterItemContext : SimpleContext
    {
        #region Fields

        public readonly IntProperty Avatar = new IntProperty();
        public readonly StringProperty RaceTitle = new StringProperty();
        public readonly BoolProperty IsMale = new BoolProperty();
        public readonly BoolProperty Selected = new BoolProperty();
        protected Action<int> OnClick;

        #endregion

        public int Id { get; private set; }

        /// <summary>
        /// Takes a bare id and leaves IsMale and RaceTitle as they were.
        /// </summary>
        public void Set(int avatarId, Action<int> callback, int currentIndex)
        {
            OnClick = callback;
            Id = avatarId;
            // Only the entry whose id equals currentIndex starts selected.
            Selected.Set(currentIndex == avatarId);
            Avatar.Set(avatarId);
        }

        public void Set(CharacterInfo data, Action<int> callback, int currentIndex)
        {
            OnClick = callback;
            Id = data.Id;
            Selected.Set(currentIndex == data.Id);
            Avatar.Set(data.Id);
            IsMale.Set(data.CharacterGender == Gender.Male);
            // A race outside these three cases leaves RaceTitle unset.
            switch (data.CharacterRace)
            {
                case Race.Human:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                    break;
                case Race.Orc:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                    break;
                case Race.Elf:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                    break;
            }
        }

        public void OnSelect()
        {
            // This sets only this entry's flag; the callback is expected to clear the others, as
            // SetCharacterInfo does.
            Selected.Set(true);
            // An entry that was never Set has no callback, so selecting it changes only its own
            // flag.
            if (OnClick != null)
                OnClick(Id);
        }
    }
}
