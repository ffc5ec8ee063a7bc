/*
 * Events that can fire triggers; codes 1 to 15 are exchanged with the server, and codes from 1000
 * up stay on the client.
 */
namespace Assets.Model.Base.Gameplay.Triggers.Data {
  public enum TriggerEventType {
    // Client-Server events

    Revenge = 1,
    BattleFailure = 2,

    GoldRunningLow = 3,
    NegativeMoneyProduction = 4,
    OutOfWorkers = 5,
    JoinedAlliance = 6,
    OneDrawingLeftToResearch = 7,
    NoPurchasesBankVisit = 8,
    VipLevelUp = 9,
    Resurrection = 10,
    BuildingUpgradeToAdditionalLevel = 11,
    ExtractorRig = 12,
    BoostResearch = 13,
    DistributingSkillTree = 14,
    LongSessions = 15,

    // Client events
    BattleReportOpened = 1000,
    BuildingFinished = 1001,
    SkillTreeOpened = 1002,
    /// <summary>
    /// 1003 is unused, so the client codes are not contiguous.
    /// </summary>
    TechTreeOpened = 1004,
  }
}
