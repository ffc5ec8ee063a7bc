/*
 * Picks the emblem images for an alliance. One alliance name gets fixed logo and background asset
 * names; every other alliance uses the given image name unchanged.
 */
namespace Assets.Model.Base.Common.Misc
{
    public static class AllianceEmblemHelper
    {
        public enum AllianceNameType
        {
            RegularUsers,
            Braredex,
        }

        public static AllianceNameType GetAllianceEmblemType(string allianceName)
        {
            // This is an exact, case-sensitive match. A null name throws, because Equals is called
            // on it.
            return allianceName.Equals("Braredex") ? AllianceNameType.Braredex : AllianceNameType.RegularUsers;
        }

        public static string GetAllianceImageName(string name, AllianceNameType nameType, bool isLogo)
        {
            switch (nameType)
            {
                case AllianceNameType.RegularUsers:
                    return name;
                case AllianceNameType.Braredex:
                    return isLogo ? "alliance_emblem_logo_pl" : "alliance_emblem_background_pl";
                default:
                    return string.Empty;
            }
        }
    }
}
