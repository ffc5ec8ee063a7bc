/*
 * Hands loaded sound modules to a SoundManager. The environment loader's instance becomes the
 * sector sounds container. The music loader's instance supplies a MusicPlayer, which starts
 * playing. Each handler runs during Awake if its module already exists, otherwise on that loader's
 * ModuleLoaded event, and each ends with SoundStateChanged. Nothing is wired without an assigned
 * or sibling SoundManager.
 */
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Managing
{
	/// <summary>
	/// Связывает сорс звуков с загрузчиком ресурсов
	/// Срабатывает на событие загрузки бандла
	/// </summary>
	public class SoundOnLoadSetter : MonoBehaviour
	{
		public SoundManager SoundManager;
		public ModuleLoader EnvironmentModuleLoader;
		public ModuleLoader MusicModuleLoader;

		protected void Awake()
		{
			if (!SoundManager)
			{
				SoundManager = GetComponent<SoundManager>();
			}
			if (!SoundManager)
			{
				return;
			}
			if (EnvironmentModuleLoader)
			{
				if (EnvironmentModuleLoader.Instance)
				{
					OnEnvironmentSoundsLoaded();
				}
				else
				{
					EnvironmentModuleLoader.ModuleLoaded += OnEnvironmentSoundsLoaded;
				}
			}
			if (MusicModuleLoader)
			{
				if (MusicModuleLoader.Instance)
				{
					OnMusicSoundsLoaded();
				}
				else
				{
					MusicModuleLoader.ModuleLoaded += OnMusicSoundsLoaded;
				}
			}
		}

		private void OnMusicSoundsLoaded()
		{
			// Skips when the music instance is already gone.
			if (!MusicModuleLoader.Instance)
			{
				return;
			}
			SoundManager.MusicSource = MusicModuleLoader.Instance.GetComponent<MusicPlayer>();
			SoundManager.MusicSource.Play();
			SoundManager.SoundStateChanged();
		}

		private void OnEnvironmentSoundsLoaded()
		{
			SoundManager.SectorSoundsContainer = EnvironmentModuleLoader.Instance;
			SoundManager.SoundStateChanged();
		}
	}
}
