namespace Assets.Model.Base.Network.ViberServer {
  public enum ViberErrorCode {
    // General status code for successful calls.
    Success = 0,
    InternalFailure = 1,
    BadAppId = 2,
    NotPermitted = 3,
    NotRegistered = 4,
    NotAuthenticated = 5,
    ReceiverNotReg = 6,
    InvalidData = 7,
    InvalidMessageType = 8, // Provided message type is either unsupported or does not match the message's body.
    InvalidDestination = 9,
    NoSuitableDevice = 10,
    AppsApiBadParameters = 11,
    AppsApiAppBlocked = 12,
    AppsApiTimeout = 13,
    AppsApiMessageTypeBlocked = 14,
    RestStatusNoPostData = -200
  }
}
