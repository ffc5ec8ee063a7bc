/*
 * Builds the MakeApplePayment request from a list of purchases and one receipt, with an optional
 * bundle name. Each purchase becomes an ApplePurchaseDto in which the purchase's OrderId is sent
 * as the transaction id along with date, price and currency. The base class computes bonuses and
 * applies the server result.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Payments
{
    public class PayAppleCmd : BasePayCmd<PayAppleCmd.Input>
    {
        //--------------------------------------
        //  Init
        //--------------------------------------

        public PayAppleCmd(List<Assets.Dependencies.Payments.Purchase> purchases, string receipt, string bundleName = null)
            : base(purchases)
        {
            const string command = "MakeApplePayment";
            // Select keeps the list order, so the server's results can be matched back to
            // Purchases by index.
            var input = new Input
            {
                BundleName = bundleName,
                ReceiptData = receipt,
                Purchases = Purchases.Select(p => new ApplePurchaseDto
                {
                    ProductId = p.ProductId,
                    TransactionId = p.OrderId,
                    DeveloperPayload = p.DeveloperPayload,
                    PurchaseDate = p.PurchaseTime,
                    PriceAmount = p.PriceAmount,
                    PriceCurrencyCode = p.PriceCurrencyCode
                }).ToList()
            };

            Init(command, input);
        }

        //--------------------------------------
        //  Auxiliary types
        //--------------------------------------

        public class Input
        {
            [Json("a")] public string BundleName;
            [Json("p")] public List<ApplePurchaseDto> Purchases;
            [Json("d")] public string ReceiptData;
        }

        /// <summary>
        /// Per-purchase data in the Apple request; the receipt is sent once in Input rather than
        /// per purchase.
        /// </summary>
        public class ApplePurchaseDto
        {
            [Json("p")] public string ProductId;
            [Json("t")] public string TransactionId;
            [Json("dp")] public string DeveloperPayload;
            [Json("pd")] public long PurchaseDate;
            [Json("a")] public string PriceAmount;
            [Json("c")] public string PriceCurrencyCode;
        }
    }
}
