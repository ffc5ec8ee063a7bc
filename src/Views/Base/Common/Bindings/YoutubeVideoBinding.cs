/*
 * Binds a text value that is handed to the YouTube video player on click. While playback runs, it
 * switches a set of loader objects on. Bind resolves the property and points the text helper at
 * it, and Unbind clears both. OnClick turns the loaders on and passes the helper's current value
 * to the player. Both completion callbacks turn the loaders off again.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Bindings {
    public class YoutubeVideoBinding : NguiBinding {
        [Serializable]
        public class Loader {
            public bool IsInverted;
            public GameObject Target;
        }
        public List<Loader> Loaders;
        private Property _property;
        private readonly TextPropertiesHelper _helper = new TextPropertiesHelper();
        protected override void Bind() {
            _property = FindProperty(Path);
		    if (_property == null)
			    return;
		    // If the helper cannot read this property, OnChange is never subscribed.
		    if (!_helper.UpdateGetter(_property))
			    return;
            _property.OnChange += OnChange;
        }
        protected override void Unbind() {
            if (_property == null)
                return;
            Unsubscribe(ref _property);
            _property = null;
            _helper.UpdateGetter(null);
        }
        protected virtual void OnClick() {
            ProcessLoaders(true);
            AppView.Video.PlayYoutubeVideo(this, _helper.GetValue(), () => ProcessLoaders(false), () => ProcessLoaders(false));
        }
        protected virtual void ProcessLoaders(bool activate) {
            if (Loaders == null || Loaders.Count == 0)
                return;
            foreach (var loader in Loaders) {
                // XOR with IsInverted: activate true and inverted true gives false, so an inverted
                // object is hidden while the others are shown.
                loader.Target.SetActive(activate ^ loader.IsInverted);
            }
        }
    }
}
