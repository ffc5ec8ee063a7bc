using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Login;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Login
{
	/// <summary>
	/// The numeric values are part of the JSON contract, so do not renumber them.
	/// </summary>
	public enum UnityBundleAssetTypes
	{
		Undefined = 0,
		GameObject = 1,
		Texture2D = 2
	}

	// Информация бандле
	public class UnityBundleInfo
	{
    	[LsJson("g")]
        public UnityBundleGroupId Group;		// класс бандла - bundle или resources(ресурсы можно выгружать за один вызов тк вся инфа имеется в системе)

        [LsJson("n")]
        public string Name;		        // имя бандла

        [LsJson("v")]
        public int Version;				// версия

        [LsJson("a")]
        public BundleAssetInfo[] Assets;	// информация о ассетах в банде

        /// <summary>
        /// Локализации имени бандла (опционально)
        /// </summary>
        [LsJson("d")]
        public List<UnityBundleLocale> Locales;

        /// <summary>
        /// Имеет ли данный бандл локализации
        /// </summary>
        public bool IsLocalized
        {
            get
            {
                // Null and empty lists both count as not localized.
                return Locales != null && Locales.Count > 0;
            }
        }

        public override string ToString()
        {
            return string.Format("UnityBundleInfo: Name = {0}, Version = {1}, AssetsCount = {2}", 
                Name, Version, Assets == null ? 0 : Assets.Length);
        }
    }

    /// <summary>
    /// Информация о локализации бандла
    /// </summary>
    public class UnityBundleLocale
    {
        /// <summary>
        /// Локаль (en, ru, it)
        /// </summary>
        [LsJson("l")]
        public string Locale;

        /// <summary>
        /// Версия бандла для данной локали
        /// </summary>
        [LsJson("v")]
        public int Version;
    }

    /// <summary>
    /// Maps an asset type to the Unity type to load.
    /// </summary>
    public static class BundleAssetTypesHelper
    {
    	public static Type ToType(this UnityBundleAssetTypes e)
    	{
    		switch (e)
    		{
    			case UnityBundleAssetTypes.GameObject:
    				return typeof(UnityEngine.GameObject);
    			case UnityBundleAssetTypes.Texture2D:
    				// Texture2D maps to the base Texture type, not to Texture2D.
    				return typeof(UnityEngine.Texture);
    		}
    		// Undefined and unknown values give null, so callers must handle that.
    		return null;
    	}
    }
}
