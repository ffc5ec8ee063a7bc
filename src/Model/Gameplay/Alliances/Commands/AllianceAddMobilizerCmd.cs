/*
 * Builds the Alliance.AddMobilizer request with an alliance id and a mobilizer count, and adjusts
 * the user's local mobilizer count around it. PreEdit and Undo are exact inverses: with
 * UserMobilizersCount at 12 and a count of 5, PreEdit leaves 7 and Undo restores 12.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceAddMobilizerCmd : UserEditCmd<AllianceAddMobilizerCmd.Input, Void>
    {
        /// <summary>
        /// The same object is sent as the request and read by PreEdit and Undo, so both adjust by
        /// the count that was sent.
        /// </summary>
        private readonly Input _input;

        public AllianceAddMobilizerCmd(long allianceId, int mobilizersCount)
        {
            _input = new Input
                         {
                             AllianceId = allianceId,
                             MobilizersCount = mobilizersCount,
                         };
            Init("Alliance.AddMobilizer", _input);
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Alliance.UserMobilizersCount -= _input.MobilizersCount;
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Alliance.UserMobilizersCount += _input.MobilizersCount;
        }

        public class Input
        {
            [Json("a")]
            public long AllianceId;
            [Json("c")]
            public int MobilizersCount;
        }
    }
}
