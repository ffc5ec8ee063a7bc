using System;
using System.Collections.Generic;
using Assets.Dependencies.Helpers;
using Assets.Model.Base.Gameplay.Static;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// Describes where bundles are downloaded from and which ones stay loaded. JSON keys are single
    /// letters and must match the server.
    /// </summary>
    public class UnityBundleManifest
    {
        /// <summary>
        /// Url корень
        /// </summary>
        [LsJson("u")]
        public string UrlRoot;

        /// <summary>
        /// Суффикс для всех бандлов
        /// </summary>
        [LsJson("s")]
        public string UrlSuffix;

        /// <summary>
        /// Бандлы, которые не удаляются при выходе из сцены
        /// </summary>
        [LsJson("p")]
        public string[] BundleNamesToPreload;

        /// <summary>
        /// Определение бандлов
        /// </summary>
        [LsJson("b")]
        public List<UnityBundleInfo> Bundles;

        /// <summary>
        /// Локаль по умолчанию
        /// </summary>
        [LsJson("l")]
        public string DefaultLocale;
    }

    /// <summary>
    /// Type is serialized as the numeric enum value.
    /// </summary>
    public class BundleAssetInfo
    {
        // имя ассета
        [LsJson("n")]
        public string Name;

        // тип абета - int(так как enim)
        [LsJson("t")]
        public UnityBundleAssetTypes Type;
    }
}
