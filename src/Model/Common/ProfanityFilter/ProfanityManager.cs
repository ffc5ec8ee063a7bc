/*
 * Validates user-entered names and censors text through one shared ProfanityFilter. Check passes
 * text only when censoring with '*' leaves it unchanged. Each name check first rejects a wrong
 * length or a leading space, so shape errors never reach the filter. Alliance short names skip the
 * filter and are tested against a fixed lowercase blocklist instead.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Common.ProfanityFilter
{
    public static class ProfanityManager
    {
        private static readonly ProfanityFilter Filter = ProfanityFilterFactory.Build();

        /// <summary>
        /// Lowercase blocklist for CheckAllianceShortName; repeated entries collapse into one,
        /// since HashSet.Add ignores a value already present.
        /// </summary>
        private static readonly HashSet<string> ForbiddenAllianceShortNames = new HashSet<string>
        {
            "eb",
            "as",
            "@s",
            "xui",
            "xu1",
            "xuy",
            "hui",
            "hu1",
            "huy",
            "hyi",
            "hu1",
            "hu9",
            "xu9",
            "hy9",
            "xy9",
            "xyi",
            "xu1",
            "hu1",
            "xy1",
            "hy1",
            "bla",
            "bl@",
            "b1a",
            "b1@",
            "eba",
            "eb@",
            "fuc",
            "ass",
            "@ss",
            "sex",
            "$ex",
            "dic",
            "dik",
            "d1c",
            "d1k",
            "pus",
            "wtf",
            "kut",
            "ruk",
            "bum",
            "cum",
            "fag",
            "gay",
            "gey",
            "g@y",
            "jap",
            "j@p",
            "wop",
            "w0p",
            "loh",
            "l0h",
            "l0x",
            "lox",
            "bl9",
            "b19",
            "jop",
            "j0p",
            "yeb",
            "a$$",
            "@$$"
        };

        public static string Censor(string text)
        {
            return Filter.Censor(text, '*', 0);
        }

        public static bool Check(string text)
        {
            // One starred character anywhere makes the strings differ, so the whole text fails.
            return Filter.Censor(text, '*', 0) == text;
        }

        public static bool CheckUserName(string text)
        {
            // Only names of 3 to 15 characters pass this step; null fails here instead of reaching
            // the filter.
            if (text == null || text.Length < 3 || text.Length > 15)
                return false;

            if (text[0] == ' ' || -1 != text.IndexOfAny(new[] { '#', '№' }))
                return false;

            return true && ProfanityManager.Check(text);
        }

        public static bool CheckAllianceName(string text)
        {
            // Same shape as user names, but up to 20 characters and with no banned characters.
            if (text == null || text.Length < 3 || text.Length > 20)
                return false;

            if (text[0] == ' ')
                return false;

            return true && ProfanityManager.Check(text);
        }

        /// <summary>
        /// A chat room name: not empty, no leading space and no bad words.
        /// </summary>
        public static bool CheckChatName(string text)
        {
            if (string.IsNullOrEmpty(text) || text[0] == ' ')
                return false;

            return Check(text);
        }

        /// <summary>
        /// An alliance city is named under the alliance name rules.
        /// </summary>
        public static bool CheckAllianceCityName(string text)
        {
            return CheckAllianceName(text);
        }

        public static bool CheckAllianceShortName(string text)
        {
            // && binds tighter than ||, so this rejects null and any length other than 2 or 3.
            if (text == null || text.Length != 2 && text.Length != 3)
                return false;

            // Every character must lie between '!' and '~', which is printable ASCII without
            // space, so "a b" or non-Latin letters fail. The lowercase form is then looked up, so
            // "EB" matches "eb" in the blocklist.
            return text.All(c => '!' <= c && c <= '~') && !ForbiddenAllianceShortNames.Contains(text.ToLower());
        }
    }
}
