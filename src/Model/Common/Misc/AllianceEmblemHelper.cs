/*
 * Chooses emblem image names. An alliance named exactly "Braredex" gets a fixed pair of logo and
 * background image names; every other alliance uses the image name passed in.
 */
using System;

namespace Assets.Model.Common.Misc
{

    public static class AllianceEmblemHelper
    {
        public enum AllianceNameType
        {
            RegularUsers = 0, 
            Braredex = 1
        }

        public static AllianceNameType GetAllianceEmblemType(string allianceName)
        {
            // An exact, case-sensitive comparison. A null allianceName throws
            // NullReferenceException.
            return (allianceName.Equals("Braredex")) ? AllianceNameType.Braredex : AllianceNameType.RegularUsers;
        }

        public static string GetAllianceImageName(string name, AllianceNameType nameType, bool isLogo)
        {
            switch (nameType)
            {
                case AllianceNameType.RegularUsers:
                    return name;
                case AllianceNameType.Braredex:
                    return isLogo ? "alliance_emblem_logo_pl" : "alliance_emblem_background_pl";
                // Reached only by values outside the two enum members.
                default:
                    return string.Empty;
            }
        }
    }
}
