/*
 * Sends Alliance.Extend with only the extension's id, but keeps the whole extension so its price
 * can be charged locally. PreEdit subtracts that price from the user's resources and Undo adds the
 * same price back, so the two steps stay symmetric.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceExtendCmd : UserEditCmd<AllianceExtendCmd.Input, Void>
    {
        /// <summary>
        /// Held for its Price, since the request itself carries only the Id.
        /// </summary>
        private readonly AllianceExtension _extension;

        public AllianceExtendCmd(long allianceId, AllianceExtension extension)
        {
            _extension = extension;
            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;
            Init("Alliance.Extend", new Input { AllianceId = allianceId, ExtensionId = extension.Id });
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_extension.Price);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_extension.Price);
        }

        public class Input
        {
            [Json("a")]
            public long AllianceId;
            [Json("i")]
            public int ExtensionId;
        }
    }
}
