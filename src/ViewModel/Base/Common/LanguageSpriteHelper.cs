/*
 * Maps integer language ids to the names of flag sprites.
 */
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Common
{
    public static class LanguageSpriteHelper
    {
        /// <summary>
        /// Ids 0 and 1 both give "flag_en", and ids 10 and 12 both give "flag_jp". Entries are
        /// listed out of order (10 before 9), which is harmless because keys are unique. An id that
        /// is absent, such as 13, makes the indexer throw KeyNotFoundException, so callers with
        /// open-ended ids should use TryGetValue. The field is readonly, but the dictionary it
        /// holds can still be changed.
        /// </summary>
        public static readonly Dictionary<int, string> CountriesSprites = new Dictionary<int, string>
                                                                          {
                                                                              {0, "flag_en"},
                                                                              {1, "flag_en"},
                                                                              {2, "flag_ru"},
                                                                              {3, "flag_de"},
                                                                              {4, "flag_fr"},
                                                                              {5, "flag_sp"},
                                                                              {6, "flag_it"},
                                                                              {7, "flag_br_pt"},
                                                                              {8, "flag_cn"},
                                                                              {10, "flag_jp"},
                                                                              {9, "flag_kr"},
                                                                              {11, "flag_cn_hk"},
                                                                              {12, "flag_jp"}
                                                                          };
    }
}
