namespace Assets.Model.Gameplay.Login
{
    using System;
    using UnityEngine;

    public static class BundleAssetTypesHelper
    {
        public static Type ToType(this UnityBundleAssetTypes e)
        {
            switch (e)
            {
                case UnityBundleAssetTypes.GameObject:
                    return typeof(GameObject);
                case UnityBundleAssetTypes.Texture2D:
                    return typeof(Texture);
                default:
                    return null;
            }
        }
    }
}
