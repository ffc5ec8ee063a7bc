namespace Assets.Model.Base.Gameplay.Triggers.Data {
  /// <summary>
  /// The numbers are not consecutive, so code must never treat them as a dense range or an index.
  /// </summary>
  public enum TriggerPromotionStateId {
    New = 0,
    IsRead = 5,
    Closed = 8,
    Bought = 9,
    Purchased,
    // The later code's name for New: an offer not yet read (marked read when it is shown)
    Init = New
  }
}
