/*
 * Builds the MakeGooglePayment request, sending for each purchase its original JSON and signature
 * along with price and currency, plus an optional bundle name. The base class computes bonuses and
 * applies the server result.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Payments
{
    public class PayGoogleCmd : BasePayCmd<PayGoogleCmd.Input>
    {
        //--------------------------------------
        //  Init
        //--------------------------------------

        public PayGoogleCmd(List<Assets.Dependencies.Payments.Purchase> purchases, string bundleName = null)
            : base(purchases)
        {
            const string command = "MakeGooglePayment";
            var input = new Input
            {
                BundleName = bundleName,
                Purchases = Purchases.Select(p => new GooglePurchaseDto
                {
                    PurchaseData = p.OriginalJson,
                    PurchaseDataSignature = p.Signature,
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
            [Json("p")] public List<GooglePurchaseDto> Purchases;
        }

        /// <summary>
        /// Per-purchase data in the Google request; the original JSON is sent with its signature.
        /// </summary>
        public class GooglePurchaseDto
        {
            [Json("d")] public string PurchaseData;
            [Json("s")] public string PurchaseDataSignature;
            [Json("a")] public string PriceAmount;
            [Json("c")] public string PriceCurrencyCode;
        }
    }
}
