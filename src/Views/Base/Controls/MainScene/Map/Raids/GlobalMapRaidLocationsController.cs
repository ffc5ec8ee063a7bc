/*
 * Manages raid location markers and, while the raid wizard is active, points the wizard popup at
 * the marker of the raid location it tracks, half a second after each map update. Also holds a
 * static lookup from raid location type to an integer sprite id, which groups named location types
 * with numbered attacking and defensive variants.
 */
using System.Collections;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Controls.Wizard;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Popups;
using UnityEngine;
using Assets.Views.Popups;
using Assets.ViewModel.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Raids {
    public class GlobalMapRaidLocationsController : GlobalMapItemsController<GlobalMapRaidLocationView, GlobalMapRaidLocationContext> {
        /// <summary>
        /// Called by the map view after every position change. It does nothing unless the raid
        /// wizard is active. The object must be active both locally and in the hierarchy, because
        /// Unity cannot start a coroutine on an inactive object.
        /// </summary>
        public void NotifyMapUpdated() {
            if (!WizardManager.Wizards.RaidLocationActive) return;
            if (gameObject.activeSelf && gameObject.activeInHierarchy) {
                StartCoroutine(ProcessActiveWizard());
            }
        }

        /// <summary>
        /// Returns -1 when the wizard has no raid context, so the lookup below finds a marker only
        /// if some note id is -1.
        /// </summary>
        private long GetId() {
            var raidLocationContext = WizardManager.Wizards.Raids;
            return raidLocationContext == null ? -1 : raidLocationContext.RaidLocationId;
        }

        private IEnumerator ProcessActiveWizard() {
            // Half-second delay before looking for the marker; each map update starts its own
            // coroutine, so several may be waiting at once.
            yield return new WaitForSeconds(0.5f);
            var id = GetId();
            var item = FindView(i => i.NoteId == id);
            // Stops quietly when the tracked location has no marker or the marker has no image.
            if (item == null || item.Image == null) yield break;
            // World-space offset of the marker from the camera, flattened to the map plane and
            // divided by the zoom so the selection position matches the zoomed view.
            var deltaPos = item.Image.transform.position - CurrentCameraZoom.transform.position;
            deltaPos.z = 0;
            WizardPopup.TryOpen(new WizardActiveElementHelper {
                SelectionPosition = deltaPos/CurrentCameraZoom.Zoom,
                SelectionAreaParent = item.Image,
                Scale = 1,
            });
        }
    }

    public class NordsGlobalMapUtils {
        /// <summary>
        /// Maps each raid location type to an integer sprite id. Several types can share one id,
        /// and any type not listed falls to 0.
        /// </summary>
        public static int GetSpriteId(Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId id) {
            switch (id) {
                // RaidersCamp shares id 1 with the attacking and defensive variants numbered 6.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.RaidersCamp:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation6:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation6:
                    return 1;
                // The variants numbered 3 share id 2 with AbandonedBase.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AbandonedBase:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation3:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation3:
                    return 2;
                // RuinsOfMetropolis and MutantsLair each have an id of their own, with no numbered
                // variant.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.RuinsOfMetropolis:
                    return 3;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.MutantsLair:
                    return 4;
                // The variants numbered 15 share id 5 with TrackingStation.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.TrackingStation:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation15:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation15:
                    return 5;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.ShipSkeleton:
                    return 6;
                // OilDerrick shares id 7 with two numbered pairs, 2 and 19.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.OilDerrick:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation2:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation2:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation19:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation19:
                    return 7;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.SecretBunker:
                    return 8;
                // RefugeeCamp shares id 9 with the pairs numbered 8 and 16, and Settlement shares
                // id 10 with the pair numbered 9.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.RefugeeCamp:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation8:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation8:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation16:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation16:
                    return 9;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.Settlement:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation9:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation9:
                    return 10;
                // Bunker shares id 11 with the pairs numbered 12 and 17, while SecretBunker just
                // above has id 8 to itself.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.Bunker:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation12:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation12:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation17:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation17:
                    return 11;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.Dominion:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation13:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation13:
                    return 12;
                // Id 13 groups the pairs numbered 7 and 21 with Defensive5, a type that has no
                // attacking counterpart.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation7:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation7:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation21:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation21:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.Defensive5:
                    return 13;
                // Defensive6 and Defensive7 join the pairs numbered 20 and 5, at ids 14 and 15.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation20:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation20:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.Defensive6:
                    return 14;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation5:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation5:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.Defensive7:
                    return 15;
                // Id 16 is the only group made purely of numbered pairs, three of them: 11, 14 and
                // 23.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation11:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation11:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation14:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation14:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation23:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation23:
                    return 16;
                // From here on each id, 17 to 21, holds one or two numbered attacking and
                // defensive pairs and no named type.
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation24:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation24:
                    return 17;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation18:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation18:
                    return 18;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation1:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation1:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation22:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation22:
                    return 19;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation10:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation10:
                    return 20;
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.AttackingLocation4:
                case Assets.Model.Gameplay.Raids.Data.RaidLocationTypeId.DefensiveLocation4:
                    return 21;
                // Any other type, including one added to the enum later, gets 0 rather than an
                // error.
                default:
                    return 0;
            }
        }
    }
}
