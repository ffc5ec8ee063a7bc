namespace Assets.ViewModel.Common.Navigation
{
    public enum FormOpenMethod
    {
        Clean,      // Полная перезагрузка
        PrevPage,   // Gentle, возврат на предыдущую страницу
        NextPage    // Gentle, открытие вложенной страницы
    }
}
