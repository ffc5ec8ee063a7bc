/*
 * While playing, delays ModuleLoader's Load until AppView.IsInited changes, subscribing once and
 * unsubscribing on that first change or on destroy. When not playing, or once init is done, it
 * loads at once.
 */
using Assets.Model.Common.Logging;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Managing
{
	public class EarlyModuleLoader : ModuleLoader
	{
		protected override void Load()
		{
			if (Application.isPlaying && !AppView.IsInited)
			{
				AppView.IsInited.OnChange += PostponedLoad;
			}
			else
			{
				base.Load();
			}
		}

		private void PostponedLoad()
		{
			AppView.IsInited.OnChange -= PostponedLoad;
			base.Load();
		}

		protected void OnDestroy()
		{
			AppView.IsInited.OnChange -= PostponedLoad;
		}
	}
}
