#region using


#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  /// <summary>
  /// Controls form creation method and animation.
  /// </summary>
  public enum FormOpenMethod {
    /// <summary>
    /// Dispose all opened forms.
    /// </summary>
    Clean,

    /// <summary>
    /// New form is opened above, previous form on the same level.
    /// </summary>
    PrevPage,

    ///<summary>
    ///Disables all other active forms and opens form on top.
    ///</summary>
    NextPage,
  }
}
