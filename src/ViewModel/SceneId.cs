/*
 * Scenes valued 0 to 3; None is 0 and the default.
 */
namespace Assets.ViewModel
{
    public enum SceneId
    {
        None,

        Loading,
        IntroLoading,

        Main
    }
}
