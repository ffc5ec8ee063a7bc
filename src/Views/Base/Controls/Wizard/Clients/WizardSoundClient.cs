/*
 * Plays a voice track for each active wizard step. Once the scene has started, it subscribes to
 * step changes on WizardManager. On every change it stops the current track, picks a new one and
 * loads its asset from the bundles. For the intro and outro steps outside the "ru" locale, the
 * voice depends on the player's character type. Every other case uses the track that the wizard
 * manager gives.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Sound;
using UnityEngine;
using Assets.ViewModel;
using Component = UnityEngine.Component;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using Assets.Model.Gameplay;
using Assets.Model;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardSoundClient : SingletonBehavior< WizardSoundClient >
	{
		public PlaySound PlaySound;
		[ WizardEnumsHelpers.WizardStepIdAsInt ] public int IntroStep;
		[ WizardEnumsHelpers.WizardStepIdAsInt ] public int OutroStep;
		public List< string > IntroVoices;
		public List< string > OutroVoices;

		#region Overrides of SingletonBehavior
		/// <summary>
		/// This singleton is destroyed on scene load rather than kept across scenes.
		/// </summary>
		protected override bool DestroyOnLoad { get { return true; } }
		#endregion

		#region Overrides of SingletonBehavior


		protected override void OnStarting()
		{
			StartCoroutine( SubscribeWithDelay() );
		}
		private IEnumerator SubscribeWithDelay()
		{
			// Waiting one frame puts the subscription and first playback after scene activation.
			yield return null; // Жуткий хак на отсутствие контекста при активации сцены

			WizardManager.Instance.ActiveWizardStepsChanged += TryPlaySound;
			TryPlaySound();
		}
		protected void OnDisable()
		{
			Unsubscribe();
		}
		protected override void OnDestroying()
		{
			Unsubscribe();
		}

		private void Unsubscribe()
		{
			if( WizardManager.Instance != null )
				WizardManager.Instance.ActiveWizardStepsChanged -= TryPlaySound;
		}
		#endregion

		protected void TryPlaySound()
		{
			// stop all belogings sound tracks
			PlaySound.Stop();

			// The track is stopped even when sound is off. Playback is skipped only when a context
			// exists and IsSoundEnabled is anything but true.
			if( AppViewModel.MainScene.Context != null && AppViewModel.MainScene.Context.IsSoundEnabled != true )
				return;

			string sound;
			string newLocale = LanguageHelper.GetCurrentLocaleShortName();
			if( WizardManager.Instance.ActiveWizardStepId == IntroStep && newLocale !="ru" )
				sound = GetCharacterVoice( true );
			else if( WizardManager.Instance.ActiveWizardStepId == OutroStep && newLocale != "ru" )
				sound = GetCharacterVoice( false );
			else
				sound = WizardManager.Instance.GetSoudTrack();

			// A null or empty name means this step has no sound.
			if( string.IsNullOrEmpty( sound ) )
				return;

			GameObject go = AppView.Bundles.GetGameObject( sound );

			SetUpTrack( go );
		}

		private void SetUpTrack( GameObject soundAsset )
		{
			// A missing asset, or one without a SoundAsset component, leaves the player stopped.
			if( soundAsset == null )
				return;

			var asset = soundAsset.GetComponent< SoundAsset >();
			if( asset == null )
				return;

			PlaySound.SoundAsset = asset;
			PlaySound.Play();
		}

		private string GetCharacterVoice( bool isIntro )
		{
			int characterType;
			using( UserReadContext context = AppModel.ReadUserOrUseCurrent() )
			{
				characterType = context.Character.CharacterTypeId;
			}
			// Character type ids start at 1, so type 2 selects IntroVoices[1]. Each list needs an
			// entry for every type id.
			return isIntro
					? IntroVoices[ characterType - 1 ]
					: OutroVoices[ characterType - 1 ];
		}


		/// <summary>
		/// Called by the popup click handler before it closes or cancels.
		/// </summary>
		public void Stop()
		{
			PlaySound.Stop();
		}
	}
}
