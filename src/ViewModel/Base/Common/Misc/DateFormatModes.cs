namespace Assets.ViewModel.Base.Common.Misc {
  public enum DateFormatModes {
    /// <summary>
    /// Modes are numbered from 3, so zero is not a valid mode.
    /// </summary>
    Short = 3,
    ThreeValues = 4,
    WithoutSeconds = 5,
    Full = 6,
    /// <summary>
    /// The two largest units shown, e.g. days and hours.
    /// </summary>
    DaysHours = Short,
    /// <summary>
    /// The three largest units shown, e.g. hours, minutes and seconds under a day.
    /// </summary>
    SecondsHoursMinutes = ThreeValues
  }
}
