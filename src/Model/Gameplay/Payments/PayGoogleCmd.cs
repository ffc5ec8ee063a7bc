/*
 * Sends Google Play purchases to the server's MakeGooglePayment command, each as its original
 * purchase JSON plus signature; no separate receipt is sent.
 */
namespace Assets.Model.Gameplay.Payments
{
    using System.Collections.Generic;
    using System.Linq;
    using Dependencies.Payments;
    using Serialization;
    using Users.Data;

    public class PayGoogleCmd : BasePayCmd<PayGoogleCmd.Input>
    {
        public PayGoogleCmd(List<Purchase> purchases, string bundleName = null) : base(purchases)
        {
            // Purchases is the base class field, which the base constructor sets before this body
            // runs.
            Init("MakeGooglePayment", new Input
            {
                BundleName = bundleName,
                Purchases = Purchases.Select(p => new GooglePurchaseDto
                {
                    PurchaseData = p.OriginalJson,
                    PurchaseDataSignature = p.Signature
                }).ToList()
            });
        }

        /// <summary>
        /// Only the raw purchase data and its signature go to the server; the product id and other
        /// fields are not sent separately.
        /// </summary>
        public class GooglePurchaseDto
        {
            [Json("d")]
            public string PurchaseData;

            [Json("s")]
            public string PurchaseDataSignature;
        }

        public class Input
        {
            [Json("a")]
            public string BundleName;

            [Json("p")]
            public List<GooglePurchaseDto> Purchases;
        }
    }
}
