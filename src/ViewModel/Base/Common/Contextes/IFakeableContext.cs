namespace Assets.ViewModel.Base.Common.Contextes
{
    /// <summary>
    /// Marks mock contextes. Useful in debugging.
    /// </summary>
    public interface IFakeableContext
    {
        /// <summary>
        /// Marks context as mock context. Useful in debugging.
        /// </summary>
        void SetFake();
    }
}
