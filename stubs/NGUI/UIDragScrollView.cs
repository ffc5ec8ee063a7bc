// Stand-in for NGUI's UIDragScrollView: hands presses and drags on an object to its scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(transform);
	}

	public virtual void OnPress(bool pressed)
	{
		if (scrollView != null && enabled && NGUITools.GetActive(gameObject)) scrollView.Press(pressed);
	}

	public virtual void OnDrag(Vector2 delta)
	{
		if (scrollView != null && NGUITools.GetActive(gameObject)) scrollView.Drag();
	}
}
