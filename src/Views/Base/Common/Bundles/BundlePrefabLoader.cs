/*
 * When the object wakes, it looks up the prefab named PrefabName through AppView.Bundles and adds
 * an instance of it as a child of this object. If the lookup returns null, it logs a warning and
 * adds nothing.
 */
using System.Reflection;
using Assets.Model.Common.Logging;
using UnityEngine;
using Assets.Dependencies.Logging;

namespace Assets.Views.Base.Common.Bundles
{
	[AddComponentMenu("Braredex/Resources/Prefab Loader")]
	public class BundlePrefabLoader : MonoBehaviour
	{
		public string PrefabName;

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		protected void Awake()
		{
			GameObject prefab = AppView.Bundles.GetGameObject(PrefabName);
			if (prefab == null)
			{
				Log.WarnFormat("Prefab \"{0}\" doesn't exists", PrefabName);
				return;
			}

			NGUITools.AddChild(gameObject, prefab);
		}
	}
}
