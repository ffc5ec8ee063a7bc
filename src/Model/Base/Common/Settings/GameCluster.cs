/*
 * Describes one selectable game cluster read from compact JSON, where the Json attribute binds
 * each field to a one-letter key, and turns its population tier into localized text. The nested
 * details carry population, locale and display name, and the extension method maps tiers 0, 1 and
 * 2 to localization keys.
 */
using Json = Assets.Serialization;
namespace Assets.Model.Base.Common.Settings
{
    using System;
    using System.Collections.Generic;
    using Assets.Model.Common.Localization;

    public class GameCluster
    {
        [Json.Json("i")]
        public int Id;

        [Json.Json("c")]
        public string Locale;

        [Json.Json("s")]
        public List<string> SegmentAddresses;

        [Json.Json("d")]
        public ClusterDetails Details;

        public class ClusterDetails
        {
            [Json.Json("p")]
            public int Population;

            [Json.Json("l")]
            public string Locale;

            [Json.Json("n")]
            public string Name;
        }
    }

    public static class ClusterDetailsExtentions
    {
        /// <summary>
        /// Returns an empty string for null details or for any tier outside 0 to 2, so callers can
        /// display the result without further checks.
        /// </summary>
        public static string GetLocalizedPopulation(this GameCluster.ClusterDetails details)
        {
            if (details == null)
            {
                return String.Empty;
            }

            switch (details.Population)
            {
                case 0:
                    return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-low");
                case 1:
                    return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-medium");
                case 2:
                    return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-height");
                default:
                    return String.Empty;
            }
        }
    }
}
