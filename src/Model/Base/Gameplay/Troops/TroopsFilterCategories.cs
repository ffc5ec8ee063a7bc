/*
 * Selectors for which troops a list shows: own, allied, moving, alien, or those in an emitter or
 * alliance city.
 */
namespace Assets.Model.Base.Gameplay.Troops {
  public enum TroopsFilterCategories {
    AllFriendly = 0,
    ThisUserAll = 1,
    AllyUnitsAll = 2,
    AllyUnit = 3,
    ThisUserInBunker = 4,
    ThisUserInOtherSector = 5,
    Moving = 6,
    AllUnitsInEmitter = 7,
    AllyUnitInEmitter = 8,
    AlienTroops = 9,
    AllUnitsInAllianceCity = 10,
    AllyUnitInAllianceCity = 11,
  }
}
