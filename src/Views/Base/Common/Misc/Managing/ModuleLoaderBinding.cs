/*
 * Turns a bound text value into an on-demand module load: each non-empty value sets a source and a
 * name on the ModuleLoader, then calls LoadOnDemand. Bundles are used when they hold the name as a
 * GameObject (if AllowLoadObject) or as a Texture2D (if AllowLoad2dtexture). Otherwise, if
 * allowed, the value is prefixed with ResourcesPath and loaded from Resources.
 */
using Assets.Views.Common.Binding.UI.Text;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Managing
{
	public class ModuleLoaderBinding : NguiTextBinding
	{
		public ModuleLoader ModuleLoader;

		public bool AllowLoadLocalResources;
		public bool AllowLoadObject = true;
		public bool AllowLoad2dtexture;
		public bool DestroyInstanceOnUnload;
		public string ResourcesPath;

		/// <summary>
		/// Falls back to a ModuleLoader on the same object. It warns when the LoadType is not
		/// OnDemand, because LoadOnDemand ignores every other type.
		/// </summary>
		protected override void OnAwake()
		{
			if (ModuleLoader == null)
			{
				ModuleLoader = GetComponent<ModuleLoader>();
			}
			if (ModuleLoader != null && ModuleLoader.LoadType != ModuleLoader.LoadTypes.OnDemand)
			{
				Debug.LogWarning("ModuleLoaderBinding can't use current ModuleLoader! LoadType must be OnDemand!");
			}
		}
		
		protected override bool ApplyFormatForEmptyStrings
		{
			get { return true; }
		}

		protected override void ApplyNewValue(string newValue)
		{
			if (ModuleLoader == null || !ModuleLoader || string.IsNullOrEmpty(newValue))
			{
				return;
			}

			var needLoadFromBundle = AllowLoadObject && AppView.Bundles.CanGetBundleForGameObject(newValue) ||
				                     AllowLoad2dtexture && AppView.Bundles.CanGetBundleForTexture2D(newValue);
			
			// Example: with ResourcesPath "Skins/" and value "Red", and no bundle holding "Red",
			// the name becomes "Skins/Red". Bundle names are used as given.
			var objectPath = AllowLoadLocalResources && !needLoadFromBundle ? ResourcesPath + newValue : newValue;
			
			if (needLoadFromBundle)
			{
				// Cancels any pending bundle wait and clears the template, so the new name is
				// fetched.
				ModuleLoader.StopLoadOnDemand();
				ModuleLoader.LoadSource = ModuleLoader.LoadSources.RemoteBundle;
			}
			else if (AllowLoadLocalResources)
			{
				ModuleLoader.LoadSource = ModuleLoader.LoadSources.LocalResource;
			}
			else
			{
				// The error is suppressed while the context is updating.
				if (!ContextUpdating)
				{
					Debug.LogError("Couldn't load object " + objectPath);
				}
				return;
			}

			ModuleLoader.BundleObjectName = objectPath;
			ModuleLoader.LoadOnDemand(DestroyInstanceOnUnload);
		}
	}
}
