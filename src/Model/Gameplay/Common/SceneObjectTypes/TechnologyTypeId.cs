/*
 * Technology ids drawn from 1050 to 1100. Their declaration order differs from numeric order, so
 * sorting or a range test by value does not follow this listing. No member has 1064, 1067 or 1077.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes
{
    public enum TechnologyTypeId
    {
        CommandCenter = 1050,
        Parade = 1051,
        TradeGate = 1052,
        TransportService = 1053,
        ChamberOfCommerce = 1054,
        FinancialCorporation = 1055,
        MetallurgicalComplex = 1056,
        UraniumPreparationFactory = 1057,
        Barracks = 1058,
        CyberDog = 1059,
        Quarters = 1060,
        Fury = 1061,
        MotorizedInfantryFactory = 1062,
        /// <summary>
        /// Scorpio at 1078 and Elephant at 1079 are each listed right after their factory (1062,
        /// 1063), away from their numeric neighbours.
        /// </summary>
        Scorpio =1078,
        ArmouredUnitsFactory = 1063,
        Elephant = 1079,
        ArtillerySystemsCenter = 1065,
        Vulcano = 1068,
        ArtillerySystemsCenterAdv = 1066,
        Mars = 1069,
        EmbrasureSystems = 1072,
        EmbrasureSystems2 = 1073,
        EmbrasureSystems3 = 1074,
        EmbrasureSystems4 = 1075,
        /// <summary>
        /// EmbrasureSystems5 and EmbrasureSystems6 jump to 1089 and 1100, past the 1072 to 1075 run
        /// of the first four, and 1100 is the highest id.
        /// </summary>
        EmbrasureSystems5 = 1089,
        EmbrasureSystems6 = 1100,
        Airbase = 1076,
        AerospaceComplex = 1070,
        PhotonCesar = 1071,
        Nike = 1080,
        DefensiveTroops1 = 1081,
        DefensiveTroops2 = 1082,
        DefensiveTroops3 = 1083,
        DefensiveTroops4 = 1084,
        SpecialForcesTroops1 = 1085,
        SpecialForcesTroops2 = 1086,
        SpecialForcesTroops3 = 1087,
        SpecialForcesTroops4 = 1088,
        IncubatorTroops1 = 1090,
        IncubatorTroops2 = 1091,
        IncubatorTroops3 = 1092,
        IncubatorTroops4 = 1093,
        EarlyIncubatorTroops1 = 1094,
        EarlyIncubatorTroops2 = 1095,
        EarlyIncubatorTroops3 = 1096,
        EarlyIncubatorTroops4 = 1097,
        NumberOfArmies = 1098,
        ArmySize = 1099
    }
}
