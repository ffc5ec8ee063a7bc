/*
 * Maps locale codes such as "en-US" to AllianceLanguage values and back through one shared table.
 * Both lookups scan the table in order and return the first match. An unknown locale gives
 * AllianceLanguage.None, and a language with no entry gives null.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.ViewModel.Common
{
	public static class LanguageLocaleHelper
	{
		public static readonly Dictionary<String, AllianceLanguage> Languages = new Dictionary<String, AllianceLanguage>
		{
			{String.Empty, AllianceLanguage.None},
			{"en-US", AllianceLanguage.English},
			{"ru-RU", AllianceLanguage.Russian},
			{"de-DE", AllianceLanguage.German},
			{"fr-FR", AllianceLanguage.French},
			{"es-ES", AllianceLanguage.Spanish},
			{"it-IT", AllianceLanguage.Italian},
			{"pt-PT", AllianceLanguage.Portuguese},
			{"zh-CN", AllianceLanguage.Chinese},
			{"ko-KR", AllianceLanguage.Korean},
			{"ja-JP", AllianceLanguage.Japanese},
			{"el-GR", AllianceLanguage.Chinese2},
			{"vi-VN", AllianceLanguage.Japanese2},
		};

		public static AllianceLanguage GetLanguage(this string locale)
		{
			foreach (var language in Languages)
			{
				// This is a linear scan, not a keyed lookup, so a null locale yields None instead
				// of throwing.
				if (locale == language.Key) return language.Value;
			}

			return AllianceLanguage.None;
		}

		public static string GetLocale(this AllianceLanguage lang)
		{
			foreach (var language in Languages)
			{
				if (lang == language.Value) return language.Key;
			}

			return null;
		}
	}
}
