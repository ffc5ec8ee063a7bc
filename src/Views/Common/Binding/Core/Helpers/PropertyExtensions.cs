/*
 * Gives any Property an extension-method form of PropertiesHelper.TryGetProperty, so callers can
 * ask it for a typed Property<T> directly.
 */
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Common.Binding.Core.Helpers
{
    public static class PropertyExtensions
    {
        /// <summary>
        /// PropertiesHelper.TryGetProperty called on the property itself.
        /// </summary>
        public static bool TryGetProperty<T>(this Property p, out Property<T> result)
        {
            // The result and the out value come straight from PropertiesHelper, with no checks
            // added here.
            return PropertiesHelper.TryGetProperty(p, out result);
        }
    }
}
