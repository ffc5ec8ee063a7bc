using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
    /// <summary>
    /// Marks a child widget that the parent layout leaves where it is.
    /// </summary>
    public class SkipLayout : MonoBehaviour
    {
    }
}
