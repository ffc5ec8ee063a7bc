/*
 * Sends App Store purchases to the server's MakeApplePayment command together with the receipt,
 * mapping each purchase's order id to the transaction id.
 */
namespace Assets.Model.Gameplay.Payments
{
	using System.Collections.Generic;
	using System.Linq;
	using Dependencies.Payments;
	using Serialization;
	using Users.Data;

	public class PayAppleCmd : BasePayCmd<PayAppleCmd.Input>
	{
		public PayAppleCmd(List<Purchase> purchases, string receipt, string bundleName = null) : base(purchases)
		{
			// The base constructor has already stored the purchases, so Purchases is filled by the
			// time this input is built.
			Init("MakeApplePayment", new Input
			{
				BundleName = bundleName,
				ReceiptData = receipt,
				Purchases = Purchases.Select(p => new ApplePurchaseDto
				{
					ProductId = p.ProductId,
					TransactionId = p.OrderId,
					DeveloperPayload = p.DeveloperPayload,
					PurchaseDate = p.PurchaseTime
				}).ToList()
			});
		}

		public class ApplePurchaseDto
		{
			[Json("p")]
			public string ProductId;

			[Json("t")]
			public string TransactionId;

			[Json("dp")]
			public string DeveloperPayload;

			/// <summary>
			/// Copied from Purchase.PurchaseTime without any conversion.
			/// </summary>
			[Json("pd")]
			public long PurchaseDate;
		}

		public class Input
		{
			[Json("a")]
			public string BundleName;

			[Json("p")]
			public List<ApplePurchaseDto> Purchases;

			[Json("d")]
			public string ReceiptData;
		}
	}
}
