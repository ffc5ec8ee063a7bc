using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// While its button is held, Target shows PressedHsv; on release it is reset.
    /// </summary>
    public class ButtonPressHsv : MonoBehaviour
    {
        public HsvController Target;
        public Vector3 PressedHsv = new Vector3(0f, 1f, 0.8f);

        protected void OnPress(bool isPressed)
        {
            if (!Target)
                return;
            if (isPressed)
                Target.SetHsv(PressedHsv);
            else
                Target.ResetHsv();
        }
    }
}
