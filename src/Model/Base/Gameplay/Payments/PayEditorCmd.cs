/*
 * Sends MakeEditorPayment with only a product id, wrapping that id in a single Purchase so the
 * base class's bonus, gold and notification logic still applies.
 */
using Assets.Serialization;
using Assets.Model.Gameplay.Payments;

namespace Assets.Model.Base.Gameplay.Payments
{
    public class PayEditorCmd : BasePayCmd<PayEditorCmd.Input>
    {
        /// <summary>
        /// The made-up Purchase carries only ProductId, which is the only purchase field the base
        /// class reads besides tracking.
        /// </summary>
        public PayEditorCmd(string productId)
            : base(new System.Collections.Generic.List<Assets.Dependencies.Payments.Purchase>
            {
                new Assets.Dependencies.Payments.Purchase
                {
                    ProductId = productId
                }
            })
        {
            const string command = "MakeEditorPayment";

            var input = new Input
            {
                ProductId = productId
            };

            Init(command, input);
        }

        public class Input
        {
            [Json("p")] public string ProductId;
        }
    }
}
