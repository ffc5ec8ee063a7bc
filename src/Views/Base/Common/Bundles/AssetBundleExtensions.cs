/*
 * Converts a bundle asset kind into the Unity runtime type used to load it.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Bundles {
    public static class AssetBundleExtensions {
        public static System.Type ToType(this Types type) {
            switch (type) {
                case Types.Texture:
                    return typeof(Texture);
                case Types.GameObject:
                    return typeof(GameObject);
            }
            // Any kind other than Texture or GameObject gives null.
            return null;
        }
    }
}
