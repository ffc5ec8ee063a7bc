/*
 * Purchase validation outcomes; Unknown is 0, so the default value is not Success, which is 1.
 */
namespace Assets.Model.Gameplay.Payments
{
	public enum PurchaseValidationResult
	{
		Unknown,

		Success,

		InvalidSignature,

		InvalidPayload,

		Duplicate,

		InvalidProduct,

		InvalidUser,

		InvalidCluster,

		PurchaseExpired,

		InvalidApp,

		InvalidTransactionId,

		InvalidReceipt
	}
}
