/*
 * Holds what an alliance city technology still lacks before it can be bought: a status, missing
 * resources, downgrades, emitters and technologies, plus a change event.
 */
using System.Collections.Generic;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Gameplay.Users;


namespace Assets.Model.Base.Gameplay.Users
{
  public class AllianceObjBuyable
  {
    public BuyableStatus Status;
    public AllianceResources MissingResources;
    public Dictionary<int, int> MissingDowngrades;
    public int MissingEmittersCount;
    public List<RequiredCityTechnology> MissingTechnologies;

    public UserEvent OnChanged = new UserEvent("AllianceBuyable.OnChanged");
  }
}
