using UnityEngine;

namespace Assets.Views.Controls.Wizard
{
    /// <summary>
    /// Data for a wizard's highlighted element: its position, parent area, scale and callback.
    /// </summary>
    public class WizardActiveElementHelper
    {
        public bool SectorBuilding;
        public System.Action ExternalCallback;

        public Vector3 SelectionPosition;
        public UIWidget SelectionAreaParent;
        public float Scale;

    }
}
