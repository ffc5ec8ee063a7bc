using UnityEngine;

namespace Assets.Views.Controls.Layouts.Virtual.LayoutEngines
{
    /// <summary>
    /// What a virtual layout asks of the list it lays out: controls for data indexes, their sizes
    /// and their bottom-left positions in the container.
    /// </summary>
    public interface IControlProvider<T> where T : class
    {
        /// <summary>
        /// Null when there is no item at index.
        /// </summary>
        T AddControl(int index);

        void RemoveControl(T control);

        bool IsControlVisible(T control);

        Vector2 GetControlSize(T item);

        Vector3 GetControlPosition(T item);

        void SetControlPosition(T item, Vector3 pos);

        Vector2 GetControlPivotOffset(T item);

        /// <summary>
        /// How many controls may stay laid out beyond each edge of the view.
        /// </summary>
        int GetAmountOfExtraItems();

        bool FitContainerToPanel { get; }
    }
}
