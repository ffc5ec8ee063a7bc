/*
 * Finds a SoundAsset for a track name, from asset bundles by default or from a language folder
 * under Resources when localPrefab is true. Returns null for an empty name, a missing prefab or a
 * prefab without the component.
 */
using Assets.Model.Base.Common.Settings;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public static class WizardSoundLoader
    {
        private const string ResourcePath = "Prefabs/Controls/Wizard/Sound/";

        public static SoundAsset GetAudioClip(string track, bool localPrefab = false)
        {
            if (string.IsNullOrEmpty(track)) return null;

            var lang = LanguageHelper.GetCurrentLocaleShortName();
            // For a locale short name "en" and track "intro" this is
            // "Prefabs/Controls/Wizard/Sound/en/intro"; only the Resources branch uses it.
            var localTrackPath = string.Format("{0}{1}/{2}", ResourcePath, lang, track);

            GameObject prefab = localPrefab == false
                ? AppView.Bundles.GetGameObject(track)
                : Resources.Load<GameObject>(localTrackPath);

            return prefab != null ? prefab.GetComponent<SoundAsset>() : null;
        }
    }
}
