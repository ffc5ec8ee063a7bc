namespace Assets.Model.Gameplay.Login
{
    using System.Collections.Generic;
    using Serialization;

    public class UnityBundleManifest
    {
        [Json("u")]
        public string UrlRoot;

        [Json("s")]
        public string UrlSuffix;

        [Json("p")]
        public string[] BundleNamesToPreload;

        [Json("b")]
        public List<UnityBundleInfo> Bundles;
        
        [Json("l")]
        public string DefaultLocale;
    }

    public class BundleAssetInfo
    {
        [Json("n")]
        public string Name;

        [Json("t")]
        public UnityBundleAssetTypes Type;
    }

    public class UnityBundleInfo
    {
        [Json("g")]
        public UnityBundleGroupId Group;

        [Json("n")]
        public string Name;

        [Json("v")]
        public int Version;

        [Json("a")]
        public BundleAssetInfo[] Assets;

        [Json("d")] 
        public List<UnityBundleLocale> Locales;

        public bool IsLocalized
        {
            get
            {
                return Locales != null && Locales.Count > 0;
            }
        }

        public override string ToString()
        {
            return string.Format("UnityBundleInfo: Name = {0}, Version = {1}, AssetsCount = {2}", Name, Version,
                                 Assets == null ? 0 : Assets.Length);
        }
    }

    public class UnityBundleLocale
    {
        [Json("l")]
        public string Locale;

        [Json("v")]
        public int Version;
    }
}
