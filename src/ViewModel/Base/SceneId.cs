/*
 * App scenes; None is 5, not 0, so default(SceneId) is Loading.
 */
namespace Assets.ViewModel.Base {
  public enum SceneId {
    Loading = 0,
    IntroLoading = 1,
    Main = 2,
    BattleGround = 3,
    MainSync = 4,
    None = 5
  }
}
