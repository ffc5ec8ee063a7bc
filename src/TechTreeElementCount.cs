/*
 * Each frame this component copies the vertical clip offset of the UIPanel on the same object,
 * then tries to set ElementCount to the largest Y in the tech or skill tree data chosen by
 * TreeType. Start must run before Update, because Update reads the panel that Start fetches. A
 * positive ElementCount acts as a done flag, so the scan runs only until it finds something.
 */
using UnityEngine;
using Assets.Model;
using Model = Assets.Model;

public class TechTreeElementCount : MonoBehaviour
{
    public string TreeType = "none";
    /// <summary>
    /// Stays 0 if TreeType matches neither tree or no element has a Y above 0, and then the scan
    /// repeats every frame.
    /// </summary>
    public float ElementCount = 0;

    public float CurrentOffset;

    private UIPanel _panel;
    
    private void Start()
    {
        _panel = gameObject.GetComponent<UIPanel>();
    }

    void Update()
    {
        CurrentOffset = _panel.clipOffset.y;
        ModelTest();
    }

    protected void ModelTest()
    {
        if (!AppModel.IsActive || ElementCount > 0)
            return;

        int MinYValue = 0;

        if (TreeType == "TechTree")
        {
            // Keeps the largest Y above 0, so the count matches the bottom row whatever the
            // order of the elements.
            foreach (var item in Model.Gameplay.Static.StaticData.Current.TechnologyTreeData)
                if (item.Y > MinYValue && item.Y > ElementCount)
                    ElementCount = item.Y;
        }
        else if (TreeType == "SkillTree")
        {
            foreach (var item in Model.Gameplay.Static.StaticData.Current.SkillTreeData)
                if (item.Y > MinYValue && item.Y > ElementCount)
                    ElementCount = item.Y;
        }
    }
}
