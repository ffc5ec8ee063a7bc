using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Stats;
using Assets.Model.Common.Settings;

namespace Assets.Model.Gameplay.Payments
{
    /// <summary>
    /// The in-app products the game server sells and the purchases made in the device's store.
    /// Purchases are bought only when a store is connected; none is in this build, so nothing can
    /// be bought.
    /// </summary>
    public class PaymentsManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly EventNoExcept OnProductsChange = new EventNoExcept("Payments.OnProductsChange");
        // Raised when the purchases the game server has not confirmed change; none come without a store.
        public readonly EventNoExcept OnPurchasesChange = new EventNoExcept("Payments.OnPurchasesChange");

        private List<IapProduct> _products = new List<IapProduct>();

        /// <summary>
        /// True once a device store reports that it can sell.
        /// </summary>
        public bool StoreConnected { get; private set; }

        public List<IapProduct> Products
        {
            get { return _products; }
        }

        public List<IapProduct> VisibleProducts
        {
            get { return _products.Where(p => !p.IsHidden).ToList(); }
        }

        /// <summary>
        /// The products the bank shows to this user.
        /// </summary>
        public List<IapProduct> GetVisibleProducts(UserReadContext user)
        {
            return VisibleProducts;
        }

        /// <summary>
        /// Takes the products the game server sells, as sign-in returns them.
        /// </summary>
        public void LoadStore(List<IapProduct> products)
        {
            _products = products ?? new List<IapProduct>();
            Log.DebugFormat("Store loaded: {0} products", _products.Count);
            OnProductsChange.Enqueue();
        }

        public bool CanMakePurchases()
        {
            return StoreConnected && _products.Count > 0;
        }

        public void PurchaseItem(IapProduct product)
        {
            if (!CanMakePurchases())
            {
                Log.WarnFormat("Purchase of {0} refused: no store", product == null ? null : product.ProductId);
                return;
            }
            Log.InfoFormat("Purchase of {0} started", product.ProductId);
        }

        /// <summary>
        /// True while the store holds purchases the game server has not confirmed; no store is
        /// connected in this build, so it holds none.
        /// </summary>
        public bool HasPayments
        {
            get { return false; }
        }

        /// <summary>
        /// Purchases the store made but the game server has not confirmed are sent again; without
        /// a store there are none.
        /// </summary>
        public void ProcessLost()
        {
            if (!StoreConnected)
                Log.Debug("No store: no lost purchases");
        }

        /// <summary>
        /// The discount offered for the store of this device.
        /// </summary>
        public QuestDepositDiscount GetDiscountPackByOs(List<QuestDepositDiscount> discounts)
        {
            if (discounts == null)
                return null;
            var device = AppModel.Settings.Device;
            var type = device != null && device.DeviceType == DeviceOSId.iOs ? DepositType.AppStoreDollars : DepositType.GooglePlayDollars;
            return discounts.FirstOrDefault(d => d.Type == type);
        }
    }
}
