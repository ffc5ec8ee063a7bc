namespace Assets.ViewModel.Base.Common.Misc {
  public enum UnitOrderId {
    /// <summary>
    /// These numbers differ from TroopsOrderId, so converting between them needs a mapping, not a
    /// cast.
    /// </summary>
    None = -1,
    Robbery = 0,
    Occupation = 1,
    Reinforcement = 2,
    Intelligence = 3,
    Return = 4,
    Bunker = 5,
    Traiding = 6,
    // The number is this build's choice: no copy holds it.
    ReturnFriendly = 7
  }
}
