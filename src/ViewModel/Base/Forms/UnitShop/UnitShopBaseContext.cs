using Assets.ViewModel.Forms.UnitShop;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
    /// <summary>
    /// The names the unit shop's callers open it by; the form itself is UnitShopContext, which
    /// receives this State and Tab as its own.
    /// </summary>
    public abstract class UnitShopBaseContext
    {
        /// <summary>
        /// Same values as UnitShopContext.Tab.
        /// </summary>
        public enum Tab
        {
            Infantry = UnitShopContext.Tab.Infantry,
            Armoured = UnitShopContext.Tab.Armoured,
            Artillery = UnitShopContext.Tab.Artillery,
            Aerospace = UnitShopContext.Tab.Aerospace,
            Queue = UnitShopContext.Tab.Queue
        }

        public class State : UnitShopContext.State
        {
            public State(Tab tab)
            {
                TabToOpen = (UnitShopContext.Tab)tab;
            }
        }
    }
}
