/*
 * Chat tabs: Global is 0 and the default, Alliance is 1.
 */
namespace Assets.ViewModel.Forms.Chat
{
    public enum ChatTab
    {
        Global,
        Alliance
    }
}
