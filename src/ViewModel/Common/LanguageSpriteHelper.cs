/*
 * Holds the flag sprite name for each AllianceLanguage in a public dictionary, and None shares the
 * English flag "flag_en". The field is readonly, but the dictionary itself stays mutable. Looking
 * up a missing language with the indexer throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.ViewModel.Common
{
	public static class LanguageSpriteHelper
	{
		public static readonly Dictionary<AllianceLanguage, String> CountriesSprites = new Dictionary<AllianceLanguage, String>
		{
			{AllianceLanguage.None, "flag_en"},
			{AllianceLanguage.English, "flag_en"},
			{AllianceLanguage.Russian, "flag_ru"},
			{AllianceLanguage.German, "flag_de"},
			{AllianceLanguage.French, "flag_fr"},
			{AllianceLanguage.Spanish, "flag_sp"},
			{AllianceLanguage.Italian, "flag_it"},
			{AllianceLanguage.Portuguese, "flag_br_pt"},
			{AllianceLanguage.Chinese, "flag_cn"},
			{AllianceLanguage.Korean, "flag_kr"},
			{AllianceLanguage.Japanese, "flag_jp"},
			{AllianceLanguage.Chinese2, "flag_cn_hk"},
			{AllianceLanguage.Japanese2, "flag_jp"},
		};
	}
}
