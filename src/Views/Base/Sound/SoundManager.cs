/*
 * Singleton that derives a GameSoundStates value from app state and applies it. An open form chain
 * gives Form. Otherwise the main-scene context gives Sector or Map, the battleground scene gives
 * BattleGround, and anything else gives None. Applying the state toggles the UI audio source and
 * sector ambience, pauses the listener and fades SoundFadeTo children. It listens to scene loads,
 * the forms chain and main-scene context properties. If Awake finds no context, subscription waits
 * for OnMainSceneContextLoaded. While in Sector, Update follows the sector camera.
 */
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene;
using UnityEngine;
using Assets.Views.Base.Controls.MainScene;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.Model;

namespace Assets.Views.Base.Sound
{
	[RequireComponent(typeof(AudioListener))]
	public class SoundManager : MonoBehaviour
	{
		public AudioSource UIAudioSource;
		public GameObject SectorSoundsContainer;
		public MusicPlayer MusicSource;
		public MusicPlayer IntroMusicSource;

		/// <summary>
		/// When true, SoundStateChanged never touches AudioListener.pause.
		/// </summary>
		public bool DisableListenerPause = false;
		
		/// <summary>
		/// Previous state, compared with the new one to detect entering or leaving Sector.
		/// </summary>
		protected GameSoundStates State;

		/// <summary>
		/// Transform whose x and y are copied each frame it changes; set only on entering Sector.
		/// </summary>
		private Transform _currentTransform;
		private static Transform SectorTransform
		{
			get
			{
				return MainSceneView.Modules.Sector == null ? null : MainSceneView.Modules.Sector.DragCamera.SectorCamera.transform;
			}
		}

		private static Transform MapTransform
		{
			get { return MainSceneView.Modules.Map == null ? null : MainSceneView.Modules.Map.transform; }
		}

		/// <summary>
		/// Blocks further TryGetContext lookups until the load callback runs, so sound and music
		/// read as disabled meanwhile.
		/// </summary>
		private bool _waitingForMainSceneContext = false;
		/// <summary>
		/// Set when Awake could not subscribe, so the load callback knows to subscribe.
		/// </summary>
		private bool _subscribtionPostponed = false;
		
		public static SoundManager Instance { get; private set; }
		
		public bool SoundEnalbed
		{
			get
			{
				return AppModel.IsActive
					? GetIsSoundEnabled()
					: AppModel.Settings.SoundEnabledLocal != Model.Gameplay.Users.SettingState.Disabled;
			}
		}

		public bool MusicEnalbed
		{
			get
			{
				return AppModel.IsActive
					? GetIsMusicEnabled()
					: AppModel.Settings.MusicEnabledLocal != Model.Gameplay.Users.SettingState.Disabled;
			}
		}
		
		protected void Awake()
		{
			// The latest Awake wins; an earlier instance is simply replaced.
			Instance = this;
			
			var cx = TryGetContext();

			if (cx != null)
			{
				SubscribeToMainSceneContext(cx);
			}
			else
			{
				_subscribtionPostponed = true;
			}

			AppViewModel.OnSceneLoaded += SoundStateChanged;
			AppViewModel.Forms.FormsChainOpened.OnChange += SoundStateChanged;

			// Events fire only on change, so the initial state is applied once here.
			SoundStateChanged();
			MusicStateChanged();
			
			if (MusicSource)
			{
				// Set after MusicStateChanged; from then on music ignores AudioListener.pause.
				MusicSource.AudioSource.ignoreListenerPause = true;
			}
		}

		protected void Update()
		{
			if (_currentTransform != null && _currentTransform.hasChanged)
			{
				ResetPosition();
			}
		}

		private void MusicStateChanged()
		{
			if (MusicSource)
			{
				if (MusicEnalbed)
				{
					MusicSource.Play();
				}
				else
				{
					MusicSource.Stop();
				}
			}
		}

		protected void OnDestroy()
		{
			// If subscription was postponed and never done, these removals change nothing.
			var cx = AppViewModel.MainScene.TryGetContext();

			if (cx != null)
			{
				cx.IsMusicEnabled.OnChange -= MusicStateChanged;
				cx.IsSoundEnabled.OnChange -= SoundStateChanged;
				cx.SectorActive.OnChange -= SoundStateChanged;
			}

			AppViewModel.OnSceneLoaded -= SoundStateChanged;
			AppViewModel.Forms.FormsChainOpened.OnChange -= SoundStateChanged;
		}

