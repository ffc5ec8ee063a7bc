// Stand-in for NGUI's UIWidgetContainer: the base of scripts that react to a widget's input.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
