namespace Assets.ViewModel.Popups
{
    /// <summary>
    /// Arguments handed to message boxes. ResultCloseTimer is the time in milliseconds before a
    /// timed button may be pressed; the number is this build's choice: no copy holds it.
    /// </summary>
    public static class DialogArg
    {
        public const int ResultCloseTimer = 3000;
    }
}