		public void SoundStateChanged()
		{
			if (UIAudioSource)
			{
                UIAudioSource.gameObject.SetActive(SoundEnalbed);
			}
			
			var old = State; 

			// An open form chain outranks any scene.
			if(AppViewModel.Forms.FormsChainOpened.Value)
			{
				State = GameSoundStates.Form;
			}
			else
			{
				// The main-scene context is consulted only in the Main and MainSync scenes.
				var cx = AppViewModel.CurrentScene == SceneId.Main || AppViewModel.CurrentScene == SceneId.MainSync
					? AppViewModel.MainScene.TryGetContext()
					: null;

				if (cx != null)
				{
					State = cx.SectorActive ? GameSoundStates.Sector : GameSoundStates.Map;
				}
			    else if (AppViewModel.CurrentScene == SceneId.BattleGround)
			    {
			        State = GameSoundStates.BattleGround;
			    }
				else
				{
					State = GameSoundStates.None;
				}
			}
			
			var changedFromSector = old == GameSoundStates.Sector && State != GameSoundStates.Sector;
			
			if (SectorSoundsContainer)
			{			
				// With sound on, only Map deactivates the ambience container; Form, BattleGround
				// and None keep it active.
				SectorSoundsContainer.SetActive(SoundEnalbed && (State != GameSoundStates.Map));
				
				if (changedFromSector)
				{
					FadeOutChildren(SectorSoundsContainer);
				}
			}

			if (old != GameSoundStates.Sector && State == GameSoundStates.Sector)
			{
				if (SectorSoundsContainer)
				{
					FadeInChildren(SectorSoundsContainer);
                    // Following starts only on the transition into Sector.
                    _currentTransform = SectorTransform;
				}
			}
			else
			{
				_currentTransform = null;
			}

            if (!DisableListenerPause)
            {
                // With sound off but music on and its object active, the listener is left unpaused
                // and the music source is paused and played again.
                if (!SoundEnalbed && MusicSource && MusicSource.gameObject.activeSelf && MusicEnalbed)
                {
                    MusicSource.AudioSource.Pause();
                    AudioListener.pause = false;
                    MusicSource.AudioSource.Play();
                }
                else
                {
                    // Otherwise the listener pause simply mirrors sound being off.
                    AudioListener.pause = !SoundEnalbed;
                }
            }

            // Only the current singleton fades its own children; states other than BattleGround
            // and Sector leave them as they are.
            if (Instance && Instance == this)
            {
                if (State == GameSoundStates.BattleGround)
                {
                    FadeOutChildren(this.gameObject);
                }
                else if(State == GameSoundStates.Sector)
                {
                    FadeInChildren(this.gameObject);
                }
            }
        }

        protected void FadeOutChildren(GameObject go)
		{
			var fader = go.GetComponentsInChildren<SoundFadeTo>();
			
			foreach (var item in fader)
			{
				item.FadeOut();
			}
		}
		
		protected void FadeInChildren(GameObject go)
		{
			var fader = go.GetComponentsInChildren<SoundFadeTo>();
			
			foreach (var item in fader)
			{
				item.FadeIn();
			}
		}

		private void SubscribeToMainSceneContext(MainSceneContext cx)
		{
			cx.IsMusicEnabled.OnChange += MusicStateChanged;
			cx.IsSoundEnabled.OnChange += SoundStateChanged;
			cx.SectorActive.OnChange += SoundStateChanged;
		}

		private MainSceneContext TryGetContext()
		{
			if (_waitingForMainSceneContext)
			{
				return null;
			}
			
			var cx = AppViewModel.MainScene.TryGetContext(OnMainSceneContextLoaded);
			
			if (cx == null)
			{
				_waitingForMainSceneContext = true;	
				return null;
			}

			return cx;
		}

		private void OnMainSceneContextLoaded()
		{
			if (_subscribtionPostponed)
			{
				// Subscribes only if Awake had no context, so a wait started later by
				// GetIsSoundEnabled or GetIsMusicEnabled adds no duplicate handlers.
				SubscribeToMainSceneContext(AppViewModel.MainScene.Context);
			}

			_subscribtionPostponed = false;
			_waitingForMainSceneContext = false;
			// Recomputes the state now that sector status and the enabled flags can be read.
			SoundStateChanged();
		}

		private bool GetIsSoundEnabled()
		{
			var cx = TryGetContext();
			return cx != null && cx.IsSoundEnabled.Value;
		}

		private bool GetIsMusicEnabled()
		{
			var cx = TryGetContext();
			return cx != null && cx.IsMusicEnabled.Value;
		}

		[ContextMenu("Reset position")]
		protected void ResetPosition()
		{
			if (!_currentTransform) return;
			
			// Copies x and y from the followed transform and keeps this object's own z.
			transform.position = new Vector3(_currentTransform.position.x, _currentTransform.position.y, transform.position.z);
		}
		
		public enum GameSoundStates
		{
			None,
			Sector,
			Map,
			Form,
            BattleGround
        }
	}
}
