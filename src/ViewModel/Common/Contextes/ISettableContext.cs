namespace Assets.ViewModel.Common.Contextes
{
    // Контекст, значение которого можно установить
    public interface ISettableContext<in T>
    {
        void Set(T value);
    }
}
