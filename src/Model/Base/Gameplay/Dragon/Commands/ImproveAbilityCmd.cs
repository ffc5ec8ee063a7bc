using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Dragon.Commands
{
    /// <summary> Start ability upgrade. Also can be used to update ability improvement. </summary>
    public class ImproveAbilityCmd : UserEditCmd<ImproveAbilityCmd.Input, ImproveAbilityCmd.Output>
    {
        /// <summary>
        /// Set in Validate and reused by PreEdit, Edit and Undo, so one instance serves one run of
        /// the command.
        /// </summary>
        private Ability _improvedAblility;
        /// <summary>
        /// True only when PreEdit added a new ability, so Undo removes it instead of just clearing
        /// its timers.
        /// </summary>
        private bool _created;
        /// <summary>
        /// A clone of the price actually charged, so Undo refunds exactly that amount even if the
        /// static price object changes later.
        /// </summary>
        private AbilityImprovementPrice _price;

        public ImproveAbilityCmd(int abilityTypeId)
        {
            Init("Dragon.ImproveAbility", new Input { AbilityTypeId = abilityTypeId });
        }

        /// <summary> Validate the command. E.g. check if user has enough resources. </summary>
        /// <see cref="UserCmd{I}"/>
        /// <param name="user"> The user making the command. </param>
        /// <param name="input"> The input. </param>
        protected override void Validate(UserReadContext user, Input input)
        {
            // Only one improvement may run at a time across all abilities; any ability with a
            // start time set blocks a new one.
            if (user.Dragon.Abilities.Any(s => s.ConstructionInfo.ConstructionStartTime != null))
            {
                throw new ClientLogicException(ErrorCode.DragonAbility_AbilityImprovementInProgress, "Ability improvement already in progress");
            }

            var abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(input.AbilityTypeId);
            if (abilityType == null)
            {
                throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid ability type");
            }

            // Null means the ability has not been learned yet and PreEdit will create it at level
            // 0.
            _improvedAblility = user.Dragon.GetAbility(input.AbilityTypeId);

            // Ability is being improved, then consider next level price
            var level = _improvedAblility != null ? _improvedAblility.ConstructionInfo.Level : 0;
            // LevelInfos is indexed by current level, so an ability at level 2 pays the price
            // stored at index 2 to reach level 3. A level past the last entry is left to the
            // maximum-level check below.
            if (level < abilityType.LevelInfos.Count && !user.Dragon.IsEnough(abilityType.LevelInfos[level].ImprovementPrice))
            {
                throw new ClientLogicException(ErrorCode.DragonAbility_NotEnoughAbilityPoints, "Not enough dragon points to improve Ability");
            }

            // Prerequisites are checked only for the first level; later levels assume they were
            // met when the ability was learned.
            if (_improvedAblility == null)
            {
                // Check if required abilities are improved
                if (abilityType.RequiredAbilities != null &&
                    abilityType.RequiredAbilities.Any(rq =>
                    {
                        var a = user.Dragon.GetAbility(rq.AbilityTypeId);
                        // A missing prerequisite counts the same as one below its required level.
                        return a == null || a.ConstructionInfo.Level < rq.RequiredLevel;
                    }))
                {
                    throw new ClientLogicException(ErrorCode.DragonAbility_RequiredAbilityMissing, "Required ability missing");
                }
            }
            else if (level + 1 > _improvedAblility.AbilityType.LevelInfos.Count)
            {
                throw new ClientLogicException(ErrorCode.DragonAbility_MaximumLevelReached, "Ability maximum level reached");
            }
        }

        /// <summary> Edits modifying user before command processed. </summary>
        /// <see cref="UserCmd{I}"/>
        /// <param name="user"> The user making the command. </param>
        /// <param name="input"> The input. </param>
        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (_improvedAblility == null)
            {
                // A new ability starts with a default ConstructionObjInfo, whose level PreEdit
                // then uses as the LevelInfos index.
                _improvedAblility = new Ability { TypeId = input.AbilityTypeId, ConstructionInfo = new ConstructionObjInfo() };
                _created = true;
                user.Dragon.AddAbility(_improvedAblility);
            }

            var abilityType = _improvedAblility.AbilityType;
            var abilityLevelInfo = abilityType.LevelInfos[_improvedAblility.ConstructionInfo.Level];

            // Cloned before subtracting, so the charged amount stays separate from the shared
            // static price.
            _price = abilityLevelInfo.ImprovementPrice.Clone();
            var improvementTime = user.Dragon.GetAbilityImprovementTime(abilityLevelInfo);
            var currentTime = user.Normalization.Time;
            // The finish time is normalized the same way as other times here, while the start time
            // is kept as the current normalized time.
            var finishTime = Normalizer.NormalizeTime(user.Normalization.Time.Add(improvementTime));
            _improvedAblility.ConstructionInfo.ConstructionStartTime = currentTime;
            _improvedAblility.ConstructionInfo.ConstructionFinishTime = finishTime;

            // Resources are taken ahead of the server reply; Undo gives them back.
            user.Dragon.SubstractResources(_price);

            user.Dragon.OnChanged.Enqueue();
        }

        /// <summary> Edit user data. Apply changes. </summary>
        /// <see cref="UserCmd{I}"/>
        /// <param name="user"> The user making the command. </param>
        /// <param name="input"> The input. </param>
        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The server's ability model replaces the optimistic one, including the real level and
            // timers.
            _improvedAblility.Update(user, output.Ability);

            user.Dragon.OnChanged.Enqueue();

            // A notification is scheduled only when the server reports a finish time.
            if (output.Ability.ConstructionInfo != null && output.Ability.ConstructionInfo.ConstructionFinishTime != null)
            {
                AppModel.LocalNotifications.ScheduleAbility(input.AbilityTypeId, output.Ability.ConstructionInfo.ConstructionFinishTime.Value);
            }
        }

        /// <summary> Undo and edits done in command if possible </summary>
        /// <see cref="UserCmd{I}"/>
        /// <param name="user"> The user making the command. </param>
        /// <param name="input"> The input. </param>
        /// <returns> True if the command is successfully undid. False if command cannot be undid. </returns>
        protected override void Undo(UserEditContext user, Input input)
        {
            if (_created)
            {
                // Removes the ability created in PreEdit, which also drops its timers.
                user.Dragon.RemoveAbility(_improvedAblility);
            }
            else
            {
                _improvedAblility.ConstructionInfo.ConstructionStartTime = null;
                _improvedAblility.ConstructionInfo.ConstructionFinishTime = null;
            }

            user.Dragon.AddResources(_price);

            user.Dragon.OnChanged.Enqueue();

            // Returns false even after reverting all changes.
            return;
        }

        public class Input
        {
            /// <summary> The ability type ID. </summary>
            [Json("i")]
            public int AbilityTypeId;
        }

        public class Output
        {
            /// <summary>
            ///     <para> </para> Full ability model
            /// </summary>
            [Json("s")]
            public Ability Ability;
        }
    }
}
