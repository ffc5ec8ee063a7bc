/*
 * Gives each building, wall, decor and flag type a fixed integer id, grouped by numeric band, and
 * builds ready-made arrays of the tiered wall, gate, tower, turret and detector ids. The ids are
 * compile-time constants, so code in other assemblies that uses them gets each value baked in at
 * its own build, and changing a number here means rebuilding those callers too. The arrays are
 * static readonly fields, filled once when the class is first touched and in the order they are
 * written, and the last two are built from the arrays above them. A few plain limits and some
 * alias names sit beside the ids.
 */
using System.Linq;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes
{
    public static class BuildingTypeId
    {
        #region Constants

        /// <summary>
        /// Core buildings take ids in the 100s, but the value order does not follow the order
        /// written here: several entries in this block carry numbers from other bands, so sorting
        /// by value regroups them.
        /// </summary>
        public const int BuildingIdSenate = 100;
        public const int BuildingIdConsulate = 101;
        public const int BuildingIdUraniumMine = 102;
        public const int BuildingIdUraniumPreparationFactory = 103;
        public const int BuildingIdTitaniumShaft = 104;
        public const int BuildingIdMetallurgicalComplex = 105;
        public const int BuildingIdHousingEstate = 106;
        /// <summary>
        /// 197 sits with the ore ids 198 and 199 rather than next to 106, so a range check over 100
        /// to 152 does not include it.
        /// </summary>
        public const int BuildingIdHousingEstateOre = 197;
        public const int BuildingIdFinancialCorporation = 107;
        public const int BuildingIdWarehouse = 108;
        public const int BuildingIdBank = 109;
        public const int BuildingIdCommandCenter = 110;
        public const int BuildingIdParade = 111;
        public const int BuildingIdBarracks = 112;
        public const int BuildingIdQuarters = 113;
        public const int BuildingIdMotorizedInfantryFactory = 114;
        public const int BuildingIdArmouredUnitsFactory = 115;
        public const int BuildingIdArtillerySystemsCenter = 116;
        public const int BuildingIdArtillerySystemsCenterAdv = 117;
        public const int BuildingIdAirbase = 118;
        public const int BuildingIdAerospaceComplex = 119;
        public const int BuildingIdBlackMarket = 120;
        /// <summary>
        /// 600 lies just below the flag ids, which start at 601, not in the 100s band where it is
        /// listed.
        /// </summary>
        public const int BuildingIdCyborgLaboratory = 600;
        public const int BuildingIdDetectors = 121;
        public const int BuildingIdGunTurrets = 122;
        public const int BuildingIdMissileTurrets = 123;
        public const int BuildingIdTradeGate = 124;
        public const int BuildingIdСhamberOfCommerce = 125;
        public const int BuildingIdTransportService = 126;
        public const int BuildingIdResearchCenter = 127;
        public const int BuildingIdDetectors2 = 128;
        public const int BuildingIdDetectors3 = 129;
        public const int BuildingIdDetectors4 = 130;
        /// <summary>
        /// The fifth tier of detectors, gun turrets and missile turrets takes 145, 146 and 147,
        /// after 144, not the next number of its own series, so id arithmetic such as Detectors4 +
        /// 1 gives 131, a gun turret id; use the tier arrays below instead.
        /// </summary>
        public const int BuildingIdDetectors5 = 145;
        public const int BuildingIdGunTurrets2 = 131;
        public const int BuildingIdGunTurrets3 = 132;
        public const int BuildingIdGunTurrets4 = 133;
        public const int BuildingIdGunTurrets5 = 146;
        public const int BuildingIdMissileTurrets2 = 134;
        public const int BuildingIdMissileTurrets3 = 135;
        public const int BuildingIdMissileTurrets4 = 136;
        public const int BuildingIdMissileTurrets5 = 147;
        public const int BuildingIdIndustrialSyndicate = 137;
        public const int BuildingIdIndustrialRadar = 138;
        public const int BuildingIdArsenal = 139;
        public const int BuildingIdTechnologiesStation = 140;
        public const int BuildingIdDefensiveUnits = 141;
        public const int BuildingIdSpecialForcesUnits = 142;
        public const int BuildingIdPlutoniumWarehouse = 143;
        public const int BuildingIdSkillPointCenter = 144;
        public const int BuildingIdIncubator = 148;
        public const int BuildingIdBioreactor = 149;
        public const int BuildingIdBunker = 150;
        public const int BuildingIdGemsLab = 151;
        public const int BuildingIdHospital = 152;
        /// <summary>
        /// 198 and 199 close the 100s band, and no constant here uses 153 to 196.
        /// </summary>
        public const int BuildingIdUraniumOre = 198;
        public const int BuildingIdTitaniumOre = 199;
        
        /// <summary>
        /// Walls run from 200 to 217 in triples of wall, tower and gate, so for plain levels 1 to 4
        /// the wall id is 200 + 3 × (level − 1), with the tower at +1 and the gate at +2; level 3
        /// gives 206, 207 and 208.
        /// </summary>
        public const int BuildingIdWallLevel1 = 200;
        public const int BuildingIdWallLevel1Tower = 201;
        public const int BuildingIdWallLevel1Gate = 202;
        public const int BuildingIdWallLevel2 = 203;
        public const int BuildingIdWallLevel2Tower = 204;
        public const int BuildingIdWallLevel2Gate = 205;
        public const int BuildingIdWallLevel3 = 206;
        public const int BuildingIdWallLevel3Tower = 207;
        public const int BuildingIdWallLevel3Gate = 208;
        public const int BuildingIdWallLevel4 = 209;
        public const int BuildingIdWallLevel4Tower = 210;
        public const int BuildingIdWallLevel4Gate = 211;
        /// <summary>
        /// The blue triple 212 to 214 is a second level-4 variant, and it appears in each wall,
        /// gate and tower array alongside plain level 4.
        /// </summary>
        public const int BuildingIdWallLevel4Blue = 212;
        public const int BuildingIdWallLevel4TowerBlue = 213;
        public const int BuildingIdWallLevel4GateBlue = 214;
        /// <summary>
        /// Because the blue triple comes before it, level 5 begins at 215, three higher than the
        /// triple formula gives for level 5.
        /// </summary>
        public const int BuildingIdWallLevel5 = 215;
        public const int BuildingIdWallLevel5Tower = 216;
        public const int BuildingIdWallLevel5Gate = 217;


        #region Decor Objects

        /// <summary>
        /// Numbered decor runs without gaps from 280 to 317, so object number N has id 279 + N;
        /// object 021 is 300 and object 038 is 317.
        /// </summary>
        public const int BuildingIdDecorObject001 = 280;
        public const int BuildingIdDecorObject002 = 281;
        public const int BuildingIdDecorObject003 = 282;
        public const int BuildingIdDecorObject004 = 283;
        public const int BuildingIdDecorObject005 = 284;
        public const int BuildingIdDecorObject006 = 285;
        public const int BuildingIdDecorObject007 = 286;
        public const int BuildingIdDecorObject008 = 287;
        public const int BuildingIdDecorObject009 = 288;
        public const int BuildingIdDecorObject010 = 289;
        public const int BuildingIdDecorObject011 = 290;
        public const int BuildingIdDecorObject012 = 291;
        public const int BuildingIdDecorObject013 = 292;
        public const int BuildingIdDecorObject014 = 293;
        public const int BuildingIdDecorObject015 = 294;
        public const int BuildingIdDecorObject016 = 295;
        public const int BuildingIdDecorObject017 = 296;
        public const int BuildingIdDecorObject018 = 297;
        public const int BuildingIdDecorObject019 = 298;
        public const int BuildingIdDecorObject020 = 299;

        public const int BuildingIdDecorObject021 = 300;
        public const int BuildingIdDecorObject022 = 301;
        public const int BuildingIdDecorObject023 = 302;
        public const int BuildingIdDecorObject024 = 303;
        public const int BuildingIdDecorObject025 = 304;
        public const int BuildingIdDecorObject026 = 305;
        public const int BuildingIdDecorObject027 = 306;
        public const int BuildingIdDecorObject028 = 307;
        public const int BuildingIdDecorObject029 = 308;
        public const int BuildingIdDecorObject030 = 309;
        public const int BuildingIdDecorObject031 = 310;
        public const int BuildingIdDecorObject032 = 311;
        public const int BuildingIdDecorObject033 = 312;
        public const int BuildingIdDecorObject034 = 313;
        public const int BuildingIdDecorObject035 = 314;
        public const int BuildingIdDecorObject036 = 315;
        public const int BuildingIdDecorObject037 = 316;
        public const int BuildingIdDecorObject038 = 317;

        /// <summary>
        /// Props use 405 to 416; barrels 3 and 4 take 415 and 416 after the boxes, not the numbers
        /// next to barrels 1 and 2.
        /// </summary>
        public const int BuildingIdBarrel1 = 405;
        public const int BuildingIdBarrel2 = 406;
        public const int BuildingIdAntiTank = 407;
        public const int BuildingIdLampPost = 408;
        public const int BuildingIdLights = 409;
        public const int BuildingIdProjector = 410;
        public const int BuildingIdTurnpike = 411;
        public const int BuildingIdBox1 = 412;
        public const int BuildingIdBox2 = 413;
        public const int BuildingIdBox3 = 414;
        public const int BuildingIdBarrel3 = 415;
        public const int BuildingIdBarrel4 = 416;

        /// <summary>
        /// 417 to 421 follow straight on from the props above.
        /// </summary>
        public const int BuildingId2011May9_Fire = 417;
        public const int BuildingId2011May9_Flag = 418;
        public const int BuildingId2011May9_StatueGold = 419;
        public const int BuildingId2011May9_StatueSilver = 420;
        public const int BuildingId2011May9_Tank = 421;

        /// <summary>
        /// Roads take 500 and 501, and no constant here uses 502 to 505.
        /// </summary>
        public const int BuildingIdRoad01 = 500;
        public const int BuildingIdRoad02 = 501;

        /// <summary>
        /// Robots run from 506 to 512 with the cyborg barrel at 509 between robot 3 and robot 21,
        /// so the robot ids are not one unbroken range.
        /// </summary>
        public const int BuildingIdRobot1 = 506;
        public const int BuildingIdRobot2 = 507;
        public const int BuildingIdRobot3 = 508;
        public const int BuildingIdCyborgBarrel = 509;
        public const int BuildingIdRobot21 = 510;
        public const int BuildingIdRobot22 = 511;
        public const int BuildingIdRobot23 = 512;


        /// <summary>
        /// Flags run without gaps from 601 to 638, one id for each.
        /// </summary>
        public const int BuildingIdUkraineFlagId = 601;
        public const int BuildingIdBelarusFlagId = 602;
        public const int BuildingIdRussiaFlagId = 603;
        public const int BuildingIdGreatBritainFlagId = 604;
        public const int BuildingIdUsaFlagId = 605;
        public const int BuildingIdCanadaFlagId = 606;
        public const int BuildingIdChinaFlagId = 607;
        public const int BuildingIdConfederationFlagId = 608;
        public const int BuildingIdGermanyFlagId = 609;
        public const int BuildingIdMutantFlagId = 610;
        public const int BuildingIdItalyFlagId = 611;
        public const int BuildingIdSouthKoreaFlagId = 612;
        public const int BuildingIdFranceFlagId = 613;
        public const int BuildingIdJollyRogerFlagId = 614;
        public const int BuildingIdWastelandFlagId = 615;
        public const int BuildingIdSpainFlagId = 616;
        public const int BuildingIdTurkeyFlagId = 617;
        public const int BuildingIdAustraliaFlagId = 618;
        public const int BuildingIdScotlandFlagId = 619;
        public const int BuildingIdNorthernIrelandFlagId = 620;
        public const int BuildingIdKazakhstanFlagId = 621;
        public const int BuildingIdIrishFlagId = 622;
        public const int BuildingIdMexicoFlagId = 623;
        public const int BuildingIdSwedenFlagId = 624;
        public const int BuildingIdAzerbaijanFlagId = 625;
        public const int BuildingIdIndonesiaFlagId = 626;
        public const int BuildingIdGeorgiaFlagId = 627;
        public const int BuildingIdPortugalFlagId = 628;
        public const int BuildingIdFinnishFlagId = 629;
        public const int BuildingIdEgyptFlagId = 630;
        public const int BuildingIdDutchFlagId = 631;
        public const int BuildingIdDenmarkFlagId = 632;
        public const int BuildingIdBulgaryFlagId = 633;
        public const int BuildingIdBrazilFlagId = 634;
        public const int BuildingIdNewZealandFlagId = 635;
        public const int BuildingIdPhilippinesFlagId = 636;
        public const int BuildingIdArmeniaFlagId = 637;
        public const int BuildingIdPolandFlagId = 638;

        #endregion

        #region Easter


        /// <summary>
        /// Sculpture 3 takes 703, not 702, and no constant here uses 702.
        /// </summary>
        public const int BuildingIdSculpture1 = 700;
        public const int BuildingIdSculpture2 = 701;
        public const int BuildingIdSculpture3 = 703;

        #endregion

        #region Halloween

        /// <summary>
        /// These ids continue from 704 through 718 without gaps.
        /// </summary>
        public const int BuildingIdDecorSoldier1 = 704;
        public const int BuildingIdDecorSoldier2 = 705;
        public const int BuildingIdGibbet = 706;
        public const int BuildingIdCyborgHell = 707;
        public const int BuildingIdCyborgPumpkin = 708;
        public const int BuildingIdStalker = 709;
        public const int BuildingIdCyberdog = 710;
        public const int BuildingIdDogStuff = 711;

        public const int BuildingIdCar1 = 712;
        public const int BuildingIdCar2 = 713;
        public const int BuildingIdCar3 = 714;
        public const int BuildingIdCar4 = 715;

        public const int BuildingIdWallDecor1 = 716;
        public const int BuildingIdWallDecor2 = 717;
        public const int BuildingIdTowerDecor = 718;

        #endregion

        #region New Year

        /// <summary>
        /// These ids are not in the order of the numbers in their names: Valkyrie 1 is 722, Yeti is
        /// 724 and Valkyrie 2 is 725, and no constant here uses 723.
        /// </summary>
        public const int BuildingIdNY1ChristmasTreeStandard = 719;
        public const int BuildingIdNY2ChristmasTreeRadioactive = 720;
        public const int BuildingIdNY3MajorClaus = 721;
        public const int BuildingIdNY7ChristmasValkyrie1 = 722;
        public const int BuildingIdNY6Yeti = 724;
        public const int BuildingIdNY7ChristmasValkyrie2 = 725;
        public const int BuildingIdNY8Class2GIFTBox = 726;
        public const int BuildingIdNY9AuroraOstentatious = 727;
        public const int BuildingIdNY10Fireworks = 728;
        public const int BuildingIdNY11MemorialFireworks = 729;
        public const int BuildingIdNYSnowman = 730;
        public const int BuildingIdNYDeer = 731;
        public const int BuildingIdNYSledge = 732;
        public const int BuildingIdNYRobot1 = 733;
        public const int BuildingIdNYRobot2 = 734;

        /// <summary>
        /// 735 to 747 run without gaps across the two Valentine sets and the sets between them.
        /// </summary>
        public const int BuildingId2012StValentines1 = 735;
        public const int BuildingId2012StValentines2 = 736;
        public const int BuildingId2012StValentines3 = 737;
        public const int BuildingId2012StValentines4 = 738;

        public const int BuildingId2012Feb23Bomb = 739;
        public const int BuildingId2012Feb23Hologram = 740;
        public const int BuildingId2012Feb23Transformer = 741;
        public const int BuildingId2012Feb23Gun = 742;

        public const int BuildingIdFailureToEmitters = 743;
        
        public const int BuildingId2013StValentines1 = 744;
        public const int BuildingId2013StValentines2 = 745;
        public const int BuildingId2013StValentines3 = 746;
        public const int BuildingId2013StValentines4 = 747;
        
        /// <summary>
        /// This set starts at 755, so no constant here uses 748 to 754, and its eight ids run to
        /// 762.
        /// </summary>
        public const int BuildingIdNY14Decor1 = 755;
        public const int BuildingIdNY14Decor2 = 756;
        public const int BuildingIdNY14Decor3 = 757;
        public const int BuildingIdNY14Decor4 = 758;
        public const int BuildingIdNY14Decor5 = 759;
        public const int BuildingIdNY14Decor6 = 760;
        public const int BuildingIdNY14Decor7 = 761;
        public const int BuildingIdNY14Decor8 = 762;

        #endregion

        /// <summary>
        /// 800 to 802 and 850 are the highest building ids listed.
        /// </summary>
        public const int BuildingIdExtractorRig = 800;
        public const int BuildingIdWomanStatue = 801;
        public const int BuildingIdRepairingRobot = 802;

        public const int BuildingIdLogisticsCenter = 850;

        #endregion


        #region Constraints

        /// <summary>
        /// These three are counts, not building ids; each is below 100, so none can match any id in
        /// this class.
        /// </summary>
        public const int MutagenBarrelsLimit = 22;
        public const int RobotLimitCont = 10;
        public const int HeligetRobotLimitCont = 6;

        // Names the shop's offer and price rules use for these ids.
        public const int RobotCenter = BuildingIdRobot1;
        /// <summary>
        /// Each alias has the same value as the id it names, so a test against either name matches
        /// the same buildings, and the two names cannot both be case labels in one switch.
        /// </summary>
        public const int SiderisLab = BuildingIdGunTurrets;
        public const int Warehouse = BuildingIdWarehouse;
        public const int Bank = BuildingIdBank;
        public const int CommandCenter = BuildingIdCommandCenter;
        public const int SpecialObject_00Radar = BuildingIdIndustrialRadar;

        #endregion

        #region Special Collections

        /// <summary>
        /// The arrays put the blue level-4 variant between levels 4 and 5, so an index is not a
        /// level: BuildingIdsWalls[4] is 212, the blue wall, and level 5 sits at index 5. Gates and
        /// towers follow the same order, so one index picks a matching wall, gate and tower.
        /// </summary>
        public static readonly int[] BuildingIdsWalls = new[]
                  {
                      BuildingIdWallLevel1, BuildingIdWallLevel2, BuildingIdWallLevel3,
                      BuildingIdWallLevel4, BuildingIdWallLevel4Blue, BuildingIdWallLevel5
                  };
        public static readonly int[] BuildingIdsGates = new[]
                  {
                      BuildingIdWallLevel1Gate, BuildingIdWallLevel2Gate, BuildingIdWallLevel3Gate,
                      BuildingIdWallLevel4Gate, BuildingIdWallLevel4GateBlue, BuildingIdWallLevel5Gate
                  };
        /// <summary>
        /// The turret, missile turret and detector arrays each hold five entries in tier order, so
        /// index i is tier i + 1 even where the tier-5 id breaks the numbering;
        /// BuildingIdsTurrets[4] is 146.
        /// </summary>
        public static readonly int[] BuildingIdsTurrets = new[]
                  {
                      BuildingIdGunTurrets, BuildingIdGunTurrets2, BuildingIdGunTurrets3,
                      BuildingIdGunTurrets4, BuildingIdGunTurrets5
                  };
        public static readonly int[] BuildingIdsMissileTurrets = new[]
                  {
                      BuildingIdMissileTurrets, BuildingIdMissileTurrets2, BuildingIdMissileTurrets3,
                      BuildingIdMissileTurrets4, BuildingIdMissileTurrets5
                  };

        public static readonly int[] BuildingIdsDetectors = new[]
                  {
                      BuildingIdDetectors, BuildingIdDetectors2, BuildingIdDetectors3,
                      BuildingIdDetectors4, BuildingIdDetectors5
                  };

        public static readonly int[] BuildingIdsTowers = new[]
                  {
                      BuildingIdWallLevel1Tower, BuildingIdWallLevel2Tower, BuildingIdWallLevel3Tower,
                      BuildingIdWallLevel4Tower, BuildingIdWallLevel4TowerBlue, BuildingIdWallLevel5Tower
                  };

        /// <summary>
        /// Static initializers run top to bottom, so this field must stay below the two arrays it
        /// joins; placed above them, it would pass null to Concat and the type initializer would
        /// fail. The result is a separate ten-element array, with the gun turrets first, built
        /// once.
        /// </summary>
        public static readonly int[] BuildingIdsGunMissileTurrets =
            BuildingIdsTurrets.Concat(BuildingIdsMissileTurrets).ToArray();

        /// <summary>
        /// This also holds ten entries, the five gun turret ids and then the five detector ids, and
        /// it has no missile turrets.
        /// </summary>
        public static readonly int[] BuildingIdsGunTurretsDetectors =
            BuildingIdsTurrets.Concat(BuildingIdsDetectors).ToArray();

        #endregion
    }
}
