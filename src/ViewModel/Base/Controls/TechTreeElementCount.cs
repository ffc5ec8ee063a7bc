/*
 * Each frame, publishes the vertical clip offset of the UIPanel on the same object. Once the app
 * model is active, it also sets ElementCount to the largest Y among the static tech-tree or
 * skill-tree entries, chosen by TreeType.
 */
using UnityEngine;

using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Base.Controls
{
    public class TechTreeElementCount : MonoBehaviour
    {
        public string TreeType = "none";
        public float ElementCount = 0;
        public float CurrentOffset = 0;

        private UIPanel _panel;

        protected void Start()
        {
            _panel = gameObject.GetComponent<UIPanel>();
        }

        protected void Update()
        {
            CurrentOffset = _panel.clipOffset.y;
            ModelTest();
        }

        protected void ModelTest()
        {
            if (!AppModel.IsActive)
                return;
            // A positive count stops the scan. If every Y is 0 or less, or TreeType matches
            // neither tree, the count stays 0 and the scan runs again every frame.
            if (ElementCount > 0)
                return;
            float max = 0;
            if (TreeType == "TechTree")
            {
                foreach (var te in StaticData.Current.TechnologyTreeData)
                {
                    // The chained assignment updates both max and ElementCount, so Ys 2, 5, 3
                    // leave ElementCount at 5.
                    if (te.Y > max) max = ElementCount = te.Y;
                }
            }
            else if (TreeType == "SkillTree")
            {
                foreach (var te in StaticData.Current.SkillTreeData)
                {
                    if (te.Y > max) max = ElementCount = te.Y;
                }
            }
        }
    }
}
