namespace Assets.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// A list of item contexts built from data, bound by views as a collection.
    /// </summary>
    public class ContextList<T> : Collection<T> where T : Context
    {
    }
}
