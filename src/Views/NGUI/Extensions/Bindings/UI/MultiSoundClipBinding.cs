/*
 * Chooses the audio clip of a PlaySound component from a list by a view-model int property at
 * Path, falling back to DefaultSound.
 */
using Assets.Views.Common.Binding.Core;
using Assets.Views.Base.Sound;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class MultiSoundClipBinding : Assets.Views.Base.Common.Bindings.Core.Binding
    {
        public PlaySound SoundScript;
        public AudioClip DefaultSound;
        public List<AudioClip> Clips;

        private ViewModel.Base.Common.Contextes.Core.Property<int> _index;

        protected override void Bind()
        {
            _index = FindProperty<int>(Path);

            if (_index != null)
            {
                _index.OnChange += OnChanged;
            }
            // Runs once on bind so the clip is set straight away; it does nothing when no property
            // was found or Clips is empty.
            OnChanged();
        }

        protected override void Unbind()
        {
            if (_index != null)
            {
                _index.OnChange -= OnChanged;
            }
        }

        private void OnChanged()
        {
            if (null == _index || null == Clips || Clips.Count == 0)
                return;

            // An index past the end or a null slot selects DefaultSound: with three clips, index 5
            // gives DefaultSound.
            if (_index.Value >= Clips.Count || Clips[_index.Value] == null)
            {
                SoundScript.audioClip = DefaultSound;
                return;
            }

            SoundScript.audioClip = Clips[_index.Value];
        }
    }
}
