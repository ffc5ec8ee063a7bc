namespace Assets.Dependencies.Payments
{
    /// <summary>
    /// One purchase as the app store reports it, sent to the game server to be checked.
    /// </summary>
    public class Purchase
    {
        public string ProductId;
        public string OrderId;
        public string DeveloperPayload;
        public long PurchaseTime;
        public string OriginalJson;
        public string Signature;
        public string PriceAmount;
        public string PriceCurrencyCode;
    }
}
