/*
 * Chooses the clip of a UIPlaySoundExtended from a list, using a bound int as the index and
 * falling back to DefaultSound.
 */
using System.Collections.Generic;
using Assets.Views.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    public class MultiSoundClipBinding : NguiBinding
    {
        public UIPlaySoundExtended SoundScript;
        public AudioClip DefaultSound;
        public List<AudioClip> Clips;
        
        private Assets.ViewModel.Common.Contextes.Core.Property<int> _index;
        
        #region Overrides of BindableMonoBehaviour

        protected override void Bind()
        {
            _index = FindProperty<int>(Path);
            if (_index != null)
            {
                _index.OnChange += OnChanged;
            }

            // Runs once when binding, so the clip is set before any change. If the property was
            // not found, _index is null and OnChanged returns at once.
            OnChanged();
        }

        
        protected override void Unbind()
        {
            if (_index != null)
            {
                // Removes the handler added in Bind, so a later Bind does not add a second
                // subscription.
                _index.OnChange -= OnChanged;
            }
        }

        #endregion

        private void OnChanged()
        {
            // With no list, or an empty one, the current clip is left unchanged rather than set to
            // the default.
            if (_index == null || Clips == null || Clips.Count == 0)
            {
                return;
            }

            // An index past the end or a null slot gives DefaultSound. With three clips, index 3
            // plays DefaultSound and index 1 plays Clips[1].
            if (_index.Value >= Clips.Count || Clips[_index.Value] == null)
            {
                SoundScript.audioClip = DefaultSound;
                return;
            }

            SoundScript.audioClip = Clips[_index.Value];
        }

    }
}
