/*
 * Records how a push notification affected the client: launch, reopen, in-game, or no effect.
 */
namespace Assets.Model.Base.Gameplay.Tracking {
  public enum PushNotificationClientActionId {
    NotEffective = 0,
    LaunchAfterNotificationClick = 1,
    OpenAfterNotificationClick = 2,
    InGame = 3,
    LaunchAfterIconClick = 4,
    OpenAfterIconClick = 5,
    OpenAfterTrayClick = 6,
  }
}
