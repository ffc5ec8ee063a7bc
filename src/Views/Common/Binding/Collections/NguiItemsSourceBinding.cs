using Assets.Views.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.Collections
{
    /// <summary>
    /// A collection binding whose items report their clicks to it: the clicked item becomes the
    /// selected one among the items under this object.
    /// </summary>
    public class NguiItemsSourceBinding : CollectionSourceBinding
    {
        public void OnSelectionChange(GameObject item)
        {
            foreach (var itemContext in GetComponentsInChildren<NguiItemDataContext>())
                itemContext.SetSelected(itemContext.gameObject == item);
        }
    }
}
