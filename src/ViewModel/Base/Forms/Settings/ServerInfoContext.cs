/*
 * Fills bindable properties that describe a game cluster and, when a user note is given, the
 * player's sector on that cluster. The parameterless Set reads the signed-in server from the app
 * settings and passes no note, so HasSector becomes false there.
 */
using Assets.Model;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Settings
{
    /// <summary>
    /// A game server (cluster) and, when known, the player's sector on it.
    /// </summary>
    public class ServerInfoContext : SimpleContext
    {
        public readonly IntProperty ServerId = new IntProperty();
        public readonly StringProperty ServerLocale = new StringProperty();
        public readonly BoolProperty HasSector = new BoolProperty();
        public readonly StringProperty SectorName = new StringProperty();
        public readonly StringProperty SectorAvatar = new StringProperty();
        public readonly IntProperty Level = new IntProperty();

        /// <summary>
        /// The server this client is signed in to.
        /// </summary>
        public void Set()
        {
            var gameServer = AppModel.Settings.GameServer;
            Set(gameServer != null ? gameServer.Cluster : null, null);
        }

        public void Set(GameCluster cluster, UserNote note)
        {
            // A null cluster returns before any property is written, so every property keeps the
            // value from an earlier call.
            if (cluster == null) return;
            ServerId.Set(cluster.Id);
            ServerLocale.Set(cluster.Locale ?? string.Empty);
            HasSector.Set(note != null);
            // Without a note only HasSector is changed, to false; SectorName, SectorAvatar and
            // Level keep whatever an earlier call set.
            if (note == null) return;
            SectorName.Set(note.SectorName ?? string.Empty);
            SectorAvatar.Set(note.SectorAvatar ?? string.Empty);
            Level.Set(note.Level);
        }
    }
}
