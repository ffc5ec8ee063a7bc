/*
 * Holds a reference to a reward button widget assigned in the inspector.
 */
using UnityEngine;

namespace Assets.Views.Controls
{
    public class QuestListItemControlsProvider : MonoBehaviour
    {
        public UIWidget RewardButton;
    }
}
