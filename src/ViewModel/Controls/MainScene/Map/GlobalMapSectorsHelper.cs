/*
 * Chooses the skin drawn for a sector on the global map. A custom skin id other than -1 wins over
 * level brackets, while note id 0 always maps to the demo skin. Other players' skins come from
 * their note and the player's own from the live user context. CheckIsMapAllowed lets the map open
 * only when the user has a map position.
 */
using Assets.Model;
using Assets.Model.Gameplay.Users.Notes;
using Gameplay = Assets.Model.Gameplay;

namespace Assets.ViewModel.Controls.MainScene.Map
{
    public class GlobalMapSectorsHelper
    {
		private static readonly Dependencies.Logging.ILog 
			Log = Model.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Values 1 to 4 are level brackets and 5 to 9 custom skins; GlobalMapSectorContext also
        /// casts these numbers to fire scale and position indices.
        /// </summary>
        public enum SectorSkins
        {
            DemoUser = 0, 
            Level01_5 = 1,
            Level05_15 = 2,
            Level15_30 = 3,
            Level30 = 4,
            Skinned2000 = 5,
            Skinned2001 = 6,
            Skinned2002 = 7,
            Skinned2003 = 8,
            Skinned2005 = 9,
        }

        public static SectorSkins GetSectorSkin(UserNote note)
        {
            // A null note is logged and gets the lowest bracket instead of throwing.
            if (note == null)
            {
                Log.Error("GlobalMapSectorsHelper: requested SectorSkin for null UserNote");
                return SectorSkins.Level01_5;
            }

            if (note.Id == 0)
                return SectorSkins.DemoUser;

            // -1 means no custom skin, so the level decides.
            if (note.SectorSkinId != -1)
                return GetCustomSectorSkin(note.SectorSkinId);

            return GetSectorSkin(note.Level);
        }

        /// <summary>
        /// The map opens only once the player has a place on it; otherwise the player is told so.
        /// </summary>
        public static bool CheckIsMapAllowed()
        {
            bool allowed;
            // The read context is disposed before the message box opens.
            using (var user = AppModel.ReadUserOrUseCurrent())
                allowed = user.MapPos != null;
            if (!allowed)
                AppViewModel.Dialogs.OpenMessageBox(
                    Model.Common.Localization.Localizer.Instance.Localize("controls-messageBox-youCantGoToMapNow"),
                    Popups.DialogResult.Ok);
            return allowed;
        }

        public static SectorSkins GetMySectorSkin(Gameplay.UserReadContext user)
        {
            // A missing or -1 skin type falls back to the user's experience level.
            if (user.Sector.SkinData != null && user.Sector.SkinData.CurrentSkinTypeId != -1)
                return GetCustomSectorSkin(user.Sector.SkinData.CurrentSkinTypeId);

            return GetSectorSkin(user.Experience.Level);
        }

        public static SectorSkins GetCustomSectorSkin(int skinTypeId)
        {
            switch (skinTypeId)
            {
                case 2000: return SectorSkins.Skinned2000;
                case 2001: return SectorSkins.Skinned2001;
                case 2002: return SectorSkins.Skinned2002;
                case 2003: return SectorSkins.Skinned2003;
                case 2005: return SectorSkins.Skinned2005;
                // Unlisted ids, such as 2004, fall back to Skinned2002.
                default: return SectorSkins.Skinned2002;
            }
        }

        /// <summary>
        /// Level 15 gives Level15_30 and level 14 gives Level05_15; 4, 0 and negative levels give
        /// Level01_5.
        /// </summary>
        public static SectorSkins GetSectorSkin(int level)
        {
            if (level >= 30)
                return SectorSkins.Level30;

            if (level >= 15)
                return SectorSkins.Level15_30;

            if (level >= 5)
                return SectorSkins.Level05_15;

            return SectorSkins.Level01_5;
        }
    }
}
