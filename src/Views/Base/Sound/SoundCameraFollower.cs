using System;
using Assets.Views.Base.Controls.MainScene;
using UnityEngine;
using Assets.Views.Controls.MainScene.Navigation;

namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// Moves the audio listener's object to the active view: the sector camera or the map. In
    /// battle it stays where it was.
    /// </summary>
    public class SoundCameraFollower : MonoBehaviour
    {
        protected void Update()
        {
            Transform transformToFollow = null;
            switch (SoundMixerManager.SoundState)
            {
                case SoundMixerManager.AudioState.Sector:
                    transformToFollow = SectorTransform;
                    break;
                case SoundMixerManager.AudioState.Map:
                    transformToFollow = MapTransform;
                    break;
                case SoundMixerManager.AudioState.Battle:
                    break;
                default:
                    // Thrown only when a new AudioState value is added without a case here.
                    throw new ArgumentOutOfRangeException();
            }

            if (transformToFollow)
                transform.position = transformToFollow.position;
        }

        private static Transform SectorTransform
        {
            // Null while the sector module is not loaded, leaving the position unchanged.
            get { return MainSceneView.Modules.Sector != null ? MainSceneView.Modules.Sector.DragCamera.SectorCamera.transform : null; }
        }

        private static Transform MapTransform
        {
            get { return MainSceneView.Modules.Map != null ? MainSceneView.Modules.Map.transform : null; }
        }
    }
}
