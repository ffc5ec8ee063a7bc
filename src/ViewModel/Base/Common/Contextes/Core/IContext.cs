namespace Assets.ViewModel.Base.Common.Contextes.Core {
  public interface IContext {
    /// <summary>
    /// Check if current cache on. Called by auto-disable event gate. 
    /// </summary>
    bool Enabled { get; }

    /// <summary>
    /// On activation of cache, the same point when cache is used the first time.
    /// </summary>
    void Enable();

    /// <summary>
    /// On deactivation of cache, the point when cache was totally disabled and not in use.
    /// </summary>
    void Disable();

    /// <summary>
    /// The binding is passed so the context can relate the lookup to the binding that asked for it.
    /// </summary>
    System.Delegate FindCommand(IBindingPath path, IBinding binding);
    Property FindProperty(IBindingPath path, IBinding binding);
    IContextCollection FindCollection(IBindingPath path, IBinding binding);
  }
}
