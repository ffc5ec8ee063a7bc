namespace Assets.ViewModel.Base.Common.Misc {
  public enum NotificationDisplayState {
    /// <summary>
    /// The lifecycle runs in order None, Opening, Display, Closing, then back to None.
    /// </summary>
    None = 0, // Not displayed
    Opening = 1, // In animation
    Display = 2, // Displayed
    Closing = 3, // In animation
  }

}
