/*
 * Third-party payment channel; each named channel is a single bit, and Unknown is zero.
 */
namespace Assets.Model.Base.Gameplay.Stats {
  public enum ThirdPartyPaymentFlag {
    Unknown = 0x000,
    FbTrialPay = 0x001,
    FacebookNppPayment = 0x002
  }
}
