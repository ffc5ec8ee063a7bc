/*
 * Three payment-provider flags; Unknown is 0 and so the default.
 */
namespace Assets.Model.Gameplay.Stats
{
    public enum ThirdPartyPaymentFlag
    {
        Unknown,
        FbTrialPay,
        FacebookNppPayment
    }
}
