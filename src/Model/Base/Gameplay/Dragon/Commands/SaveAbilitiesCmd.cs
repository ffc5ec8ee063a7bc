using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Dragon.Commands
{
    /// <summary> Updates abilities activation. </summary>
    public class SaveAbilitiesCmd : UserEditCmd<SaveAbilitiesCmd.Input, Void>
    {
        /// <summary>
        /// Holds the dictionary reference that was replaced, so Undo can put it back.
        /// </summary>
        private Dictionary<int, int> _oldAbilities;

        public SaveAbilitiesCmd(List<int> abilitiesIds)
        {
            Init("Dragon.SaveAbilities", new Input { AbilitiesIds = abilitiesIds });
        }
        
        /// <summary> Validate the command. E.g. check if user has enough resources. </summary>
        /// <see cref="UserCmd{I}"/>
        /// <param name="user"> The user making the command. </param>
        /// <param name="input"> The input. </param>
        protected override void Validate(UserReadContext user, Input input)
        {
            // VIP abilities have their own cap, checked before the overall active limit.
            if (input.AbilitiesIds.Count(IsVipAbility) > AppModel.Settings.Features.Dragon.MaxActiveVipAbilitiesCount)
            {
                throw new ClientLogicException(
                    ErrorCode.DragonActication_ActiveVipAbilitiesLimitReached,
                    "Active vip abilities limit reached");
            }

            // The overall count is checked only when the feature flag is enabled.
            if (AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled && input.AbilitiesIds.Count > user.Dragon.MaxActiveAbilitites)
            {
                throw new ClientLogicException(ErrorCode.DragonActication_ActiveAbilitiesLimitReached, "Active abilities limit reached");
            }

            // A new selection is blocked while the previous activation has not expired; a null
            // finish time never blocks.
            if (user.Dragon.ActivationFinishTime != null && user.Dragon.ActivationFinishTime > user.Normalization.Time)
            {
                throw new ClientLogicException(ErrorCode.DragonActication_AlreadyActivated, "User can not activate abilities while ability expiration time did not pass");
            }
        }

        /// <summary> Edits modifying user before command processed. </summary>
        /// <see cref="UserCmd{I}"/>
        /// <param name="user"> The user making the command. </param>
        /// <param name="input"> The input. </param>
        protected override void PreEdit(UserEditContext user, Input input)
        {
            // The old dictionary is kept by reference and not copied; this works because PreEdit
            // assigns a new dictionary and does not change the old one.
            _oldAbilities = user.Dragon.SelectedAbilitiesLevelById;
            // Each ID is stored as both key and value, so this map holds IDs and not levels until
            // the server sends its own data.
            user.Dragon.SelectedAbilitiesLevelById = input.AbilitiesIds.ToDictionary(x => x, x => x);
        }

        /// <summary> Undo and edits done in command if possible </summary>
        /// <see cref="UserCmd{I}"/>
        /// <param name="user"> The user making the command. </param>
        /// <param name="input"> The input. </param>
        /// <returns> True if the command is successfully undid. False if command cannot be undid. </returns>
        protected override void Undo(UserEditContext user, Input input)
        {
            // Puts back the exact dictionary that was replaced in PreEdit.
            user.Dragon.SelectedAbilitiesLevelById = _oldAbilities;
            return;
        }

        private static bool IsVipAbility(int abilityId)
        {
            var abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(abilityId);
            // An unknown ID makes GetAbilityType return null here, which makes this line throw.
            return abilityType.GroupId == AbilityGroupId.Vip;
        }

        public class Input
        {
            /// <summary> Ability IDs enabled. </summary>
            [Json("i")]
            public List<int> AbilitiesIds;
        }
    }
}
