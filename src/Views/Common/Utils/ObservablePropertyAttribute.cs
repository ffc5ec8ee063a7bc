/*
 * Attribute that marks an inspector field and carries two callback names as strings.
 */
using UnityEngine;

namespace Assets.Views.Common.Utils
{
    public class ObservablePropertyAttribute : PropertyAttribute
    {
        public ObservablePropertyAttribute()
        {
        }

        public string PreEditCallback;
        public string EditedCallbackName;
    }
}
